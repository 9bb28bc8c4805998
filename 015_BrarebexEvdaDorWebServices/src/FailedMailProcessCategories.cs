/*
 * Bit flags for failed-mail categories, where each category is a distinct power of two so
 * categories can be combined and tested bitwise.
 */
using System;

namespace Brarebex.EvdaDor.WebServices
{
    [Flags]
    public enum FailedMailProcessCategories
    {
        None = 0,
        WaitingForEncryptionKey = 1,
        QualifiedSigningIssue = 2,
        QualifiedVerificationIssue = 4,
        LegallyCompliantMailDeliveryIssue = 8,
        AttachmentManager = 16,
        WaitingForContentFilter = 32,
        RetryQualifiedSignature = 64,
        /// <summary>
        /// The seven bits sum to 1+2+4+8+16+32+64 = 127, which equals their bitwise OR because no
        /// two bits overlap.
        /// </summary>
        AllCategories = QualifiedSigningIssue + QualifiedVerificationIssue + LegallyCompliantMailDeliveryIssue + AttachmentManager + WaitingForContentFilter + RetryQualifiedSignature + WaitingForEncryptionKey
    }
}
