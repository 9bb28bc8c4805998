using System;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Common base for messages sent to certificate authorities. Each subclass supplies its own
    /// TypeName.
    /// </summary>
    [Serializable]
    public abstract class CertificateProviderMessage
    {
        protected internal abstract string TypeName { get; }

        /// <summary>
        /// The subject distinguished name of the reqeusted certificate.
        /// </summary>
        public string SubjectDistinguishedName { get; }

        protected CertificateProviderMessage(string subjectDistinguishedName)
        {
            // Not validated here, so a null or empty subject passes through to subclasses.
            SubjectDistinguishedName = subjectDistinguishedName;
        }
    }
}
