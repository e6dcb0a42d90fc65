/*
 * Dropdown that fills itself on the first request with the rows of CisSkupStred.VsechnySkupiny.
 * Each item shows cely_nazev and uses skup_str as its value. When the table has rows, a leading
 * item valued "all" with a localized label is added and the first item is selected.
 * GetSelectedValuesWhereIn builds a comma-separated value list from the selection, replacing "all"
 * with the values of all other items.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using AlriDor.Ciselniky;
using AlriDor.WebControlsAlone;
using AlriDor.Obecne;

namespace AlriDor.WebControls.Ciselniky
{
    /// <summary>
    /// Dropdownlist, ktery naplni skupinami stredisek
    /// </summary>
    public class DdlSkupStred : TDropDownList, ILokalizace
    {

        protected override void OnLoad(EventArgs e)
        {
            base.OnInit(e);

            if (!Page.IsPostBack)
            {
                Width = 250;

                CisSkupStred cÈsela = new CisSkupStred();
                DataTable stredSkupiny = cÈsela.VsechnySkupiny();

                // The all item exists only when there are groups, so an empty table yields an
                // empty list.
                if (stredSkupiny.Rows.Count > 0)
                {
                    ListItem itemVsechny = new ListItem(WebControlHelper.ZmenaTextu("[%Všechny%]") + " " + ReadGlobalResource.ReadString("_Skup_46__32_středisek").ToLower(), "all");
                    Items.Add(itemVsechny);
                }

                string textUdaje;
                string hodnota;
                for (int i = 0; i < stredSkupiny.Rows.Count; i++)
                {
                    textUdaje = stredSkupiny.Rows[i]["cely_nazev"].ToString();
                    hodnota = stredSkupiny.Rows[i]["skup_str"].ToString();

                    ListItem item = new ListItem(textUdaje, hodnota);
                    Items.Add(item);
                }
                SelectedIndex = 0;
            }
        }

        public string GetSelectedValuesWhereIn()
        {
            string whereIn = "";
            string[] vyb = GetSelectedValues();
            List<string> seznam = new List<string>(vyb);

            // Example: with items all, G1 and G2, a selection containing all yields "G1,G2"
            // whatever else is selected, while G2 alone yields "G2".
            if (seznam.Contains("all"))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Value != "all")
                        whereIn += Items[i].Value + ",";
                }
                whereIn = whereIn.Substring(0, whereIn.Length - 1);
            }
            else
            {
                for (int i = 0; i < vyb.Length; i++)
                {
                    whereIn += vyb[i];

                    if (i < vyb.Length - 1)
                        whereIn += ",";
                }
            }
            return whereIn;
        }
    }

}
