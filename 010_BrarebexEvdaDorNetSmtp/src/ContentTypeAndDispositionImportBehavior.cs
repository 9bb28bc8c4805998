namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Specifies the behavior when merging <see cref="ContentType"/> or <see cref="ContentDisposition"/> with existing headers.
	/// </summary>
	public enum ContentTypeAndDispositionImportBehavior
	{
		/// <summary>
		/// Do not import anyting from the headers into <see cref="ContentType"/> or <see cref="ContentDisposition"/>.
		/// </summary>
		None,

		/// <summary>
		/// The parameters from the header are merged, but properties of <see cref="ContentType"/> or <see cref="ContentDisposition"/> that have already values are not replaced with those from the header.
		/// </summary>
		KeepExisting,

		/// <summary>
		/// The parameters and values from the header are merged into <see cref="ContentType"/> or <see cref="ContentDisposition"/> and replace existing values.
		/// </summary>
		ReplaceExisting
	}
}
