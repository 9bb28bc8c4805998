using System;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines the status of the mail that was encrypted or authenticated using OpenPGP or SMIME.
	/// </summary>
	[Flags]
	public enum CryptographicStatus
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// The mail is signed.
		/// </summary>
		Signed = 1,

		/// <summary>
		/// The mail is encrypted.
		/// </summary>
		Encrypted = 2,

		/// <summary>
		/// The mail body was moved to an attachment.
		/// </summary>
		ContentMovedToAttachment = 4,

		/// <summary>
		/// Mandatory Mail encryption to this domain is disabled.
		/// </summary>
		DisableMandatoryEncryption = 8
	}
}
