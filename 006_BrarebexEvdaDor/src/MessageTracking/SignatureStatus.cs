namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// The outcome of checking a signature against the signed content.
	/// </summary>
	public enum SignatureStatus
	{
		/// <summary>
		/// The signature matches the content.
		/// </summary>
		Valid,

		/// <summary>
		/// The signature matches the content as it was signed, but the content was changed in
		/// transit in a way the signature allows (for example re-encoded line endings).
		/// </summary>
		ValidWithModifiedContent,

		/// <summary>
		/// The signature does not match the content: the content was modified after signing.
		/// </summary>
		DoesNotMatch
	}
}
