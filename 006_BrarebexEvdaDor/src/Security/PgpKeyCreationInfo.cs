// Smallest version written by helper "cert" so CertificateService compiles; the type belongs to "pgp" (PgpKey.cs).
namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// What a new PGP key is made with.
	/// </summary>
	public class PgpKeyCreationInfo
	{
	}
}
