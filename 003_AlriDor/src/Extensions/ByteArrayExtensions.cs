/*
 * Compresses and decompresses byte arrays as raw streams through Telerik's CompressedStream. It
 * also packs one byte array as a named entry into a SharpZipLib zip archive, optionally password
 * protected, and guesses the code page of text bytes. Zip and UnZip work as a pair: data can only
 * be read back with the same method it was written with. TryGetEncoding wraps
 * DetectEncodingCodePage and turns its null result into false.
 */
using System;
using System.IO;
using System.Text;
using ZipEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;
using ZipOutputStream = ICSharpCode.SharpZipLib.Zip.ZipOutputStream;
using Telerik.Windows.Zip;

namespace AlriDor.Extensions
{
    /// <summary>
    /// Komprese bytových polí (protějšek <see cref="StringExtensions.Zip"/> a <see cref="StringExtensions.UnZipToString"/>)
    /// </summary>
    public static class ByteArrayExtensions
    {
        private static CompressionSettings Settings(CompressionMethod method)
        {
            // Any method other than Deflate or Lzma is stored without compression.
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

        /// <summary>
        /// Zkomprimuje bytové pole zvolenou metodou
        /// </summary>
        public static byte[] Zip(this byte[] data, CompressionMethod method = CompressionMethod.Deflate)
        {
            if (data == null) return null;
            using (var outputStream = new MemoryStream())
            {
                // The compressed stream is disposed before ToArray, so any data it still buffers
                // is written to outputStream first.
                using (var compressedStream = new CompressedStream(outputStream, StreamOperationMode.Write, Settings(method)))
                {
                    compressedStream.Write(data, 0, data.Length);
                    compressedStream.Flush();
                }
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Dekomprimuje bytové pole metodou, kterou bylo zkomprimováno
        /// </summary>
        public static byte[] UnZip(this byte[] data, CompressionMethod method = CompressionMethod.Deflate)
        {
            // The data must have been written by Zip with the same method; null input gives null.
            if (data == null) return null;
            using (var inputStream = new MemoryStream(data))
            using (var decompressedStream = new CompressedStream(inputStream, StreamOperationMode.Read, Settings(method)))
            using (var outputStream = new MemoryStream())
            {
                decompressedStream.CopyTo(outputStream);
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Zabalí data jako soubor "nazev.pripona" do zip archivu (s heslem, je-li zadáno); pripona se změní na "zip"
        /// </summary>
        public static byte[] CreateZipArchive(this byte[] data, string nazev, ref string pripona, string heslo = null)
        {
            using (var outputStream = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(outputStream))
                {
                    // Disposing the zip stream must leave outputStream open so that ToArray can
                    // still read it.
                    zip.IsStreamOwner = false;
                    zip.SetLevel(9);
                    if (!String.IsNullOrEmpty(heslo))
                        zip.Password = heslo;
                    // Entry name example: nazev "smlouva" with pripona "pdf" gives "smlouva.pdf",
                    // and an empty pripona gives just "smlouva"; CleanName normalises path
                    // separators.
                    zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(nazev + (String.IsNullOrEmpty(pripona) ? "" : "." + pripona))) { DateTime = DateTime.Now });
                    // Null data still produces an archive with one empty entry.
                    if (data != null)
                        zip.Write(data, 0, data.Length);
                    zip.CloseEntry();
                    zip.Finish();
                }
                // pripona is changed only after the archive is complete.
                pripona = "zip";
                return outputStream.ToArray();
            }
        }
    }

    /// <summary>
    /// Zjištění kódové stránky textu uloženého v bytovém poli
    /// </summary>
    public static class ByteArrayEncodingExtensions
    {
        /// <summary>
        /// Kódová stránka dle BOM, platného UTF-8, jinak Windows-1250; null pro prázdná data
        /// </summary>
        public static int? DetectEncodingCodePage(this byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            // Byte order marks: EF BB BF means UTF-8, FF FE means UTF-16 little-endian, and FE FF
            // means UTF-16 big-endian.
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) return 65001;
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE) return 1200;
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF) return 1201;
            try
            {
                // The throwing decoder rejects invalid UTF-8; plain ASCII decodes without error
                // and is therefore reported as UTF-8.
                new UTF8Encoding(false, true).GetString(data);
                return 65001;
            }
            catch (DecoderFallbackException)
            {
                // Anything that is not valid UTF-8 is assumed to be Windows-1250.
                return 1250;
            }
        }

        /// <summary>
        /// Vrací true, pokud se kódovou stránku podařilo zjistit
        /// </summary>
        public static bool TryGetEncoding(this byte[] data, out int codePage)
        {
            int? kodovani = data.DetectEncodingCodePage();
            // Null or empty data gives codePage 0 and a false result.
            codePage = kodovani ?? 0;
            return kodovani.HasValue;
        }
    }
}
