namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines properties for a mimepart.
	/// </summary>
	public interface IMimepartMetadata
	{
		/// <summary>
		/// The filename of the part. The <see cref="Filename"/> is stored in the Content-Disposition "filename" or Content-Type "name" parameter.
		/// </summary>
		string Filename { get; }

		/// <summary>
		/// Gets the media type.
		/// </summary>
		string MediaType { get; }

		/// <summary>
		/// Defines if the part is an attachment, e.g. that the content-disposition is set to attachment; filename="xyz.html"
		/// </summary>
		bool IsAttachment { get; }

		/// <summary>
		/// Gets the size of the content.
		/// </summary>
		long Size { get; }
	}
}
