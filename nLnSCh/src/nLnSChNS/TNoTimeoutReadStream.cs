/*
 * Wraps a stream so that a read timeout reports 0 bytes instead of throwing. Writes, flushes and
 * timeout settings go straight through, while seeking, length and position are not supported.
 */
using System;
using System.IO;

namespace nLnSChNS
{
    /// <summary>
    /// Stream around another one whose read timeout gives a read of 0 bytes instead of a TimeoutException.
    /// The protocol above does its own timing.
    /// </summary>
    public class TNoTimeoutReadStream : Stream
    {
        /// <summary>
        /// The wrapper does not dispose this stream, since Dispose is not overridden; whoever
        /// created it still owns it.
        /// </summary>
        private readonly Stream inner;

        public TNoTimeoutReadStream(Stream inner)
        {
            this.inner = inner;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // Callers must take 0 as "nothing arrived yet", not as end of stream. Exceptions
                // other than a timeout still propagate, and the base ReadByte turns this 0 into
                // -1.
                return inner.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        public override void Flush() => inner.Flush();
        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => inner.CanWrite;
        public override bool CanTimeout => inner.CanTimeout;
        /// <summary>
        /// Setting the timeout on the wrapper sets it on the inner stream, and expiry there raises
        /// the exception that Read catches.
        /// </summary>
        public override int ReadTimeout { get => inner.ReadTimeout; set => inner.ReadTimeout = value; }
        public override int WriteTimeout { get => inner.WriteTimeout; set => inner.WriteTimeout = value; }
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
