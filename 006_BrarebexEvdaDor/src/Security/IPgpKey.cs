namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// An OpenPGP key (public key ring and, where present, secret key ring) as held by the
	/// certificate stores; the signature and encryption services sign, encrypt and decrypt with it.
	/// </summary>
	public interface IPgpKey
	{
		/// <summary>
		/// The description of the primary key: identities, footprint, validity and sub keys.
		/// </summary>
		PgpKeyDescription KeyInfo { get; }

		/// <summary>
		/// Whether the key is valid now.
		/// </summary>
		bool IsValid();
	}
}
