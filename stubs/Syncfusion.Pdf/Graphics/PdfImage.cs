// Stand-in for Syncfusion.Pdf.Graphics.PdfShapeElement, PdfImage, PdfBitmap and PdfMetafile: raster images
// read by PDFsharp (XImage: JPEG, PNG, BMP, GIF, TIFF). Metafiles (EMF/WMF) need GDI+ playback, which
// PDFsharp's portable build does not have: PdfMetafile refuses them (NotSupportedException).
using System;
using System.IO;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfLayoutBreakType { FitPage, FitElement, FitColumnsToPage }

    public enum PdfLayoutType { Paginate, OnePage }

    public class PdfMetafileLayoutFormat
    {
        public bool SplitImages { get; set; }
        public bool SplitTextLines { get; set; }
        public PdfLayoutBreakType Break { get; set; }
        public PdfLayoutType Layout { get; set; }
        public bool IsHTMLPageBreak { get; set; }
    }

    public abstract class PdfShapeElement
    {
        public abstract System.Drawing.RectangleF GetBounds();
    }

    public abstract class PdfImage : PdfShapeElement
    {
        internal XImage XImage { get; set; }

        /// <summary>Size in points.</summary>
        public System.Drawing.SizeF PhysicalDimension => new System.Drawing.SizeF((float)XImage.PointWidth, (float)XImage.PointHeight);

        public override System.Drawing.RectangleF GetBounds() => new System.Drawing.RectangleF(System.Drawing.PointF.Empty, PhysicalDimension);

        public static PdfImage FromStream(Stream stream) => new PdfBitmap(stream);
    }

    public class PdfBitmap : PdfImage
    {
        public PdfBitmap(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            XImage = XImage.FromStream(buffer);
        }
    }

    public class PdfMetafile : PdfImage
    {
        public PdfMetafile(Stream stream)
        {
            throw new NotSupportedException("Metafiles (EMF/WMF) cannot be converted to PDF here.");
        }

        /// <summary>
        /// The format argument is ignored here and the image is drawn once, scaled into the bounds
        /// on this page, whereas Syncfusion uses the layout format to continue a tall metafile
        /// across further pages.
        /// </summary>
        public void Draw(PdfPage page, System.Drawing.RectangleF bounds, PdfMetafileLayoutFormat format)
        {
            page.Graphics.DrawImage(this, bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        public void Draw(PdfPage page, System.Drawing.PointF location, PdfMetafileLayoutFormat format)
        {
            page.Graphics.DrawImage(this, new System.Drawing.PointF(location.X, location.Y), PhysicalDimension);
        }
    }
}
