/*
 * A table row that adds nothing to HtmlTableRow.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class THtmlTableRow : HtmlTableRow
    {
        public THtmlTableRow()
            : base()
        {
        }
    }
}
