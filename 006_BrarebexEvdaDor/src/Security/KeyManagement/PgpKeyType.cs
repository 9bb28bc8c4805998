namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// Whether a PGP key has a secret key.
	/// </summary>
	public enum PgpKeyType
	{
		None,

		Public,

		Private
	}
}
