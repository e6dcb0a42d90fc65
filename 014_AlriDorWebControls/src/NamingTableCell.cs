/*
 * A table cell that opens its own naming scope, so child control IDs are made unique under it.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class NamingTableCell : TableCell, INamingContainer
    {
        public NamingTableCell() { }
    }
}
