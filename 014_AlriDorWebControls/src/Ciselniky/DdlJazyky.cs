/*
 * Plain ASP.NET dropdown that, on the first request only, lists the languages from
 * CisJazyku.JazykySeznam. Each item shows cely_nazev and uses the jazyk column as its value. It
 * adds no leading summary item, sets no width and selects nothing explicitly.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI;
using AlriDor.Ciselniky;

namespace AlriDor.WebControls.Ciselniky
{
    /// <summary>
    /// Dropdownlist, ktery naplni seznamem jazyku
    /// </summary>
    public class DdlJazyky : DropDownList
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnInit(e);

            if (!Page.IsPostBack)
            {
                CisJazyku cÈsela = new CisJazyku();
                DataTable jazyky = cÈsela.JazykySeznam();

                string textUdaje;
                string hodnota;
                for (int i = 0; i < jazyky.Rows.Count; i++)
                {
                    textUdaje = jazyky.Rows[i]["cely_nazev"].ToString();
                    hodnota = jazyky.Rows[i]["jazyk"].ToString();

                    ListItem item = new ListItem(textUdaje, hodnota);
                    Items.Add(item);
                }
            }

        }

    }
}
