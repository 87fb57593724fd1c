/*
 * Exposes a byte window of another stream as a forward-only, read-only stream. The first Read
 * seeks the underlying stream to the start of the window. Each Read then caps its count at the
 * bytes left in the window and advances a private position by what was actually read, so a read at
 * the end of the window returns 0. Seeking, writing, flushing and setting the length throw
 * NotSupportedException.
 */
using System;
using System.IO;

namespace NorteNix.Pak
{
    internal class StreamSlice : Stream
    {
        private readonly Stream _stream;

        private readonly int _offset;

        private readonly int _length;

        /// <summary>
        /// Bytes already delivered from the window. It never exceeds _length, because each Read is
        /// capped first.
        /// </summary>
        private int _position;

        private bool _started;

        public StreamSlice(Stream stream, int offset, int length)
        {
            _stream = stream;
            _offset = offset;
            _length = length;
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override long Length
        {
            get
            {
                return 0;
            }
        }

        public override long Position
        {
            get
            {
                return 0;
            }

            set
            {
                throw new NotSupportedException("The stream is immutable.");
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!_started)
            {
                // The seek happens only once, so the underlying stream must not be moved by other
                // code between reads.
                _stream.Seek(_offset, SeekOrigin.Begin);
                _started = true;
            }

            // Example: with a length of 5, a 1024-byte request returns at most 5 bytes, and the
            // next request is capped to 0, so Read returns 0.
            if (count > _length - _position)
            {
                count = _length - _position;
            }

            // The underlying stream may return fewer bytes than asked, so the position advances by
            // the actual count rather than the request.
            var rc = _stream.Read(buffer, offset, count);
            _position += rc;

            return rc;
        }

        public override void Flush()
        {
            throw new NotSupportedException("The stream is immutable.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking is not supported");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("The stream is immutable.");
        }
        
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("The stream is immutable.");
        }
    }
}
