namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A DKIM key of a signing domain, identified by the domain and its name: an RSA key, an
	/// Ed25519 key or both, each with the selector its public key is published under.
	/// </summary>
	public class DkimKeyConfiguration
	{
		/// <summary>
		/// Gets or sets the signing domain.
		/// </summary>
		public string Domain { get; set; }

		/// <summary>
		/// Gets or sets the name of the key, unique within its domain.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the selector of the RSA key.
		/// </summary>
		public string RsaSelector { get; set; }

		/// <summary>
		/// Gets or sets the RSA private key, or <c>null</c>.
		/// </summary>
		public byte[] RsaPrivateKey { get; set; }

		/// <summary>
		/// Gets or sets the selector of the Ed25519 key.
		/// </summary>
		public string EdDsaSelector { get; set; }

		/// <summary>
		/// Gets or sets the seed of the Ed25519 private key, or <c>null</c>.
		/// </summary>
		public byte[] EdDsaKeySeed { get; set; }
	}
}
