using System;
using System.IO;

namespace CyriTix.Codecs
{
    /// <summary>
    /// A read-only view of a stream that starts at the given offset of the underlying stream:
    /// position 0 is the offset, the length is what follows it (the ZVI codec hands the JPEG data
    /// inside an OLE stream to the decoder this way). The underlying stream is not disposed.
    /// </summary>
    internal sealed class ReadonlyStreamWithOffset : Stream
    {
        private readonly Stream stream;
        private readonly long offset;

        public ReadonlyStreamWithOffset(Stream stream, int offset)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.stream = stream;
            this.offset = offset;
            this.stream.Seek(offset, SeekOrigin.Begin);
        }

        public override bool CanRead => this.stream.CanRead;

        public override bool CanSeek => this.stream.CanSeek;

        public override bool CanWrite => false;

        public override long Length => this.stream.Length - this.offset;

        public override long Position
        {
            get { return this.stream.Position - this.offset; }
            set { this.stream.Position = value + this.offset; }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    return this.stream.Seek(offset + this.offset, SeekOrigin.Begin) - this.offset;
                case SeekOrigin.Current:
                    return this.stream.Seek(offset, SeekOrigin.Current) - this.offset;
                default:
                    return this.stream.Seek(offset, SeekOrigin.End) - this.offset;
            }
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
