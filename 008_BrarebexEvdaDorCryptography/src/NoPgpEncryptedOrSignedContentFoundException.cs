using System;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents an exception that is thrown if the specified content contains neither encrypted nor signed PGP data.
    /// </summary>
    [Serializable]
    public sealed class NoPgpEncryptedOrSignedContentFoundException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="NoPgpEncryptedOrSignedContentFoundException"/> class.</summary>
        public NoPgpEncryptedOrSignedContentFoundException()
            : base("The specified content contains neither encrypted nor signed PGP data.")
        { }
    }
}
