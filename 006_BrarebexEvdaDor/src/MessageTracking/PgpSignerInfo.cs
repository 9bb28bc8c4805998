using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// One signature of a PGP signed mail and the result of checking it.
	/// </summary>
	[Serializable]
	public sealed class PgpSignerInfo
	{
		public PgpSignerInfo([CanBeNull] string keyFingerprint, [CanBeNull] string userId, DateTime? signatureTime, SignatureStatus validationResult)
		{
			KeyFingerprint = keyFingerprint;
			UserId = userId;
			SignatureTime = signatureTime;
			ValidationResult = validationResult;
		}

		/// <summary>
		/// Gets the fingerprint of the signing key, or its key id when the key was not found.
		/// </summary>
		[CanBeNull]
		public string KeyFingerprint { get; }

		/// <summary>
		/// Gets the primary user id of the signing key, e.g. "Name &lt;name@example.com&gt;".
		/// </summary>
		[CanBeNull]
		public string UserId { get; }

		/// <summary>
		/// Gets the creation time stated in the signature.
		/// </summary>
		public DateTime? SignatureTime { get; }

		public SignatureStatus ValidationResult { get; }
	}
}
