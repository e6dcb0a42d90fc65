// Stand-in for Telerik.Windows.Documents.Fixed (commercial, served by no registry here): PDF pages that are read,
// merged, given images and written again, optionally with a user password, by handing on to PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.Export;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.Model.Objects;
using Telerik.Windows.Documents.Fixed.Model.Resources;

namespace Telerik.Windows.Documents.Fixed.Model
{
    public class RadFixedDocument
    {
        public RadFixedDocument()
        {
            Pages = new PageCollection();
        }

        public PageCollection Pages { get; }

        /// <summary>Appends the pages of <paramref name="source"/> after the pages of this document.</summary>
        public void Merge(RadFixedDocument source)
        {
            foreach (RadFixedPage page in source.Pages)
                Pages.Add(page);
        }
    }

    public class PageCollection : IEnumerable<RadFixedPage>
    {
        private readonly List<RadFixedPage> pages = new List<RadFixedPage>();

        public int Count
        {
            get { return pages.Count; }
        }

        public RadFixedPage this[int index]
        {
            get { return pages[index]; }
        }

        public RadFixedPage AddPage()
        {
            var page = new RadFixedPage();
            pages.Add(page);
            return page;
        }

        internal void Add(RadFixedPage page)
        {
            pages.Add(page);
        }

        public IEnumerator<RadFixedPage> GetEnumerator()
        {
            return pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A page in points (1/72 inch): a page read from a PDF, or a new A4 page.</summary>
    public class RadFixedPage
    {
        internal readonly PdfPage Source;

        public RadFixedPage()
        {
            Size = new Size(595, 842);
            Content = new ContentElementCollection();
        }

        internal RadFixedPage(PdfPage source) : this()
        {
            Source = source;
            Size = new Size(source.Width.Point, source.Height.Point);
            PdfRectangle crop = source.CropBox;
            if (!crop.IsZero)
                CropBox = new Rect(crop.X1, crop.Y1, crop.Width, crop.Height);
        }

        public Size Size { get; set; }

        public Rect CropBox { get; set; }

        public ContentElementCollection Content { get; }
    }

    public class ContentElementCollection : List<Image>
    {
        /// <summary>Places the image at the top left corner of the page, at its own size.</summary>
        public Image AddImage(ImageSource source)
        {
            // This stub's Image has no position, so every image is drawn at the page's top-left
            // corner at its Width and Height. Telerik's image carries a position of its own.
            var image = new Image { ImageSource = source, Width = source.Width, Height = source.Height };
            Add(image);
            return image;
        }
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Objects
{
    public class Image
    {
        public ImageSource ImageSource { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Resources
{
    /// <summary>An image read from a stream (JPEG, PNG, BMP); Width and Height in points.</summary>
    public class ImageSource
    {
        internal readonly byte[] Data;

        public ImageSource(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                Data = Readable(copy.ToArray());
            }
            using (XImage image = XImage.FromStream(new MemoryStream(Data)))
            {
                Width = image.PointWidth;
                Height = image.PointHeight;
            }
        }

        public double Width { get; }

        public double Height { get; }

        /// <summary>The image as it is when PDFsharp reads it, else (GIF, TIFF, paletted PNG) redrawn as a 32-bit PNG.</summary>
        private static byte[] Readable(byte[] data)
        {
            try
            {
                using (XImage.FromStream(new MemoryStream(data)))
                    return data;
            }
            catch (InvalidOperationException)
            {
                using (var source = new System.Drawing.Bitmap(new MemoryStream(data)))
                using (var rgba = new System.Drawing.Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                using (var output = new MemoryStream())
                {
                    rgba.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                    using (var graphics = System.Drawing.Graphics.FromImage(rgba))
                        graphics.DrawImage(source, 0, 0, source.Width, source.Height);
                    rgba.Save(output, System.Drawing.Imaging.ImageFormat.Png);
                    return output.ToArray();
                }
            }
        }
    }
}

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.Export
{
    public enum PdfComplianceLevel
    {
        None,
        PdfA1B,
        PdfA2B,
        PdfA3B,
    }

    public enum ImageQuality
    {
        Low,
        Medium,
        High,
    }

    public class PdfExportSettings
    {
        public bool IsEncrypted { get; set; }

        public string UserPassword { get; set; }

        public PdfComplianceLevel ComplianceLevel { get; set; }

        public ImageQuality ImageQuality { get; set; } = ImageQuality.High;
    }
}

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Pdf
{
    public class PasswordNeededEventArgs : EventArgs
    {
        public string Password { get; set; }
    }

    public class PdfImportSettings
    {
        public event EventHandler<PasswordNeededEventArgs> UserPasswordNeeded;

        internal string AskPassword(object sender)
        {
            var args = new PasswordNeededEventArgs();
            UserPasswordNeeded?.Invoke(sender, args);
            return args.Password;
        }
    }

    public class PdfFormatProvider
    {
        public PdfExportSettings ExportSettings { get; set; } = new PdfExportSettings();

        public PdfImportSettings ImportSettings { get; set; } = new PdfImportSettings();

        public RadFixedDocument Import(byte[] input)
        {
            return Import(new MemoryStream(input));
        }

        /// <summary>Reads every page of the PDF in <paramref name="input"/>; a protected file asks ImportSettings for its password.</summary>
        public RadFixedDocument Import(Stream input)
        {
            // Import keeps only each page's size and crop box: the page's text and graphics are
            // not read into Content, whereas Telerik imports the page content.
            var data = new MemoryStream();
            input.CopyTo(data);
            data.Position = 0;
            PdfDocument source = PdfReader.Open(data, PdfDocumentOpenMode.Import, args =>
            {
                args.Password = ImportSettings.AskPassword(this);
                args.Abort = args.Password == null;
            });
            var document = new RadFixedDocument();
            foreach (PdfPage page in source.Pages)
                document.Pages.Add(new RadFixedPage(page));
            return document;
        }

        public byte[] Export(RadFixedDocument document)
        {
            using (var output = new MemoryStream())
            {
                Export(document, output);
                return output.ToArray();
            }
        }

        /// <summary>Writes the pages as a PDF; with a user password it is encrypted, so that the password opens it.</summary>
        public void Export(RadFixedDocument document, Stream output)
        {
            using (var target = new PdfDocument())
            {
                foreach (RadFixedPage page in document.Pages)
                {
                    PdfPage written = page.Source != null ? target.AddPage(page.Source) : target.AddPage();
                    if (page.Source == null)
                    {
                        written.Width = XUnit.FromPoint(page.Size.Width);
                        written.Height = XUnit.FromPoint(page.Size.Height);
                        if (!page.CropBox.IsEmpty && page.CropBox.Width > 0)
                            written.CropBox = new PdfRectangle(new XRect(page.CropBox.X, page.CropBox.Y, page.CropBox.Width, page.CropBox.Height));
                    }
                    if (page.Content.Count == 0)
                        continue;
                    using (XGraphics graphics = XGraphics.FromPdfPage(written))
                    {
                        foreach (Image image in page.Content)
                            using (XImage picture = XImage.FromStream(new MemoryStream(image.ImageSource.Data)))
                                graphics.DrawImage(picture, 0, 0, image.Width, image.Height);
                    }
                }
                // IsEncrypted, ComplianceLevel and ImageQuality are ignored by this Export. The
                // file is encrypted whenever UserPassword is non-empty, whereas Telerik encrypts
                // only when IsEncrypted is set.
                if (!string.IsNullOrEmpty(ExportSettings.UserPassword))
                    target.SecuritySettings.UserPassword = ExportSettings.UserPassword;
                target.Save(output, false);
            }
        }
    }
}
