using System;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// One signature of a PGP signed mail and the result of checking it.
	/// </summary>
	[Serializable]
	public sealed class PgpSignerInfo
	{
		public PgpSignerInfo(SignatureStatus validationResult)
		{
			ValidationResult = validationResult;
		}

		public SignatureStatus ValidationResult { get; }
	}
}
