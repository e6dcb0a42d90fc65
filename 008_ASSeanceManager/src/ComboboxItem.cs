/*
 * Pairs a display string with any value object; ToString returns Text, so list controls display
 * it.
 */
namespace ASSeanceManager
{
    using System.Windows.Forms;

    public class ComboboxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public override string ToString() => 
            this.Text;

        public ComboboxItem()
        {
        }
    }
}
