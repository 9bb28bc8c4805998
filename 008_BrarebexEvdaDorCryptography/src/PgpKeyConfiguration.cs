using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents the base class for PGP key configuration used for key generation.
    /// </summary>
    [KnownType(typeof(DsaWithElgamalPgpKeyConfiguration))]
    [KnownType(typeof(RsaPgpKeyConfiguration))]
    public abstract class PgpKeyConfiguration
    {
    }
}
