// Stand-in for Syncfusion.Pdf.PdfPageBase: a page of a document (a PDFsharp page). What is drawn on it
// through Graphics is drawn with PDFsharp when the document is saved.
using System.Linq;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf
{
    public class PdfPageBase
    {
        private Graphics.PdfGraphics _graphics;

        internal PdfPageBase(PdfSharp.Pdf.PdfPage page)
        {
            Page = page;
        }

        internal PdfSharp.Pdf.PdfPage Page { get; set; }

        internal PdfDocumentBase Owner { get; set; }

        /// <summary>Offset of the drawing area from the page's top left corner (the margins of a new page).</summary>
        internal XPoint Origin { get; set; }

        public Graphics.PdfGraphics Graphics => _graphics ?? (_graphics = new Graphics.PdfGraphics());

        /// <summary>Page size in points.</summary>
        public System.Drawing.SizeF Size => new System.Drawing.SizeF((float)Page.Width.Point, (float)Page.Height.Point);

        /// <summary>The text of the page, read with PdfPig from the saved document.</summary>
        public string ExtractText(bool layout)
        {
            int index = Owner.PageIndex(this);
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(Owner.ToBytes()))
            {
                var page = doc.GetPage(index + 1);
                return layout ? string.Join(" ", page.GetWords().Select(w => w.Text)) : page.Text;
            }
        }

        /// <summary>Draws what was drawn through Graphics onto the PDFsharp page (once).</summary>
        internal void Flush()
        {
            if (_graphics == null || _graphics.IsEmpty)
                return;
            using (var gfx = XGraphics.FromPdfPage(Page, XGraphicsPdfPageOptions.Append))
            {
                gfx.TranslateTransform(Origin.X, Origin.Y);
                _graphics.Draw(gfx);
            }
            _graphics = null;
        }
    }
}
