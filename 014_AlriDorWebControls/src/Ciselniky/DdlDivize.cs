/*
 * Dropdown derived from TDropDownList that fills itself with divisions from
 * CisDivize.VsechnyDivize on the first request only. Each item shows the cely_nazev column and
 * uses cis_divize as its value. When any divisions exist, a leading item with the value "all" and
 * a localized label goes first, and the first item is selected. GetSelectedValuesWhereIn then
 * turns the current selection into a comma-separated list, expanding "all" into the values of
 * every other item.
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
    /// Dropdownlist, ktery naplni sadou divizi pouzivanych zamestnavatelem
    /// </summary>
    public class DdlDivize : TDropDownList, ILokalizace
    {

        protected override void OnLoad(EventArgs e)
        {
            base.OnInit(e);

            // Items are added only when the page is not posting back; on postback the list keeps
            // whatever the page restored.
            if (!Page.IsPostBack)
            {
                Width = 250;

                CisDivize cÈsela = new CisDivize();
                DataTable divize = cÈsela.VsechnyDivize();

                if (divize.Rows.Count > 0)
                {
                    ListItem itemVsechny = new ListItem(WebControlHelper.ZmenaTextu("[%Všechny%]") + " " + ReadGlobalResource.ReadString("_Divize").ToLower(), "all");
                    Items.Add(itemVsechny);
                }

                string textUdaje;
                string hodnota;
                for (int i = 0; i < divize.Rows.Count; i++)
                {
                    textUdaje = divize.Rows[i]["cely_nazev"].ToString();
                    hodnota = divize.Rows[i]["cis_divize"].ToString();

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

            // Example: with items all, 10 and 20, a selection containing all gives "10,20",
            // selecting only 20 gives "20", and an empty selection gives an empty string.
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
