using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// What a new PGP key is made of: its identity, algorithms and lengths, expiry and the key that certifies it.
	/// </summary>
	public class PgpKeyCreationInfo
	{
		/// <summary>
		/// Gets or sets the identity of the key's user id.
		/// </summary>
		public EmailAddressWithDisplayName MailAddress { get; set; }

		/// <summary>
		/// Gets or sets the algorithm of the primary key. RSA makes a single key that signs and encrypts.
		/// </summary>
		public PgpKeyAlgorithm KeyAlgorithm { get; set; }

		public int KeyLength { get; set; }

		/// <summary>
		/// Gets or sets the algorithm of the subkey; not used for RSA.
		/// </summary>
		public PgpKeyAlgorithm SubkeyAlgorithm { get; set; }

		public int SubkeyLength { get; set; }

		/// <summary>
		/// Gets or sets the expiry, or <see langword="null" /> for a key that does not expire.
		/// </summary>
		public DateTime? ValidTo { get; set; }

		/// <summary>
		/// Gets or sets the key that certifies the new key, or <see langword="null" />.
		/// </summary>
		public IPgpKey SigningKey { get; set; }
	}
}
