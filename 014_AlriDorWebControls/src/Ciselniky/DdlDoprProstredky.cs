/*
 * Telerik dropdown that fills itself with the rows of SlcCisDruhDopr.Select, preceded by one item
 * created from a null text. It fills on the first request and also on any postback where the list
 * is empty.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI;
using AlriDor.Sluzebky;
using Telerik.Web.UI;

namespace AlriDor.WebControls.Ciselniky
{
    /// <summary>
    /// Dropdownlist, ktery naplni dopravni prostredky
    /// </summary>
    public class DdlDoprProstredky : RadDropDownList
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnInit(e);

            if (!Page.IsPostBack || Items.Count == 0)
            {
                string vsechny = null;

                DropDownListItem itemVsechny = new DropDownListItem(vsechny);
                Items.Add(itemVsechny);

                DataTable dtPr = SlcCisDruhDopr.Select();

                for (int i = 0; i < dtPr.Rows.Count; i++)
                {
                    string nazev = dtPr.Rows[i]["nazev"].ToString();
                    string kod = dtPr.Rows[i]["kod"].ToString();
                    // The code is padded to three characters before the name, so code "7" with
                    // name N gives "7   - N"; longer codes are kept whole.
                    DropDownListItem item = new DropDownListItem(kod.PadRight(3) + " - " + nazev, kod);
                    Items.Add(item);
                }
            }

        }

    }
}
