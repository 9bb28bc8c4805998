using System;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// Defines the reasons why a DKIM signature could not be verified. Several reasons can be
	/// combined.
	/// </summary>
	[Flags]
	public enum DkimSignatureFailures
	{
		/// <summary>
		/// No failure.
		/// </summary>
		None = 0,

		/// <summary>
		/// No failure; same as <see cref="None" />.
		/// </summary>
		Ok = None,

		/// <summary>
		/// The DKIM-Signature header is malformed or misses a required tag.
		/// </summary>
		SyntaxError = 0x1,

		/// <summary>
		/// None of the key query methods named in the signature is supported.
		/// </summary>
		QueryMethodNotSupported = 0x2,

		/// <summary>
		/// The key could not be retrieved because of a temporary DNS failure.
		/// </summary>
		DnsTempError = 0x4,

		/// <summary>
		/// The DNS lookup returned no key record.
		/// </summary>
		DnsNoValidRecord = 0x8,

		/// <summary>
		/// The key record is not a valid DKIM key record or its key cannot be decoded.
		/// </summary>
		DnsInvalidKeyFormat = 0x10,

		/// <summary>
		/// The key record has an empty key, so the key has been revoked.
		/// </summary>
		RevokedPublicKey = 0x20,

		/// <summary>
		/// The key type of the key record is not supported.
		/// </summary>
		InappropriateKeyAlgorithm = 0x40,

		/// <summary>
		/// The hash algorithm of the signature is not allowed by the key record.
		/// </summary>
		InappropriateHashAlgorithm = 0x80,

		/// <summary>
		/// The service type of the key record does not include email.
		/// </summary>
		IncompatibleSelector = 0x100,

		/// <summary>
		/// The body hash does not match the hash in the signature.
		/// </summary>
		BodyUnverified = 0x200,

		/// <summary>
		/// The signature over the header fields is not valid.
		/// </summary>
		HeaderUnverified = 0x400,

		/// <summary>
		/// The signature has expired.
		/// </summary>
		Expired = 0x800
	}
}
