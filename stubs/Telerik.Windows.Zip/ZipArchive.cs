// Stand-in for Telerik.Windows.Zip and Telerik.Windows.Zip.Extensions (commercial, served by no registry here):
// reading a ZIP archive and unpacking a ZIP file, handing on to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telerik.Windows.Zip
{
    public class ZipArchive : IDisposable
    {
        private readonly System.IO.Compression.ZipArchive archive;

        private ZipArchive(System.IO.Compression.ZipArchive archive)
        {
            this.archive = archive;
        }

        /// <summary>Opens the archive in <paramref name="stream"/> for reading; the stream stays open.</summary>
        public static ZipArchive Read(Stream stream)
        {
            return new ZipArchive(new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read, true));
        }

        public IEnumerable<ZipArchiveEntry> Entries
        {
            get { return archive.Entries.Select(e => new ZipArchiveEntry(e)).ToList(); }
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    public class ZipArchiveEntry
    {
        private readonly System.IO.Compression.ZipArchiveEntry entry;

        internal ZipArchiveEntry(System.IO.Compression.ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        public string FullName
        {
            get { return entry.FullName; }
        }

        public Stream Open()
        {
            return entry.Open();
        }
    }
}

namespace Telerik.Windows.Zip.Extensions
{
    public static class ZipFile
    {
        public static void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
        }
    }
}
