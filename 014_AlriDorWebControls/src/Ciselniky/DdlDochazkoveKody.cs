/*
 * Multi-select dropdown filled on the first request with codes from CisDchKody.KodZkratkaNazev
 * called with "D". Each item shows kod_nazev and uses kod as its value. A leading item with value
 * "-1" stands for all codes and is selected by default. GetSelectedValuesWhereIn turns the
 * selection into a comma-separated list, replacing "-1" with the values of every other item.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;

using AlriDor.WebControlsAlone;
using AlriDor.Ciselniky;
using AlriDor.Obecne;


namespace AlriDor.WebControls.Ciselniky
{
    /// <summary>
    /// Dropdownlist, ktery naplni dochazkovymi kody
    /// </summary>
    [ToolboxData("<{0}:DdlDochazkoveKody runat=server></{0}:DdlDochazkoveKody>")]
    public class DdlDochazkoveKody : TDropDownList, ILokalizace
    {
        public string GetSelectedValuesWhereIn()
        {
            string whereIn = "";
            string[] vyb = GetSelectedValues();
            List<string> seznam = new List<string>(vyb);

            // Example: with items -1, A and B, a selection containing -1 gives "A,B" and selecting
            // A and B gives the same. If the list holds only the -1 item, the guard below leaves
            // an empty string.
            if (seznam.Contains("-1"))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Value != "-1")
                        whereIn += Items[i].Value + ",";
                }

                if(!string.IsNullOrEmpty(whereIn))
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

        
        protected override void OnLoad(EventArgs e)
        {
            base.OnInit(e);
            // Multiple selection is set on every load, postbacks included, and before the fill.
            SelectionMode = ListSelectionMode.Multiple;

            if (!Page.IsPostBack)
            {
                Width = 250;

                DataTable kody = CisDchKody.KodZkratkaNazev("D");
                // The label falls back to the fixed Czech text when the resource lookup returns
                // null or empty.
                string vsechnyKody = ReadGlobalResource.ReadString("Všechny kódy");
                if (string.IsNullOrEmpty(vsechnyKody))
                    vsechnyKody = "Všechny kódy";

                ListItem itemVsechnyKody = new ListItem(vsechnyKody, "-1");
                Items.Add(itemVsechnyKody);

                string textUdaje;
                string hodnota;
                for (int i = 0; i < kody.Rows.Count; i++)
                {
                    textUdaje = kody.Rows[i]["kod_nazev"].ToString();
                    hodnota = kody.Rows[i]["kod"].ToString();

                    // Rows with an empty code are skipped, so no item gets an empty value.
                    if (!string.IsNullOrEmpty(hodnota))
                    {
                        ListItem item = new ListItem(textUdaje, hodnota);
                        Items.Add(item);
                    }
                }

                SelectedIndex = 0;
            }   
        }
  }

}
