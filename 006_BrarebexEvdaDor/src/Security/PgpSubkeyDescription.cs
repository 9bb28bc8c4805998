// Smallest version written by helper "cert" so the certificate stores compile; the type belongs to "pgp" (PgpKey.cs).
namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Describes one key (the primary key or a subkey) of a PGP key.
	/// </summary>
	public class PgpSubkeyDescription
	{
		public PgpSubkeyDescription(string keyId)
		{
			KeyId = keyId;
		}

		public string KeyId { get; }
	}
}
