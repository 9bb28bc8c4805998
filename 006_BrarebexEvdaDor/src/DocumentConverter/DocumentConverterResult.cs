namespace Brarebex.EvdaDor.DocumentConverter
{
	/// <summary>
	/// What a <see cref="DocumentConverter"/> did with a document: Disarmed when the converted
	/// document was written to the output, NotDisarmed when nothing was written.
	/// </summary>
	public enum DocumentConverterResult
	{
		None,
		Disarmed,
		NotDisarmed
	}
}
