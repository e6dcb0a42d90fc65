using System.Linq;
using System.Web.UI.WebControls;

namespace AlriDor.WebControlsAlone
{
    /// <summary>
    /// List of items with single or multiple selection, returning the selected values.
    /// </summary>
    public class TDropDownList : ListBox
    {
        public TDropDownList()
        {
            Rows = 1;
        }

        /// <summary>
        /// Values of the selected items.
        /// </summary>
        public string[] GetSelectedValues()
        {
            return Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value).ToArray();
        }

        /// <summary>
        /// Values of the selected items, separated by commas.
        /// </summary>
        public string GetSelectedValuesCarka
        {
            get { return string.Join(",", GetSelectedValues()); }
        }
    }
}
