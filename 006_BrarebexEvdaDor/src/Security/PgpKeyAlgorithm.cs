namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The public key algorithm of a PGP key or subkey (numbered as the service client's PgpKeyAlgorithm).
	/// </summary>
	public enum PgpKeyAlgorithm
	{
		RSA = 1,
		DSA = 2,
		ElGamal = 3
	}
}
