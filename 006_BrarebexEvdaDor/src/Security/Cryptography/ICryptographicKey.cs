namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// A key store row: maps an address (or "*@domain") to a certificate thumbprint or PGP footprint.
	/// </summary>
	public interface ICryptographicKey
	{
		string Address { get; set; }

		string Thumbprint { get; set; }

		KeyType KeyType { get; set; }
	}
}
