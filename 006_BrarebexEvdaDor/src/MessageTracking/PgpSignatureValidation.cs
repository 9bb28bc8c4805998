using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// The message track record of a PGP signature check.
	/// </summary>
	[Serializable]
	public sealed class PgpSignatureValidation : CryptographicOperationResult
	{
		public PgpSignatureValidation([NotNull] IEnumerable<PgpSignerInfo> signerInfos)
		{
			if (signerInfos == null)
			{
				throw new ArgumentNullException(nameof(signerInfos));
			}

			SignerInfos = signerInfos.ToList();
		}

		[NotNull]
		public IReadOnlyList<PgpSignerInfo> SignerInfos { get; }

		/// <summary>
		/// Gets whether the mail carries at least one signature and every signature matches.
		/// </summary>
		public bool IsValid => SignerInfos.Count != 0 && SignerInfos.All(s => s.ValidationResult == SignatureStatus.Valid || s.ValidationResult == SignatureStatus.ValidWithModifiedContent);
	}
}
