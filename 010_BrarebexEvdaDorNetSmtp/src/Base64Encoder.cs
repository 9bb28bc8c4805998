using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Writes Base64 lines of 76 characters separated by CRLF. Input may arrive in pieces of any
	/// size; the last, shorter line is written by <see cref="Close"/>.
	/// </summary>
	internal sealed class Base64Encoder : BinaryEncoder
	{
		/// <summary>
		/// 57 bytes give exactly one line of 76 Base64 characters.
		/// </summary>
		private const int BytesPerLine = Encoder.MaxLineLength / 4 * 3;

		private readonly byte[] _Pending = new byte[BytesPerLine];
		private int _PendingCount;
		private bool _FirstLineWritten;
		private bool _IsClosed;

		public Base64Encoder(Stream outputStream)
			: base(outputStream)
		{
		}

		public override async Task EncodeAsync(Stream input)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			var buffer = new byte[BytesPerLine * 64];
			int read;
			while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
			{
				Write(buffer, 0, read);
			}
		}

		/// <summary>
		/// Adds bytes to the encoded output. Full lines are written at once.
		/// </summary>
		public void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int take = Math.Min(count, BytesPerLine - _PendingCount);
				Array.Copy(buffer, offset, _Pending, _PendingCount, take);
				_PendingCount += take;
				offset += take;
				count -= take;

				if (_PendingCount == BytesPerLine)
				{
					WriteLine();
				}
			}
		}

		public override void Close()
		{
			if (!_IsClosed)
			{
				_IsClosed = true;
				if (_PendingCount > 0)
				{
					WriteLine();
				}
			}

			base.Close();
		}

		private void WriteLine()
		{
			if (_FirstLineWritten)
			{
				OutputStream.Write(Translator.WindowsNewLineBuffer, 0, Translator.WindowsNewLineBuffer.Length);
			}

			_FirstLineWritten = true;
			byte[] line = Encoding.ASCII.GetBytes(Convert.ToBase64String(_Pending, 0, _PendingCount));
			OutputStream.Write(line, 0, line.Length);
			_PendingCount = 0;
		}
	}
}
