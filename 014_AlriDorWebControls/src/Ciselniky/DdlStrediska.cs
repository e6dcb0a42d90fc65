/*
 * Dropdown whose content depends on TypyStredisek, a setting kept in view state that is read
 * during the first load, so it must be set before then. On the first request it queries
 * CisStredisko with RadkovePrava set and always adds a leading "all" item. It then adds one item
 * per row, showing cely_nazev with str as the value, and selects the first item.
 * GetSelectedValuesWhereIn returns the selection as single-quoted, comma-separated strings.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using AlriDor.Ciselniky;
using AlriDor.WebControlsAlone;
using AlriDor.Obecne;

namespace AlriDor.WebControls.Ciselniky
{
    /// <summary>
    /// Dropdownlist, ktery naplni strediskami
    /// </summary>
    public class DdlStrediska : TDropDownList, ILokalizace
    {
        public enum TypStrediska { Všechna, Pracovní, Kmenová };

        public TypStrediska TypyStredisek
        {
            get { 
                object o = ViewState["_typStred"];
                // Without a stored value the type defaults to Všechna.
                return (o == null) ? TypStrediska.Všechna : (TypStrediska)o; 
            }
            set{
                ViewState["_typStred"] = value;
            }
        }

        public string GetSelectedValuesWhereIn()
        {
            string whereIn = "";
            string[] vyb = GetSelectedValues();
            List<string> seznam = new List<string>(vyb);

            if (seznam.Contains("all"))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    // Values are quoted with inner single quotes doubled, so an all selection over
                    // items A1 and B'2 yields 'A1','B''2'.
                    if (Items[i].Value != "all")
                        whereIn += "'" + Items[i].Value.Replace("'", "''") + "',";
                }
                
                if(!string.IsNullOrEmpty(whereIn))
                    whereIn = whereIn.Substring(0, whereIn.Length - 1);
            }
            else
            {
                for (int i = 0; i < vyb.Length; i++)
                {
                    // A null selected value becomes the empty quoted string ''.
                    whereIn += "'" + (vyb[i] ?? "").Replace("'", "''") + "'";
                    if (i < vyb.Length - 1)
                        whereIn += ",";
                }
            }
            return whereIn;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnInit(e);

            if (!Page.IsPostBack)
            {
                Width = 250;

                CisStredisko cÈsela = new CisStredisko();
                cÈsela.RadkovePrava = true;
                // An empty table is the starting value, so the Kmenová type ends with the "all"
                // item as the only entry.
                DataTable strediska = new DataTable();

                if (TypyStredisek == TypStrediska.Všechna)
                {
                    strediska = cÈsela.VsechnaStrediska(Globals.AktObdobi, Globals.AktObdobi);
                }
                else if (TypStrediska.Kmenová == TypyStredisek) {
                    //nepouziva se
                }
                else if (TypStrediska.Pracovní == TypyStredisek)
                {
                    strediska = cÈsela.PristupnaPracStrediska(Globals.AktObdobi);
                }
                
                ListItem itemVsechny = new ListItem(WebControlHelper.ZmenaTextu("[%Všechny%]") + " " + ReadGlobalResource.ReadString("_Střediska").ToLower(), "all");
                Items.Add(itemVsechny);

                string textUdaje;
                string hodnota;
                for (int i = 0; i < strediska.Rows.Count; i++)
                {
                    textUdaje = strediska.Rows[i]["cely_nazev"].ToString();
                    hodnota = strediska.Rows[i]["str"].ToString();

                    ListItem item = new ListItem(textUdaje, hodnota);
                    Items.Add(item);
                }
                SelectedIndex = 0;
            }

        }
 
    }

}
