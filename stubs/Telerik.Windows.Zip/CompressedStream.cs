// Stand-in for Telerik.Windows.Zip (commercial, served by no registry here): the compressed stream that
// the code wraps around its data, handing on to System.IO.Compression.DeflateStream.
// LZMA is not provided: the one reader of LZMA data is a value the code keeps hidden.
using System;
using System.IO;
using System.IO.Compression;

namespace Telerik.Windows.Zip
{
    /// <summary>The method numbers of the ZIP format.</summary>
    public enum CompressionMethod
    {
        Stored = 0,
        Deflate = 8,
        Lzma = 14,
    }

    public enum StreamOperationMode
    {
        Read,
        Write,
    }

    public abstract class CompressionSettings
    {
        internal abstract CompressionMethod Method { get; }
    }

    public class DeflateSettings : CompressionSettings
    {
        internal override CompressionMethod Method
        {
            get { return CompressionMethod.Deflate; }
        }
    }

    public class LzmaSettings : CompressionSettings
    {
        internal override CompressionMethod Method
        {
            get { return CompressionMethod.Lzma; }
        }
    }

    public class StoreSettings : CompressionSettings
    {
        internal override CompressionMethod Method
        {
            get { return CompressionMethod.Stored; }
        }
    }

    /// <summary>Compresses what is written to it into the base stream, or decompresses what is read from it.</summary>
    public class CompressedStream : Stream
    {
        private readonly Stream inner;
        private readonly StreamOperationMode mode;

        public CompressedStream(Stream baseStream, StreamOperationMode mode, CompressionSettings settings)
        {
            if (baseStream == null)
                throw new ArgumentNullException(nameof(baseStream));
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            this.mode = mode;
            switch (settings.Method)
            {
                case CompressionMethod.Deflate:
                    inner = new DeflateStream(baseStream,
                        mode == StreamOperationMode.Write ? CompressionMode.Compress : CompressionMode.Decompress, true);
                    break;
                case CompressionMethod.Stored:
                    inner = baseStream;
                    break;
                default:
                    throw new NotSupportedException("The stand-in of Telerik.Windows.Zip has no " + settings.Method + " method");
            }
        }

        public override bool CanRead
        {
            get { return mode == StreamOperationMode.Read; }
        }

        public override bool CanWrite
        {
            get { return mode == StreamOperationMode.Write; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!CanRead)
                throw new NotSupportedException("The stream was opened for writing");
            return inner.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite)
                throw new NotSupportedException("The stream was opened for reading");
            inner.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Closing the deflater writes its last block; the base stream stays open for its owner.
            if (disposing && inner is DeflateStream)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
