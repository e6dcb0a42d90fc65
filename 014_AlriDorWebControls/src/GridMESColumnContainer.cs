/*
 * Empty naming container control with no members of its own.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class GridMESColumnContainer : Control, INamingContainer
    {
        public GridMESColumnContainer() { }
    }
}
