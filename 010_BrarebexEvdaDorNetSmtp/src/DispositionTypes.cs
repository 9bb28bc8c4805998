namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// The disposition type tells if a mime part should be displayed as attachment or inline.
	/// </summary>
	public static class DispositionTypes
	{
		/// <summary>
		/// Display the part as an attachment.
		/// </summary>
		public const string Attachment = "attachment";

		/// <summary>
		/// Display the part inline.
		/// </summary>
		public const string Inline = "inline";
	}
}
