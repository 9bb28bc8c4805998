using System.IO;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Transfer encodes binary content.
	/// </summary>
	internal abstract class BinaryEncoder : Encoder
	{
		protected BinaryEncoder(Stream outputStream)
			: base(outputStream)
		{
		}

		/// <summary>
		/// Encodes <paramref name="input"/> from its current position to its end.
		/// </summary>
		public abstract Task EncodeAsync(Stream input);
	}
}
