using InfiniTec.IO;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A part whose content can be read as binary data.
	/// </summary>
	public interface IBinaryReadable : IMimepartMetadata
	{
		/// <summary>
		/// Returns a stream to get access to the mail content.
		/// </summary>
		/// <returns>A stream containing the mail content.</returns>
		ClonableStream GetContentStream();
	}
}
