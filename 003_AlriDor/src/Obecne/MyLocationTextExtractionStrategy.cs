/*
 * Extends iText's location-based text extraction so that, while a page is parsed, each rendered
 * text chunk is also kept with its bounding rectangle in myPoints.
 */
using iTextSharp.text;
using iTextSharp.text.pdf.parser;
using System.Collections.Generic;


namespace AlriDor.Obecne
{

    public class RectAndText
    {
        public iTextSharp.text.Rectangle Rect;
        public string Text;
        public RectAndText(iTextSharp.text.Rectangle rect, string text)
        {
            Rect = rect;
            Text = text;
        }
    }

    public class MyLocationTextExtractionStrategy : LocationTextExtractionStrategy
    {
        public List<RectAndText> myPoints = new List<RectAndText>();

        public override void RenderText(TextRenderInfo renderInfo)
        {
            base.RenderText(renderInfo);

            // The rectangle runs from the start of the descent line (lower left) to the end of the
            // ascent line (upper right), covering the glyphs' full height; I1 is x and I2 is y.
            Vector startPosition = renderInfo.GetDescentLine().GetStartPoint();
            Vector endPosition = renderInfo.GetAscentLine().GetEndPoint();

            iTextSharp.text.Rectangle rect = new iTextSharp.text.Rectangle(startPosition[Vector.I1], startPosition[Vector.I2], endPosition[Vector.I1], endPosition[Vector.I2]);
            RectAndText Text = new RectAndText(rect, renderInfo.GetText());
            myPoints.Add(Text);
        }
    }


}
