// Stand-in for iTextSharp 5 (no registry here serves it): page geometry, colours and images of iTextSharp.text.
namespace iTextSharp.text
{
    /// <summary>A rectangle in PDF user space (origin bottom left), given by its lower-left and upper-right corners.</summary>
    public class Rectangle
    {
        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Left = System.Math.Min(llx, urx);
            Right = System.Math.Max(llx, urx);
            Bottom = System.Math.Min(lly, ury);
            Top = System.Math.Max(lly, ury);
        }

        public float Left { get; }
        public float Right { get; }
        public float Bottom { get; }
        public float Top { get; }
        public float Width => Right - Left;
        public float Height => Top - Bottom;
    }

    public class BaseColor
    {
        public static readonly BaseColor WHITE = new BaseColor(255, 255, 255);
        public static readonly BaseColor YELLOW = new BaseColor(255, 255, 0);

        public BaseColor(int red, int green, int blue)
        {
            R = red;
            G = green;
            B = blue;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
    }

    /// <summary>An image to place in a document: its encoded bytes (PNG, JPEG, ...).</summary>
    public class Image
    {
        private Image(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public static Image GetInstance(byte[] data)
        {
            return new Image(data);
        }
    }
}
