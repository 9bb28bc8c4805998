using System;
using System.IO;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Writes content that needs no transfer encoding (7bit, 8bit, binary) unchanged.
	/// </summary>
	internal sealed class PlainBinaryEncoder : BinaryEncoder
	{
		public PlainBinaryEncoder(Stream outputStream)
			: base(outputStream)
		{
		}

		public override Task EncodeAsync(Stream input)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			return input.CopyToAsync(OutputStream);
		}
	}
}
