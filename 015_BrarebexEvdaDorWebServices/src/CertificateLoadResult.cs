namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Tells whether the key of a <see cref="SerializedKeyEntry"/> could be loaded from its store.
    /// </summary>
    public enum CertificateLoadResult
    {
        /// <summary>
        /// The key was found; <see cref="SerializedKeyEntry.Key"/> holds it.
        /// </summary>
        Loaded,

        /// <summary>
        /// No key with the thumbprint was found, or no thumbprint is set.
        /// </summary>
        NotFound
    }
}
