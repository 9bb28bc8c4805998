using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// An attachment that can be added to an existing email.
	/// </summary>
	[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "There are no managed resources to dispose.")]
	public abstract class Attachment
	{
		/// <summary>
		/// Headers are set by callers and applied to the MIME part made by ConvertToMimePart.
		/// </summary>
		private readonly SmtpHeaderCollection _Headers = new SmtpHeaderCollection();

		protected Attachment()
		{
		}
		
		/// <summary>
		/// Gets a mime part that contains this attachment encoded as Base64 or similar
		/// mime transfer encoding.
		/// </summary>
		/// <returns>A Mime part that represents this attachment.</returns>
		protected internal abstract Task<MimePart> ConvertToMimePart();

		/// <summary>
		/// The headers that will be added to the mime part for the attachment. These headers
		/// describe the content. Using the correct headers is vital for a correct email.
		/// </summary>
		public SmtpHeaderCollection Headers => _Headers;
	}
}
