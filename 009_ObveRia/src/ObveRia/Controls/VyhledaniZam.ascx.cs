/*
 * Lets a user search employees in a Telerik combo box that loads matches on demand from a static
 * page method. GetZamestnance filters by personal number, or by surname or workplace-name prefix,
 * and returns ten items per request. Each item's value is the workplace id and personal number
 * joined by an underscore, and the control's two properties split that value back into its parts.
 * Prava is written into the page as the script variable rcb_VyhledaniZamPrava, and the page method
 * reads a prava flag from the combo's request context.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Web.Services;
using Telerik.Web.UI;
using System.Collections.Generic;

namespace ObveRia.Controls
{
    public partial class VyhledaniZam : System.Web.UI.UserControl
    {
        public bool Prava { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {     
            // Registered on each load so the client variable matches the current Prava value,
            // rendered as true or false.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "startup_rcb_VyhledaniZamPrava", String.Format(@"rcb_VyhledaniZamPrava = " + Prava.ToString().ToLower() + @";"), true);
        }

        /// <summary>
        /// Takes the part after the underscore of the selected value, e.g. "12_1045" gives 1045; an
        /// empty value, or one without exactly one underscore, gives null.
        /// </summary>
        public decimal? GetSelectedOscislo {
            get {
                string id_oc = this.RadComboBox_zam.SelectedValue;
                string[] result = id_oc.Split('_');
                if (result.Length == 2 && decimal.TryParse(result[1], out decimal oscislo))
                    return oscislo;
                else
                    return null;
            }
        }

        /// <summary>
        /// Same split as GetSelectedOscislo but returns the first part, e.g. "12_1045" gives 12.
        /// </summary>
        public int? GetIdPracmista
        {
            get
            {
                string id_oc = this.RadComboBox_zam.SelectedValue;
                string[] result = id_oc.Split('_');
                if (result.Length == 2 && int.TryParse(result[0], out int idPracmista))
                    return idPracmista;
                else
                    return null;
            }
        }
    }

    public class VyhledaniZam_pom : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A number is matched exactly against os_cislo; any other text is lower-cased and matched
        /// as a prefix of the surname or workplace name; empty text leaves the filter empty.
        /// </summary>
        private static DataTable _getData(string text, bool prava)
        {
            DataTable dtm = new DataTable();
            dtm.Columns.Add("os_cislo", typeof(decimal));
            dtm.Columns.Add("cele_jmeno", typeof(String));
            dtm.Columns.Add("id_pracmist", typeof(int));
            dtm.Columns.Add("naz_pracmist", typeof(String));
            dtm.Columns.Add("id_oc", typeof(String));

            ParametryPrikazu pp = new ParametryPrikazu();
            string where = string.Empty;


            if (!string.IsNullOrEmpty(text))
            {
                text = text.ToLower();
                if (decimal.TryParse(text, out decimal _osCislo))
                {
                    where = "a.os_cislo=@os_cislo";
                    pp.Add(new VelmeZo("os_cislo", DbType.Decimal, _osCislo));
                }
                else
                {
                    where = "((LOWER(a.prijmeni) LIKE @txt+'%') or (LOWER(m.naz_pracmist)  LIKE @txt+'%'))";
                    pp.Add(new VelmeZo("txt", DbType.String, text));
                }
            }

            DataTable dt = Prac_pom.GetPomery("p", DateTime.Now.Date, where, prava, pp);

            for (int _dtRows = 0; _dtRows < dt.Rows.Count; _dtRows++)
            {
                DataRow dr = dtm.Rows.Add();
                dr["os_cislo"] = dt.Rows[_dtRows]["os_cislo"];
                dr["cele_jmeno"] = dt.Rows[_dtRows]["cele_jmeno"];
                dr["id_pracmist"] = dt.Rows[_dtRows]["id_pracmist"];
                // The source column naz_mist is renamed to naz_pracmist here.
                dr["naz_pracmist"] = dt.Rows[_dtRows]["naz_mist"];
                // Builds the combo value that GetIdPracmista and GetSelectedOscislo parse back.
                dr["id_oc"] = dt.Rows[_dtRows]["id_pracmist"].ToString() + "_" + dt.Rows[_dtRows]["os_cislo"].ToString();
            }

            return dtm;
        }


        [WebMethod]
        public static RadComboBoxData GetZamestnance(RadComboBoxContext context)
        {
            bool prava = false;
            // prava counts as true only when the context value reads true, in any letter case; a
            // missing key means false.
            if (context.ContainsKey("prava"))
                prava = context["prava"].ToString().ToLower() == "true";

            DataTable dt = _getData(context.Text, prava);
            RadComboBoxData comboData = new RadComboBoxData();

            // Paging: NumberOfItems is how many items the combo already holds. With 20 loaded and
            // 35 rows, items 20 to 29 are sent and EndOfItems is false; the next call sends 30 to
            // 34 and sets it true.
            int itemOffset = context.NumberOfItems;
            int endOffset = Math.Min(itemOffset + 10, dt.Rows.Count);
            comboData.EndOfItems = endOffset == dt.Rows.Count;

            List<RadComboBoxItemData> itemData = new List<RadComboBoxItemData>(endOffset - itemOffset);

            Page p = HttpContext.Current.CurrentHandler as Page;

            for (int i = itemOffset; i < endOffset; i++)
            {
                RadComboBoxItemData p1 = new RadComboBoxItemData();
                // The display text is built by Pracovnik.OsCisloCeleJmeno from the personal number
                // rather than taken from the cele_jmeno column.
                p1.Text = Pracovnik.OsCisloCeleJmeno(Convert.ToDecimal(dt.Rows[i]["os_cislo"]));
                p1.Value = dt.Rows[i]["id_oc"].ToString();
                p1.Attributes.Add("NazPracmist", dt.Rows[i]["naz_pracmist"].ToString());
                // The photo URL is resolved against the current page and asks for an image at most
                // 58 by 58.
                p1.Attributes.Add("ImageUrl", p.ResolveUrl("~/Obecne/EmployeePhoto.aspx?os_cislo=" + dt.Rows[i]["os_cislo"].ToString() + "&maxHeight=58&maxWidth=58"));
                itemData.Add(p1);
            }

            comboData.Items = itemData.ToArray();
            return comboData;
        }
    }
}
