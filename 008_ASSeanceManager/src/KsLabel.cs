/*
 * Label subclass whose constructor sets a transparent background and white text.
 */
namespace ASSeanceManager
{
    using System.Drawing;
    using System.Windows.Forms;

    public sealed class KsLabel : Label
    {
        public KsLabel()
        {
            this.BackColor = Color.Transparent;
            this.ForeColor = Color.White;
        }
    }
}
