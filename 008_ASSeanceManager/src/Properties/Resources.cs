using System.Drawing;

namespace ASSeanceManager.Properties
{
    /// <summary>The state images of the task list: a red mark for a task that ended in an error, a green one for a task that runs.</summary>
    internal static class Resources
    {
        internal static Image Attention_red => _Dot(Color.Red);

        internal static Image Ok_green => _Dot(Color.LimeGreen);

        private static Image _Dot(Color color)
        {
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Brush brush = new SolidBrush(color))
            {
                g.FillEllipse(brush, 2, 2, 12, 12);
            }
            return bitmap;
        }
    }
}
