using System;

namespace Brarebex.EvdaDor.IntranetServices.WindowsCA
{
    /// <summary>
    /// Describes flags on certificate templates which may prevent certificate enrollment.
    /// </summary>
    [Flags]
    [Serializable]
    public enum TemplateIssues
    {
        /// <summary>
        /// No issues found
        /// </summary>
        None = 0,

        /// <summary>
        /// Template does not allow the subject to be constructed during the request. This is a requirement for GatewayRole certificates (CN field needs to be created by EvdaDor).
        /// </summary>
        CertificateNameNotSuppliedByEnrollee = 0x00000001,

        /// <summary>
        /// SMIME may not be supported. Make sure the template has an assigned OID after configuring it. Unfortunately we are not able to check this. However issues will be recognized during the enrollment and be reported.
        /// </summary>
        SmimeNotSupported = 0x00000002,

        /// <summary>
        /// The request requires the subject to confirm the enrollment. Uncheck these setting to allow silent enrollment.
        /// </summary>
        UserInteractionRequired = 0x00000004,

        /// <summary>
        /// The private key of requests needs to be exportable for EvdaDor to work. Make sure private keys are exportable.
        /// </summary>
        PrivateKeyNotExportable = 0x00000008,

        /// <summary>
        /// Mail protection may not be possible because an invalid key/keyset spec has been choosen.
        /// </summary>
        MailProtectionNotPossible = 0x00000010
    }
}
