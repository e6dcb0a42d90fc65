/*
 * Code-behind for a page whose data list hides each data row's "div_praxe" control when the
 * customer lacks the Tym module; the constructor sets the page's permission id and help page.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using AlriDor;
using Telerik.Web.UI;

namespace ObveRia.Zamestnanec
{
    public partial class PracPomer : TPageZam
    {
        public PracPomer()
        {
            IdPrava = 7;
            HelpURL = "Pracovn%C3%AD_pom%C4%9Bry_%28KS_port%C3%A1l%29";
        }

        protected void TDataList1_ItemCreated(object sender, DataListItemEventArgs e)
        {
            // Only Item and AlternatingItem rows hold the per-record template, so header, footer
            // and separator rows are skipped.
            if ((e.Item.ItemType == ListItemType.Item
                || e.Item.ItemType == ListItemType.AlternatingItem)
                && !Zakaznik.HasModul(AppModul.Tym)
                )
            {
                Control c = e.Item.FindControl("div_praxe");
                // Guards against templates without that control, which would otherwise throw.
                if (null != c)
                    c.Visible = false;
            }
        }
    }
}
