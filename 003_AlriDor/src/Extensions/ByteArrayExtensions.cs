using System.IO;
using Telerik.Windows.Zip;

namespace AlriDor.Extensions
{
    /// <summary>
    /// Komprese bytových polí (bloby info_blob, texty v StringExtensions).
    /// </summary>
    public static class ByteArrayExtensions
    {
        private static CompressionSettings _settings(CompressionMethod method)
        {
            switch (method)
            {
                case CompressionMethod.Deflate:
                    return new DeflateSettings();
                case CompressionMethod.Lzma:
                    return new LzmaSettings();
                default:
                    return new StoreSettings();
            }
        }

        /// <summary>Zkomprimuje data.</summary>
        public static byte[] Zip(this byte[] data, CompressionMethod method = CompressionMethod.Deflate)
        {
            using (var outputStream = new MemoryStream())
            {
                using (CompressedStream compressedStream = new CompressedStream(outputStream, StreamOperationMode.Write, _settings(method)))
                {
                    compressedStream.Write(data, 0, data.Length);
                    compressedStream.Flush();
                }
                return outputStream.ToArray();
            }
        }

        /// <summary>Dekomprimuje data zkomprimovaná stejnou metodou.</summary>
        public static byte[] UnZip(this byte[] data, CompressionMethod method = CompressionMethod.Deflate)
        {
            using (var inputStream = new MemoryStream(data))
            using (CompressedStream decompressedStream = new CompressedStream(inputStream, StreamOperationMode.Read, _settings(method)))
            using (var outputStream = new MemoryStream())
            {
                decompressedStream.CopyTo(outputStream);
                return outputStream.ToArray();
            }
        }
    }
}
