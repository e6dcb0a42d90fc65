// Stand-in for Syncfusion.Drawing.RectangleF (Syncfusion's own drawing types): a rectangle in points.
namespace Syncfusion.Drawing
{
    public struct RectangleF
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
