// Stand-in for Telerik.Windows.Documents.Flow.FormatProviders.Pdf (commercial, served by no registry here).
// Laying out Word documents is a renderer, which a stand-in does not rebuild: this one writes the text of each
// paragraph, wrapped to the width of an A4 page, through PDFsharp with the font that PDFsharp ships.
using System;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Flow.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Telerik.Windows.Documents.Flow.FormatProviders.Pdf
{
    public class PdfFormatProvider
    {
        private const double Margin = 56;

        private sealed class ShippedFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo("SegoeWP", isBold, isItalic);
            }

            public byte[] GetFont(string faceName)
            {
                return PdfSharp.WPFonts.FontDataHelper.SegoeWP;
            }
        }

        /// <summary>
        /// Telerik lays documents out as Word would; this stub draws only each paragraph's plain
        /// text in one 11-point font, dropping styles, tables and images, and it installs a global
        /// font resolver when none is set.
        /// </summary>
        public byte[] Export(RadFlowDocument document)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new ShippedFontResolver();
            var font = new XFont("SegoeWP", 11);
            using (var pdf = new PdfDocument())
            {
                XGraphics graphics = null;
                double y = 0, width = 0, bottom = 0;
                Action newPage = () =>
                {
                    graphics?.Dispose();
                    PdfPage page = pdf.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    y = Margin;
                    width = page.Width.Point - 2 * Margin;
                    bottom = page.Height.Point - Margin;
                };
                newPage();
                double lineHeight = font.GetHeight();
                foreach (W.Paragraph paragraph in document.Body.Descendants<W.Paragraph>())
                {
                    string text = string.Concat(paragraph.Descendants<W.Text>().Select(t => t.Text));
                    string line = string.Empty;
                    foreach (string word in text.Split(' '))
                    {
                        string longer = line.Length == 0 ? word : line + " " + word;
                        if (line.Length > 0 && graphics.MeasureString(longer, font).Width > width)
                        {
                            if (y + lineHeight > bottom)
                                newPage();
                            graphics.DrawString(line, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
                            y += lineHeight;
                            longer = word;
                        }
                        line = longer;
                    }
                    if (y + lineHeight > bottom)
                        newPage();
                    if (line.Length > 0)
                        graphics.DrawString(line, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
                    y += lineHeight;
                }
                graphics.Dispose();
                using (var output = new MemoryStream())
                {
                    pdf.Save(output, false);
                    return output.ToArray();
                }
            }
        }

        public RadFixedDocument ExportToFixedDocument(RadFlowDocument document)
        {
            // This goes through PDF bytes and reads them back, so the fixed document holds only
            // that plain text.
            return new Fixed.FormatProviders.Pdf.PdfFormatProvider().Import(Export(document));
        }
    }
}
