/*
 * Summary report page that shows one month of rows in a grid. On the first request the grid's
 * period selector is set to the current period. Each data request stores the selected period in
 * view state (Obdobi) and loads rows for it. Obdobi is then reused by the redirect buttons, which
 * put it into an encrypted query string, and by the grid's PreRender, which writes its year and
 * month into client script variables. CSS classes for headers and cells are built from column and
 * group names, and a static page method saves a trimmed note for one template row.
 */
using AlriDor.ZakSpec.OdmenyJalritor;
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.Extensions;
using AlriDor.WebControls;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class SestavaSouhrnPT : TPage
    {
        public SestavaSouhrnPT()
        {
            this.IdPrava = 451; //Defaultní hodnota jinak bychom museli vždy zadávat v definici stránky
        }

        #region Viewstate

        /// <summary>
        /// Kept in view state so it survives postbacks. It stays null until NeedDataSource has run
        /// once.
        /// </summary>
        public DateTime? Obdobi
        {
            set { ViewState["obdobi"] = value; }
            get { return (ViewState["obdobi"] != null) ? (DateTime?) ViewState["obdobi"] : null; }
        }

        #endregion

        #region Page Events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack)
            {
                // Only the first request sets the period, so on postbacks the user's choice stays.
                TRG_odmeny.Datum.SelectedObdobi = AlriDor.Globals.AktObdobi;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (TRG_odmeny.MasterTableView.ColumnGroups.Count > 0)
            {
                foreach (GridColumnGroup gcg in TRG_odmeny.MasterTableView.ColumnGroups)
                    gcg.HeaderStyle.CssClass = "ks-s-header-" + gcg.Name;                
            }
        }

        #endregion

        #region Grid Events

        protected void TRG_odmeny_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            Obdobi = TRG_odmeny.Datum.SelectedObdobi.Value;
            TRG_odmeny.DataSource = new PTDataProSestavu().GetData(Obdobi.Value);
        }

        protected void TRG_odmeny_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.ItemType == GridItemType.Header)
            {
                GridHeaderItem hdr = (GridHeaderItem)e.Item;
                GridColumnCollection cols = (sender as TRadGrid).MasterTableView.Columns;
                foreach (GridColumn col in cols)
                {
                    // A class is set only when the owner table has a column with the same unique
                    // name, for example column "kc" gets "ks-head-kc".
                    if (e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(col.UniqueName) != null)
                        e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(col.UniqueName).HeaderStyle.CssClass = "ks-head-" + col.UniqueName;
                }
            }
            else if (e.Item is GridDataItem)
            {
                GridColumnCollection cols = (sender as TRadGrid).MasterTableView.Columns;
                foreach (GridColumn col in cols)
                {
                    GridDataItem item = (GridDataItem)e.Item;
                    // Alternating rows and normal rows get different prefixes, for example
                    // "ks-alt-kc" and "ks-kc". Other data item types keep their classes.
                    if (e.Item.ItemType == GridItemType.AlternatingItem)
                    {
                        item[col].CssClass = "ks-alt-" + col.UniqueName;
                    }
                    else if (e.Item.ItemType == GridItemType.Item)
                    {
                        item[col].CssClass = "ks-" + col.UniqueName;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// CommandArgument holds a target path followed by '?' and key=value pairs joined by
        /// '&amp;'. For example "Detail.aspx?sablona=X&amp;n=5" splits into ["Detail.aspx",
        /// "sablona=X", "n=5"]. Each pair goes into the query, and the period is added last. The
        /// whole query is encrypted before the redirect.
        /// </summary>
        protected void url_button_Click(object sender, EventArgs e)
        {
            TRadButton btn = (TRadButton)sender;
            // A blank argument means there is nowhere to go, so the click does nothing.
            if (string.IsNullOrWhiteSpace(btn.CommandArgument)) return;
            string[] query = btn.CommandArgument.Split('?', '&');
            string dest = query[0];
            NameValueCollection nwc = new NameValueCollection();
            for (int i = 1; i < query.Length; i++)
            {
                string[] v = query[i].Split('=');
                nwc.Add(v[0], v[1]);
                // A "sablona" pair also stores the chosen template name in the session and turns
                // on the template filtering flag there.
                if (v[0] == "sablona")
                {
                    AlriDor.Obecne.SessionInfo.SetVariable("odmeny_pt_sablona_name_vybrana", v[1]);
                    AlriDor.Obecne.SessionInfo.SetVariable("odmeny_pt_sablona_filtrace", true);
                }
            }

            // A nullable DateTime turns into an empty string when it has no value. Otherwise it is
            // formatted with the current culture.
            nwc.Add("obdobi", Obdobi.ToString());
            AlriDor.QueryStringCrypto qsCrypto = new AlriDor.QueryStringCrypto();
            dest = qsCrypto.AddEncryptQuery(dest, nwc);
            Response.Redirect(dest);
        }

        /// <summary>
        /// Page method called from client script. It builds the template row from the template
        /// name, the first day of the given year and month, and the personal number, then saves the
        /// note. It returns an empty string.
        /// </summary>
        [WebMethod]
        public static string UlozitPoznamku(decimal os_cislo, short cislo_pom, string sablona, int rok, int mes, string poznamka)
        {
            AlriDor.ZakSpec.OdmenyJalritor.SablonaPT st = new AlriDor.ZakSpec.OdmenyJalritor.SablonaPT(sablona, new DateTime(rok, mes, 1), os_cislo);
            poznamka = poznamka.SafeTrim();
            // The null-conditional call skips the cut when the trimmed note is null. Otherwise the
            // note is limited to at most 100 characters.
            poznamka = poznamka?.SafeSubstring(0, 100);
            st.UlozitPoznamku(poznamka);
            return string.Empty;
        }

        protected void TRG_odmeny_PreRender(object sender, EventArgs e)
        {
            // Writes the period's year and month into client-side variables. Registering under a
            // fixed key adds the script only once per request.
            System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "sestava_souhrn_ulozeni",
                string.Format("sestava_souhrn_rok={0};sestava_souhrn_mes={1};", Obdobi.Value.Year, Obdobi.Value.Month), true);
        }
    }
}
