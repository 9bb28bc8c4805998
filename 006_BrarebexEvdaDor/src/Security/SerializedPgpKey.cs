using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// A serialized PGP key ring with the public keys and, optionally, the secret keys.
    /// </summary>
    [Serializable]
    public class SerializedPgpKey
    {
        /// <param name="publicKey">The serialized public key ring.</param>
        /// <param name="secretKey">The serialized secret key ring, or <see langword="null" />.</param>
        /// <param name="footprint">The footprint of the key, or <see langword="null" /> if the ring holds several keys.</param>
        /// <param name="address">The identity of the key, or <see langword="null" /> if the ring holds several keys.</param>
        public SerializedPgpKey(byte[] publicKey, byte[] secretKey, string footprint, EmailAddressWithDisplayName address = null)
        {
            PublicKey = publicKey ?? throw new ArgumentNullException(nameof(publicKey));
            SecretKey = secretKey;
            Footprint = footprint;
            Address = address;
        }

        public byte[] PublicKey { get; set; }

        public byte[] SecretKey { get; set; }

        public string Footprint { get; set; }

        public EmailAddressWithDisplayName Address { get; set; }
    }
}
