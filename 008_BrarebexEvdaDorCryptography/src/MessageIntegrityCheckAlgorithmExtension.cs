using Brarebex.Asn1.Primitives;
using Brarebex.Security.Cryptography.Keys;
using System.Security.Cryptography;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Contains extensions for <see cref="MessageIntegrityCheckAlgorithm"/>.
    /// </summary>
    public static class MessageIntegrityCheckAlgorithmExtension
    {
        /// <summary>
        /// Converts the <see cref="Oid"/> to a <see cref="MessageIntegrityCheckAlgorithm"/>.
        /// </summary>
        /// <returns>The Message Integrity Check Algorithm represented by the specified OID; or <see cref="MessageIntegrityCheckAlgorithm.Unknown"/> if no match is found.</returns>
        public static MessageIntegrityCheckAlgorithm ToMessageIntegrityCheckAlgorithm(this Oid instance)
        {
            // The cast to OidSlim and the lookup happen in OidExtension; an OID without a match
            // yields Unknown rather than an exception.
            return OidExtension.ToMessageIntegrityCheckAlgorithm((OidSlim)instance);
        }
    }
}
