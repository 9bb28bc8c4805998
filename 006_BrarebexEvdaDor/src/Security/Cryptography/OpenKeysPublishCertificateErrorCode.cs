namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// The reason OpenKeys gives in the body of a rejected publish request.
    /// </summary>
    public enum OpenKeysPublishCertificateErrorCode
    {
        Unknown,
        MissingName,
        InvalidCertificate,
        ValidationFailed,
        NoAssociatedEMailAddresses,
        Conflict,
        UnsuitableForEncryption,
        NotAnEndCertificate
    }
}
