// Replacement for the InfiniTec library: InfiniTec.IO.CrLfFixReadStream, which reads another
// stream with every bare CR or LF turned into CRLF.
using System;
using System.IO;

namespace InfiniTec.IO
{
    public class CrLfFixReadStream : Stream
    {
        private readonly Stream _Inner;
        private int _LastInput = -1;
        private bool _PendingLf;

        public CrLfFixReadStream(Stream inner)
        {
            _Inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var written = 0;
            while (written < count)
            {
                if (_PendingLf)
                {
                    buffer[offset + written++] = (byte)'\n';
                    _PendingLf = false;
                    continue;
                }
                var b = _Inner.ReadByte();
                if (b < 0) break;
                var afterCr = _LastInput == '\r';
                _LastInput = b;
                // The LF of a CRLF was already written after its CR.
                if (b == '\n' && afterCr) continue;
                if (b == '\n' || b == '\r')
                {
                    buffer[offset + written++] = (byte)'\r';
                    _PendingLf = true;
                    continue;
                }
                buffer[offset + written++] = (byte)b;
            }
            return written;
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
