// Stand-in for Syncfusion.Pdf.Graphics.PdfTemplate and PdfGraphics: what is drawn is kept and drawn with
// PDFsharp's XGraphics when the template becomes an appearance stream or the page is saved (Draw).
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfTemplate
    {
        public PdfGraphics Graphics { get; } = new PdfGraphics();
    }

    public class PdfGraphics
    {
        private readonly List<Action<XGraphics>> _operations = new List<Action<XGraphics>>();

        internal bool IsEmpty => _operations.Count == 0;

        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle, PdfStringFormat format)
        {
            _operations.Add(gfx => DrawText(gfx, s, font, brush, new XRect(layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height), format));
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, System.Drawing.RectangleF layoutRectangle, PdfStringFormat format)
        {
            _operations.Add(gfx => DrawText(gfx, s, font, brush, new XRect(layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height), format));
        }

        public void DrawRectangle(PdfBrush brush, System.Drawing.RectangleF rectangle)
        {
            DrawRectangle(brush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        public void DrawRectangle(PdfBrush brush, float x, float y, float width, float height)
        {
            _operations.Add(gfx => gfx.DrawRectangle(brush.XBrush, x, y, width, height));
        }

        public void DrawImage(PdfImage image, System.Drawing.PointF point, System.Drawing.SizeF size)
        {
            DrawImage(image, point.X, point.Y, size.Width, size.Height);
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            _operations.Add(gfx => gfx.DrawImage(image.XImage, x, y, width, height));
        }

        internal void Draw(XGraphics gfx)
        {
            foreach (var operation in _operations)
                operation(gfx);
        }

        private static void DrawText(XGraphics gfx, string text, PdfFont font, PdfBrush brush, XRect layout, PdfStringFormat format)
        {
            var xfont = font.XFont;
            // Only PdfWordWrapType.Word wraps in this stub; Syncfusion also wraps in its other
            // wrapping modes, such as Character, but here any mode other than Word draws the text
            // as one unbroken line.
            var lines = format.WordWrap == PdfWordWrapType.Word
                ? Wrap(gfx, text, xfont, layout.Width)
                : new List<string> { text };
            double lineHeight = xfont.GetHeight() + format.LineSpacing;
            double height = lineHeight * lines.Count;
            double y = layout.Y;
            if (format.LineAlignment == PdfVerticalAlignment.Middle)
                y += (layout.Height - height) / 2;
            else if (format.LineAlignment == PdfVerticalAlignment.Bottom)
                y += layout.Height - height;
            foreach (var line in lines)
            {
                double width = gfx.MeasureString(line, xfont).Width;
                double x = layout.X;
                // Justified text is not spread across the line in this stub:
                // PdfTextAlignment.Justify is drawn like Left, unlike Syncfusion, which stretches
                // the line to the rectangle's width.
                if (format.Alignment == PdfTextAlignment.Center)
                    x += (layout.Width - width) / 2;
                else if (format.Alignment == PdfTextAlignment.Right)
                    x += layout.Width - width;
                gfx.DrawString(line, xfont, brush.XBrush, x, y, XStringFormats.TopLeft);
                y += lineHeight;
            }
        }

        // Breaks at plain spaces only, so that words joined by no-break spaces stay on one line.
        private static List<string> Wrap(XGraphics gfx, string text, XFont font, double width)
        {
            var lines = new List<string>();
            var line = "";
            foreach (var word in text.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && gfx.MeasureString(candidate, font).Width > width)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            lines.Add(line);
            return lines;
        }
    }
}
