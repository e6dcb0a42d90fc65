// Stand-in for iTextSharp 5 (no registry here serves it): iTextSharp.text.pdf.parser, the text of a page and where
// each word of it stands, handed on to PdfPig. A render event is one word.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf.parser
{
    public class Vector
    {
        public const int I1 = 0;
        public const int I2 = 1;
        public const int I3 = 2;

        private readonly float[] _v;

        public Vector(float x, float y, float z)
        {
            _v = new[] { x, y, z };
        }

        public float this[int index] => _v[index];
    }

    public class LineSegment
    {
        private readonly Vector _start;
        private readonly Vector _end;

        public LineSegment(Vector start, Vector end)
        {
            _start = start;
            _end = end;
        }

        public Vector GetStartPoint() => _start;
        public Vector GetEndPoint() => _end;
    }

    public class TextRenderInfo
    {
        private readonly Word _word;

        internal TextRenderInfo(Word word)
        {
            _word = word;
        }

        public string GetText() => _word.Text;

        public LineSegment GetDescentLine() => Line((float)_word.BoundingBox.Bottom);

        public LineSegment GetAscentLine() => Line((float)_word.BoundingBox.Top);

        private LineSegment Line(float y)
        {
            return new LineSegment(new Vector((float)_word.BoundingBox.Left, y, 1), new Vector((float)_word.BoundingBox.Right, y, 1));
        }
    }

    public interface ITextExtractionStrategy
    {
        void RenderText(TextRenderInfo renderInfo);
        string GetResultantText();
    }

    /// <summary>Collects the words of a page; the text is the words in reading order, lines broken where the baseline moves.</summary>
    public class LocationTextExtractionStrategy : ITextExtractionStrategy
    {
        private readonly List<TextRenderInfo> _chunks = new List<TextRenderInfo>();

        public virtual void RenderText(TextRenderInfo renderInfo)
        {
            _chunks.Add(renderInfo);
        }

        public virtual string GetResultantText()
        {
            StringBuilder sb = new StringBuilder();
            float? lastY = null;
            foreach (TextRenderInfo c in _chunks)
            {
                // A line break comes only from a change of more than one unit in the word's bottom
                // edge, taken from its bounding box rather than the font's descent, and words keep
                // the order PdfPig gives; iTextSharp's strategy sorts its chunks by line and
                // position and inserts spaces from the gaps between them.
                float y = c.GetDescentLine().GetStartPoint()[Vector.I2];
                if (lastY.HasValue)
                    sb.Append(System.Math.Abs(lastY.Value - y) > 1 ? "\n" : " ");
                sb.Append(c.GetText());
                lastY = y;
            }
            return sb.ToString();
        }
    }

    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber)
        {
            return GetTextFromPage(reader, pageNumber, new LocationTextExtractionStrategy());
        }

        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy)
        {
            ParsingOptions options = new ParsingOptions { Password = reader.Password };
            using (UglyToad.PdfPig.PdfDocument doc = UglyToad.PdfPig.PdfDocument.Open(reader.Bytes, reader.Password == null ? null : options))
            {
                foreach (Word word in doc.GetPage(pageNumber).GetWords())
                    strategy.RenderText(new TextRenderInfo(word));
            }
            return strategy.GetResultantText();
        }
    }
}
