/*
 * Shows, for a chosen template and month, a Telerik grid of requests whose columns are built at
 * run time from the template's items. Static Ajax web methods let the client page edit item
 * values, move requests between workflow states and apply guarantees. The selected template and
 * the filter flag are kept in session, so the page lifecycle, the grid events and the web methods
 * all read the same keys. Columns are rebuilt in Page_Init and before each explicit load, then
 * NeedDataSource fetches rows and ItemDataBound colours cells and writes the pipe-delimited
 * arguments the client sends back to the web methods. Encrypted query-string parameters only seed
 * the first, non-postback request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Web.Services;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using Telerik.Web.UI;
using AlriDor;
using AlriDor.Extensions;
using AlriDor.WebControls;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.Pozadavky;
using AlriDor.Funkce;
using AlriDor.ZakSpec.OdmenyJalritor;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// A new page instance serves each request, so the private fields below start empty on every
    /// postback; only session and control state carry values across requests.
    /// </summary>
    public class OdmenyPT : TPage
    {
        protected RadCodeBlock rcb;
        protected RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected TRadMonthYearPicker rmyp_obdobi;
        protected TRadComboBox rcb_sablony;
        protected TRadButton rb_nacist;
        protected TRadButton TRB_filtrace;
        protected TRadButton TRB_export;
        protected RadLabel lab_hrom_zmena;
        protected TRadButton button_zmena_stavu;
        protected TRadComboBox combo_zmena_stavu;
        protected RadTextBox txt_poznamka;
        protected TRadButton butt_provest;
        protected TRadGrid TRG_odmeny;
        protected RadAjaxLoadingPanel RALP_TRadGrid;
        protected HiddenField hf_sablona;
        protected HiddenField hf_grid;

        /// <summary>
        /// Template items that got an editable or read-only column in the latest _createColumns
        /// run. ItemDataBound walks these lists to colour headers and cells and to wire edit
        /// buttons, so they must be filled before binding. Fixed columns created without a template
        /// item are not in either list.
        /// </summary>
        protected List<PolozkaPT> EditableColumns { get; set; }
        protected List<PolozkaPT> ReadOnlyColumns { get; set; }

        /// <summary>
        /// Values decrypted from the query string in Page_PreInit. They stay null on postbacks, so
        /// the period preset, the template access check and the os_cislo filter apply only to the
        /// first load.
        /// </summary>
        private DateTime? obdobi_par { get; set; }
        private decimal? os_cislo_par { get; set; }
        private string sablona_par { get; set; }
        /// <summary>
        /// Set in the header branch of ItemDataBound from right 426. Decides whether the
        /// guarantee-amount edit button is shown on rows that already have a guarantee and a
        /// gross-wage total.
        /// </summary>
        private bool _garanceEditable = false;
        /// <summary>
        /// Distinct trimmed stav values of the bound rows, and whether any row was editable.
        /// OnPreRenderComplete runs disableCheckBox() on the client when rows mix states or when
        /// none can be edited.
        /// </summary>
        private List<string> _stavy_v_gridu = new List<string>();
        private bool _alespon_jeden_editable = false;

        public OdmenyPT()
        {
            IdPrava = 423; // OdmenyJalritor
            AutomatickyUlozitNastaveni = true;
            // Runs before Page_PreInit can store a template from the query string, so on that
            // first request the earlier session value is used, or "2" when none is stored.
            if (SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana") != null)
                VerzeStranky = SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana").ToString();
            else VerzeStranky = "2";
        }

        protected override void Page_Init(object sender, EventArgs e)
        {
            base.Page_Init(sender, e);
            _createColumns(TRG_odmeny);
        }

        /// <summary>
        /// The query string is decrypted only on the first request. A template passed this way is
        /// written to session with filtering switched on, and Page_Init, which runs after PreInit,
        /// already builds columns for it.
        /// </summary>
        protected override void Page_PreInit(object sender, EventArgs e)
        {
            base.Page_PreInit(sender, e);
            if (!IsPostBack)
            {
                QueryStringCrypto QSC = new QueryStringCrypto();
                System.Collections.Specialized.NameValueCollection Par = QSC.DecryptRequestQuery();

                if (Par.Count > 0)
                {
                    string new_par = Par["sablona"];
                    if (!string.IsNullOrEmpty(new_par)) 
                        sablona_par = new_par;

                    new_par = Par["obdobi"];
                    // Convert.ToDateTime parses with the current culture and throws on text it
                    // cannot parse.
                    if (!string.IsNullOrEmpty(new_par)) 
                        obdobi_par = Convert.ToDateTime(new_par);

                    os_cislo_par = Convert.ToInt32(Par["os_cislo"]);

                    if (!string.IsNullOrEmpty(sablona_par))
                    {
                        SessionInfo.SetVariable("odmeny_pt_sablona_name_vybrana", sablona_par);
                        SessionInfo.SetVariable("odmeny_pt_sablona_filtrace", true);
                    }
                }
            }
        }

        /// <summary>
        /// On the first request the period picker is preset before _nactiSablony runs, because the
        /// template list is read for the picker's month through obdobi and IdPracmista.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            if (!IsPostBack)
            {
                if (obdobi_par.HasValue) 
                    rmyp_obdobi.SelectedDate = obdobi_par;
                else rmyp_obdobi.SelectedDate = Globals.AktObdobi;

                _nactiSablony();
            }

            // Attached on every request because event subscriptions do not outlive the page
            // instance; the handler hides the grouping entries in the column header menu.
            TRG_odmeny.HeaderContextMenu.ItemCreated += HeaderContextMenu_ItemCreated;
        }

        private void HeaderContextMenu_ItemCreated(object sender, RadMenuEventArgs e)
        {
            // Odstranit menu GroupBy a UnGroupBy
            switch (e.Item.Value)
            {
                case ("GroupBy"):
                    e.Item.Visible = false;
                    break;
                case ("UnGroupBy"):
                    e.Item.Visible = false;
                    break;
                case ("bottomGroupSeperator"):
                    e.Item.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Runs after postback events and restores the combo selection and the filter toggle from
        /// session, including values set by earlier web-method calls. Grid ViewState is kept only
        /// while filtering is on.
        /// </summary>
        protected override void Page_LoadComplete(object sender, EventArgs e)
        {
            base.Page_LoadComplete(sender, e);

            string sablona_nazev = string.Empty;

            if (SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana") != null)
            {
                sablona_nazev = SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana").ToString();
                rcb_sablony.SelectedValue = sablona_nazev;
                TRB_filtrace.Checked = Convert.ToBoolean(SessionInfo.GetVariable("odmeny_pt_sablona_filtrace") ?? false);
                TRG_odmeny.EnableViewState = TRB_filtrace.Checked;
                TRG_odmeny.MasterTableView.IsFilterItemExpanded = TRB_filtrace.Checked;
            }

            // The script is always emitted, so the client variable vybranasablona is an empty
            // string when no template is stored in session.
            ScriptManager.RegisterStartupScript(this, typeof(Page), "nacist_sablonu", "vybranasablona='" + sablona_nazev + "';", true);
        }

        /// <summary>
        /// Applies the os_cislo filter from the query string. It sets the column's filter value and
        /// EqualTo function, types the value into the filter row's textbox and fires a Filter
        /// command. This runs only when the filter row exists, which requires filtering to be
        /// enabled.
        /// </summary>
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);

            if (os_cislo_par.HasValue)
            {
                if (TRG_odmeny.MasterTableView != null && TRG_odmeny.MasterTableView.GetItems(GridItemType.FilteringItem).Length > 0)
                {
                    GridFilteringItem fi = TRG_odmeny.MasterTableView.GetItems(GridItemType.FilteringItem)[0] as GridFilteringItem;
                    GridColumn c = TRG_odmeny.MasterTableView.GetColumn("os_cislo");
                    c.CurrentFilterValue = os_cislo_par.ToString();
                    c.CurrentFilterFunction = GridKnownFunction.EqualTo;
                    TextBox Tb = fi["os_cislo"].Controls[0] as TextBox;
                    Tb.Text = os_cislo_par.ToString();
                    fi.FireCommandEvent("Filter", new Pair("EqualTo", "os_cislo"));
                }
            }
            
            if (_stavy_v_gridu.Count() > 1 || !_alespon_jeden_editable)
                System.Web.UI.ScriptManager.RegisterStartupScript(this, typeof(System.Web.UI.Page), "disable_checkbox", "disableCheckBox();", true);

            // The flag may be stored as a bool, or as a string through NastavFiltraci.
            // Convert.ToBoolean accepts "true" and "false" text, and a missing key gives false;
            // the result is lowercased to form a JavaScript literal.
            string js = "Sablony_Disabled(" + Convert.ToBoolean(SessionInfo.GetVariable("odmeny_pt_sablona_filtrace") ?? false).ToString().ToLower() + ");";
            ScriptManager.RegisterStartupScript(this, typeof(Page), "disable_sablony", js, true);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// Rebuilds the template combo for the current workplace and period. When any templates
        /// exist, an empty first entry is added, followed only by templates whose Zatrzeno converts
        /// to true. Throws when a template requested in the query string is not in the list, which
        /// also happens when the list is empty.
        /// </summary>
        private void _nactiSablony()
        {
            rcb_sablony.Items.Clear();

            ResultSablony rs = PrirazovaniSablon.GetSablony(IdPracmista, obdobi.Year, obdobi.Month);

            // Struktura je inicializována
            if (rs.Count > 0)
            {
                // Lets the combo show no selection; rb_nacist_Click treats empty combo text as no
                // template chosen.
                rcb_sablony.Items.Add(new RadComboBoxItem("", ""));

                foreach (SablonaZatrzitko z in rs.Data.Where(aa => Convert.ToBoolean(aa.Zatrzeno) == true))
                    rcb_sablony.Items.Add(new RadComboBoxItem(z.SablonaNazev, z.SablonaKey));
            }

            // Každopádně kontrola, zda šablona na kterou chceme přejít, existuje v seznamu
            if (!string.IsNullOrEmpty(sablona_par))
            {
                if (rcb_sablony.Items.FindItemByValue(sablona_par) == null)
                    throw new Exception("Pokoušíte se zobrazit data šablony na kterou nemáte přístup");
            }
        }

        /// <summary>
        /// _createColumns clears columns and column groups first, so running it here and again in
        /// Page_Init still leaves a single set of columns.
        /// </summary>
        protected void TRG_odmeny_Init(object sender, EventArgs e)
        {
            _createColumns(sender);
        }

        /// <summary>
        /// Rebuilds all grid columns from the template stored in session. The order is the select
        /// and identity columns, one column per visible template item (editable or read-only by its
        /// Editable flag), then state, optional OSOH info and the Řešit checkbox. Filtering is
        /// switched on or off from the session flag on every rebuild. With no template selected the
        /// grid is left without columns, which NeedDataSource treats as no data.
        /// </summary>
        private void _createColumns(object sender)
        {
            TRG_odmeny.Columns.Clear();
            TRG_odmeny.MasterTableView.ColumnGroups.Clear();

            EditableColumns = new List<PolozkaPT>();
            ReadOnlyColumns = new List<PolozkaPT>();

            string sablona_vybrana = SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana").SafeString();
            string sablona_nactena = SessionInfo.GetVariable("odmeny_pt_sablona_name_nactena").SafeString();

            ((RadGrid)sender).AllowFilteringByColumn = Convert.ToBoolean(SessionInfo.GetVariable("odmeny_pt_sablona_filtrace") ?? false);
            ((RadGrid)sender).MasterTableView.IsFilterItemExpanded = ((RadGrid)sender).AllowFilteringByColumn;

            if (!string.IsNullOrEmpty(sablona_vybrana))
            {
                createUvodniColumns();
                // The template is loaded for the user's workplace and the selected period, so item
                // visibility, editability and width can differ per month.
                SablonaPT sablona = SablonaPT.Create(sablona_vybrana, this.IdPracmista, obdobi);
                sablona.Load();

                // Columns follow the template's item order. A width of 0 means no column is
                // created, in both creation methods.
                foreach (PolozkaPT pol in sablona.Polozky.Where(aa => aa.Visible.GetValue() == true))
                {
                    if (pol.Visible.GetValue() == true)
                    {
                        if (pol.Editable.GetValue() == true)
                            _createEditableColumn(sablona, pol);
                        else _createReadOnlyColumn(pol.Popisek.GetValue(), pol.NameId, pol.Width.GetValue().Value, HorizontalAlign.Right, sablona, pol);
                    }
                }
                // These fixed columns get no template item, so they receive no type colour and no
                // second header, and they stay out of ReadOnlyColumns.
                _createReadOnlyColumn("Stav", "stav_text", 110, HorizontalAlign.Left);
                if (OdmenySettingsPT.IsJalritor)
                    _createReadOnlyColumn("OSOH info", "osoh_info", 100, HorizontalAlign.Left);

                // Bound to each row's editable field and excluded from export.
                _createCheckBoxColumn("Řešit", "editable", 50);
            }

            // Records which template the columns were last built for.
            SessionInfo.SetVariable("odmeny_pt_sablona_name_nactena", sablona_vybrana);
        }

        /// <summary>
        /// Adds the client select column and then the fixed identity columns. These have no
        /// template item, so ItemDataBound neither colours them nor gives them data_d attributes.
        /// </summary>
        private void createUvodniColumns()
        {
            GridClientSelectColumn checkboxColumn = new GridClientSelectColumn();
            checkboxColumn.UniqueName = "ClientSelectColumn";
            checkboxColumn.Visible = true;
            checkboxColumn.ItemStyle.Width = 35;
            checkboxColumn.HeaderStyle.Width = 35;
            checkboxColumn.Exportable = false;
            TRG_odmeny.MasterTableView.Columns.Add(checkboxColumn);

            _createReadOnlyColumn("Os. číslo", "os_cislo", 110, HorizontalAlign.Right);
            _createReadOnlyColumn("Č. P.", "cislo_pom", 110, HorizontalAlign.Right);
            _createReadOnlyColumn("Příjmení", "prijmeni", 110, HorizontalAlign.Left);
            _createReadOnlyColumn("Jméno", "jmeno", 110, HorizontalAlign.Left);
            _createReadOnlyColumn("Kmen. stř", "kmen_str", 110, HorizontalAlign.Left);
            _createReadOnlyColumn("Prac. místo", "naz_pracmist", 160, HorizontalAlign.Left);
        }

        /// <summary>
        /// Adds a display-only template column whose UniqueName, DataField and SortExpression all
        /// equal dataitem, so the data-field duplicate check and the unique-name lookups in
        /// ItemDataBound use the same name. Only calls that pass a template item register it in
        /// ReadOnlyColumns and can join a second-header group. Such calls must also pass the
        /// template, whose SecondHeaderSeznam supplies the group caption.
        /// </summary>
        private void _createReadOnlyColumn(string header, string dataitem, int width, HorizontalAlign align, AlriDor.ZakSpec.OdmenyJalritor.SablonaPT sablona = null, AlriDor.ZakSpec.OdmenyJalritor.PolozkaPT pol = null)
        {
            //chci kontrolovat, jestli už není ve sloupcích, ale v případě parcálních sloupců to nefunguje a zůstanou tam všechny sloupce
            if (TRG_odmeny.Columns.FindByDataFieldSafe(dataitem) != null)
                return;

            // A width of 0 leaves the item without a column, so its data is neither shown nor
            // exported.
            if (width == 0) return;

            GridTemplateColumn colPracMist = new GridTemplateColumn();
            // The cell template gets the data field and, for template items, the item's value
            // kind; for fixed columns that value is null.
            colPracMist.ItemTemplate = new TemplateReadOnlyColumnPT(dataitem, pol?.ObsahHodnoty);
            colPracMist.HeaderText = header;
            colPracMist.ItemStyle.Width = width;
            colPracMist.HeaderStyle.Width = width;
            colPracMist.ItemStyle.HorizontalAlign = align;
            colPracMist.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
            colPracMist.UniqueName = dataitem;
            colPracMist.SortExpression = dataitem;
            colPracMist.AllowSorting = true;
            colPracMist.DataField = dataitem;

            if (pol?.ObsahHodnoty == ObsahHodnotyPTEnum.Datum)
            {
                // Filtrace a řazení se kvůli datumu potom chová jinak než jako text
                colPracMist.DataType = typeof(DateTime);
            }

            TRG_odmeny.MasterTableView.Columns.Add(colPracMist);

            if (pol != null)
                ReadOnlyColumns.Add(pol);

            // Items with the same SecondHeader value share one column group, created the first
            // time it is needed; later columns only join it. The group colour comes from
            // _setBackColor with no item type, so the second shade of the item's type is used.
            if (pol?.SecondHeader != null)
            {
                if (TRG_odmeny.MasterTableView.ColumnGroups.FindGroupByName(pol.SecondHeader.ToString()) == null)
                {
                    GridColumnGroup group = new GridColumnGroup();
                    TRG_odmeny.MasterTableView.ColumnGroups.Add(group);
                    group.Name = pol.SecondHeader.ToString();
                    group.HeaderText = sablona.SecondHeaderSeznam.Find(pol.SecondHeader.ToString()).Popisek;
                    group.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                    group.HeaderStyle.BackColor = _setBackColor(false, null, pol);
                }
                colPracMist.ColumnGroupName = pol.SecondHeader.ToString();
            }

            // The state column gets its own filter template instead of the default text filter.
            if (dataitem == "stav_text")
            {
                colPracMist.FilterTemplate = new TemplateFilterStavPT(dataitem);
            }
        }

        /// <summary>
        /// Adds a bound checkbox column once per data field and skips it when the width is 0.
        /// </summary>
        private void _createCheckBoxColumn(string header, string dataitem, int width)
        {
            if (TRG_odmeny.Columns.FindByDataFieldSafe(dataitem) != null)
                return;

            if (width == 0) return;

            GridCheckBoxColumn checkColumn = new GridCheckBoxColumn();
            checkColumn.HeaderText = header;
            checkColumn.ItemStyle.Width = width;
            checkColumn.HeaderStyle.Width = width;
            checkColumn.UniqueName = dataitem;
            checkColumn.SortExpression = dataitem;
            checkColumn.AllowSorting = true;
            checkColumn.DataField = dataitem;
            checkColumn.Exportable = false;
            TRG_odmeny.MasterTableView.Columns.Add(checkColumn);
        }

        /// <summary>
        /// Same layout as a read-only column, but with an editable cell template, right alignment
        /// and registration in EditableColumns. ItemDataBound expects that template to contain an
        /// ImageButton named "img_" followed by the item id. The duplicate check here searches
        /// MasterTableView.Columns.
        /// </summary>
        private void _createEditableColumn(SablonaPT sablona, PolozkaPT pol)
        {
            //chci kontrolovat, jestli už není ve sloupcích, ale v případě parcálních sloupců to nefunguje a zůstanou tam všechny sloupce
            if (TRG_odmeny.MasterTableView.Columns.FindByDataFieldSafe(pol.NameId) == null)
            {
                if (pol.Width.GetValue() == 0) return;

                GridTemplateColumn col = new GridTemplateColumn();          
                col.ItemTemplate = new TemplateEditableColumnPT(pol);
                col.SortExpression = pol.NameId;
                col.AllowSorting = true;
                col.HeaderText = pol.Popisek.GetValue();
                col.ItemStyle.Width = pol.Width.GetValue().Value;
                col.HeaderStyle.Width = pol.Width.GetValue().Value;
                col.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                col.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                col.UniqueName = pol.NameId;
                col.DataField = pol.NameId;
                TRG_odmeny.MasterTableView.Columns.Add(col);
                EditableColumns.Add(pol);

                if (pol.SecondHeader.HasValue)
                {
                    if (TRG_odmeny.MasterTableView.ColumnGroups.FindGroupByName(pol.SecondHeader.ToString()) == null)
                    {
                        GridColumnGroup group = new GridColumnGroup();
                        TRG_odmeny.MasterTableView.ColumnGroups.Add(group);
                        group.Name = pol.SecondHeader.ToString();
                        group.HeaderText = sablona.SecondHeaderSeznam.Find(pol.SecondHeader.ToString()).Popisek;
                        group.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                        group.HeaderStyle.BackColor = _setBackColor(true, null, pol);
                    }
                    col.ColumnGroupName = pol.SecondHeader.ToString();
                }
            }
        }

        private string GetSablonu
        {
            get { return rcb_sablony.SelectedValue; }
        }

        /// <summary>
        /// Evaluated on every access. It looks up the workplace of the current or represented user
        /// for the selected period, so changing the picker changes the result.
        /// </summary>
        private int IdPracmista
        {
            get {
                return AlriDor.Funkce.Prac_pom.Get_id_mista_den(Globals.OsCisloNeboZastupovany, obdobi);
            }
        }

        /// <summary>
        /// Never null, because it falls back to the current period when the picker is empty.
        /// </summary>
        private DateTime obdobi
        {
            get { return rmyp_obdobi.SelectedDate ?? Globals.AktObdobi; }
        }

        /// <summary>
        /// Available templates depend on workplace and period, so a month change reloads the list.
        /// </summary>
        protected void rmyp_obdobi_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
            _nactiSablony();
        }

        /// <summary>
        /// The picker is checked directly because obdobi would hide an empty selection behind the
        /// current period.
        /// </summary>
        protected void rb_nacist_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(rcb_sablony.Text))
            {
                MessageBox.Alert(this, "Nelze pokračovat, není vybrána žádná šablona");
            }
            else if (rmyp_obdobi.SelectedDate == null)
            {
                MessageBox.Alert(this, "Nelze pokračovat, není vybráno období");
            }
            else _nacist(sender, false);
        }

        /// <summary>
        /// Rebuilds columns for the session template, clears every column filter when the filter
        /// toggle is off, then calls Rebind, which raises NeedDataSource. The bulk state-change
        /// combo is emptied on every load.
        /// </summary>
        private void _nacist(object sender, bool filtrace)
        {
            _createColumns(TRG_odmeny);

            // Resets both the primary and the second (And) filter conditions of each column and
            // the table's FilterExpression, so no filter from an earlier load survives.
            if (!TRB_filtrace.Checked)
            {
                if(TRG_odmeny.MasterTableView != null)
                {
                    foreach (GridColumn c in TRG_odmeny.MasterTableView.Columns)
                    {
                        c.ListOfFilterValues = null;
                        c.CurrentFilterFunction = GridKnownFunction.NoFilter;
                        c.CurrentFilterValue = string.Empty;
                        
                        c.AndCurrentFilterFunction = GridKnownFunction.NoFilter;
                        c.AndCurrentFilterValue = string.Empty;
                    }
                    TRG_odmeny.MasterTableView.FilterExpression = string.Empty;
                }
            }

            TRG_odmeny.Rebind();
            combo_zmena_stavu.Items.Clear();
            combo_zmena_stavu.Text = "";
        }

        protected void rcb_sablony_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns no rows while no columns exist, for example before any template is chosen.
        /// Otherwise rows come from the session template's GetData for the selected period, and the
        /// filter settings are applied again because they may have changed since the columns were
        /// built.
        /// </summary>
        protected void TRG_odmeny_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            if (TRG_odmeny.Columns.Count == 0)
                TRG_odmeny.DataSource = null;
            else
            {
                string sablona = SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana").SafeString();

                if (!string.IsNullOrEmpty(sablona) && obdobi != null)
                {
                    TRG_odmeny.AllowFilteringByColumn = Convert.ToBoolean(SessionInfo.GetVariable("odmeny_pt_sablona_filtrace") ?? false);
                    TRG_odmeny.MasterTableView.IsFilterItemExpanded = TRG_odmeny.AllowFilteringByColumn;
                    TRG_odmeny.DataSource = SablonaPT.Create(sablona).GetData(obdobi);
                }
            }
        }

        /// <summary>
        /// The header binds before the data rows, so the header branch resets the state list and
        /// reads right 426 before any row uses them. Each data row then records its state and
        /// becomes selectable or not from its editable field. It also gets a data_d string in every
        /// item cell and a ks-zm class on changed cells.
        /// </summary>
        protected void TRG_odmeny_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.ItemType == GridItemType.Header)
            {
                _stavy_v_gridu = new List<string>();
                this._garanceEditable = PravaAkce.PristupPovolen(426);
                GridHeaderItem item = (GridHeaderItem)e.Item;

                // Headers of items of type Zname keep the default colour; other types get the
                // second shade, because the item type here is Header.
                foreach (PolozkaPT pol in EditableColumns)
                {
                    if (pol.Typ != TypPolozkyEnum.Zname)
                    {
                        if (e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(pol.NameId) != null)
                        {
                            e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(pol.NameId).HeaderStyle.BackColor = _setBackColor(true, e.Item.ItemType, pol);
                        }
                    }
                }

                foreach (PolozkaPT pol in ReadOnlyColumns)
                {
                    if (pol.Typ != TypPolozkyEnum.Zname)
                    {
                        if (e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(pol.NameId) != null)
                        {
                            e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(pol.NameId).HeaderStyle.BackColor = _setBackColor(false, e.Item.ItemType, pol);
                        }
                    }
                }
            }

            if (e.Item.ItemType == GridItemType.AlternatingItem || e.Item.ItemType == GridItemType.Item)
            {
                GridDataItem item = (GridDataItem)e.Item;
                // A missing or null stav counts as an empty string and still counts as a distinct
                // state.
                string stav = DataBinder.Eval(e.Item.DataItem, "stav").SafeString("").Trim();

                if (!_stavy_v_gridu.Contains(stav))
                    _stavy_v_gridu.Add(stav);

                bool editable = Convert.ToBoolean(DataBinder.Eval(e.Item.DataItem, "editable"));
                string osoh_info = Convert.ToString(DataBinder.Eval(e.Item.DataItem, "osoh_info"));

                // Rows whose editable is false cannot be picked by the client select column.
                // Editable rows get red state text and set _alespon_jeden_editable.
                if (!editable)
                    e.Item.SelectableMode = GridItemSelectableMode.None;
                else
                {
                    item["stav_text"].ForeColor = Color.Red;
                    e.Item.SelectableMode = GridItemSelectableMode.ServerAndClientSide;
                    _alespon_jeden_editable = true;
                }

                // id_poz and potvrzeno are read from DataKeyValues at the item's index, so both
                // must be among the grid's data key names.
                int id_poz = Convert.ToInt32(((System.Collections.Hashtable)TRG_odmeny.MasterTableView.DataKeyValues[e.Item.ItemIndex])["id_poz"]);
                short potvrzeno = Convert.ToInt16(((System.Collections.Hashtable)TRG_odmeny.MasterTableView.DataKeyValues[e.Item.ItemIndex])["potvrzeno"]);
                string sablona = SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana").ToString();

                foreach (PolozkaPT pol in EditableColumns)
                {
                    ImageButton Img = item[pol.NameId].FindControl("img_" + pol.NameId) as ImageButton;
                    string js;

                    // Eight pipe-separated fields: id_poz|template|item
                    // id|potvrzeno|year|month|value kind|row index. The client sends these back to
                    // the web methods, for example to GetEditacniData, which takes the same values
                    // as separate parameters.
                    js = js = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}", id_poz, sablona, pol.NameId, potvrzeno, obdobi.Year, obdobi.Month, pol.ObsahHodnoty, item.ItemIndex);
                    if (editable)
                    {
                        Img.CommandArgument = js;
                        
                        // For the guarantee-amount item, when the row has a positive guarantee and
                        // a non-null gross-wage total, the button is visible only with right 426.
                        // In every other case editable rows keep it visible.
                        if (pol.NameId == "garancecastka" )
                        {
                            decimal? garance_castka = DataBinder.Eval(e.Item.DataItem, "garancecastka").SafeDecimal();
                            
                            if (garance_castka > 0)
                            {
                                if (DataBinder.Eval(e.Item.DataItem, "hrubamzdacelkem").SafeDecimal() != null)
                                {
                                    Img = item[pol.NameId].FindControl("img_" + pol.NameId) as ImageButton;
                                    Img.Visible = _garanceEditable;
                                }
                            }
                        }
                        // The onclick handler returns the client function's result, so the client
                        // can cancel the button's postback.
                        Img.Attributes.Add("onclick", "return onClientClick('" + Img.CommandArgument + "')");
                    }
                    else Img.Visible = false;

                    // data_d and context are added only when the column exists. Editable rows of
                    // non-Zname items get the first shade on Item rows and the second shade on
                    // alternating rows.
                    if (e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(pol.NameId) != null)
                    {
                        item[pol.NameId].Attributes.Add("data_d", js);
                        item[pol.NameId].Attributes.Add("context", "show");

                        if (pol.Typ != TypPolozkyEnum.Zname && editable)
                            item[pol.NameId].BackColor = _setBackColor(true, e.Item.ItemType, pol);
                    }
                }

                // Read-only item cells get the same data_d string. osohvypocteny turns red
                // whenever the row has osoh_info text, and that takes precedence over the type
                // colour.
                foreach (PolozkaPT pol in ReadOnlyColumns)
                {
                    string js = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}", id_poz, sablona, pol.NameId, potvrzeno, obdobi.Year, obdobi.Month, pol.ObsahHodnoty, item.ItemIndex);

                    item[pol.NameId].Attributes.Add("data_d", js);
                    item[pol.NameId].Attributes.Add("context", "show");

                    if (e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(pol.NameId) != null)
                    {
                        if (pol.NameId == "osohvypocteny" && !string.IsNullOrEmpty(osoh_info))
                            item[pol.NameId].BackColor = Color.Red;
                        else if (pol.Typ != TypPolozkyEnum.Zname && editable)
                            item[pol.NameId].BackColor = _setBackColor(false, e.Item.ItemType, pol);
                    }
                }

                // zmeny holds comma-separated column unique names. For example, "x,y" appends
                // ks-zm to the x and y cells if those columns exist; names with no matching column
                // are skipped.
                string zmeny = DataBinder.Eval(e.Item.DataItem, "zmeny").SafeString();

                if (!string.IsNullOrEmpty(zmeny))
                {
                    List<string> all_changes = zmeny.Split(',').ToList();

                    foreach (string polozka in all_changes)
                    {
                        if (e.Item.OwnerTableView.Columns.FindByUniqueNameSafe(polozka) != null)
                            item[polozka].CssClass += " ks-zm";
                    }
                }
            }
        }

        /// <summary>
        /// The first colour of each pair is used only for ordinary Item rows; headers, groups (null
        /// item type) and alternating rows get the second. Types other than Cast, Prescas, Pracsit
        /// and Hodiny get Color.Empty, which leaves the default style.
        /// </summary>
        private Color _setBackColor(bool editable, GridItemType? itemType, PolozkaPT pol)
        {
            if (pol.Typ == TypPolozkyEnum.Cast)
                return ColorTranslator.FromHtml((itemType == GridItemType.Item && itemType != null) ? "#c9f197" : "#def7bc");
            else if (pol.Typ == TypPolozkyEnum.Prescas)
                return ColorTranslator.FromHtml((itemType == GridItemType.Item && itemType != null) ? "#e5d1fe" : "#eddffb");
            else if (pol.Typ == TypPolozkyEnum.Pracsit)
                return ColorTranslator.FromHtml((itemType == GridItemType.Item && itemType != null) ? "#ceeffd" : "#e2f6fc");
            else if (pol.Typ == TypPolozkyEnum.Hodiny)
                return ColorTranslator.FromHtml((itemType == GridItemType.Item && itemType != null) ? "#fdf896" : "#fcfac9");
            else
                return Color.Empty;
        }

        #region metody WebService volané pomocí Ajaxu
        /// <summary>
        /// Returns the records of one item for one request and month to the edit dialog. It also
        /// returns the reasons offered for the item, the person's number and full name, the item
        /// caption and its validation rules. Records are retrieved with the flag false, where
        /// GetPotvrzenaData passes true.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ResultEditacePT GetEditacniData(int id_poz, short potvrzeno, string sablona, string polozka, int rok, int mes, string zdroj)
        {
            string duvod_automaticke_srazky = string.Empty;

            // Only the Sklad template has an automatic-deduction reason text; for other templates
            // the string stays empty, and every record remains deletable.
            if (sablona == "Sklad") duvod_automaticke_srazky = AlriDor.ZakSpec.OdmenyJalritor.Sablona_Sklad.OSOHPoradekAutomatickaSrazkaText;

            pt_s_porizovani pt_sp = new pt_s_porizovani();
            List<str_pt_s_porizovani> l = pt_sp.Retrieve(new DateTime(rok, mes, 1), sablona, polozka, id_poz, false, zdroj);

            foreach (str_pt_s_porizovani pt in l)
            {
                pt.delete_enabled = true;
                if (!string.IsNullOrEmpty(duvod_automaticke_srazky) && pt.duvod == duvod_automaticke_srazky)
                    pt.delete_enabled = false; // Tento záznam nelze rušit, značí automatickou srážku při nedostatku mzdy
            }

            ResultEditacePT r = new ResultEditacePT();
            r.Data = l;
            r.Duvody = new CisDuvoduPT().NabidkaDuvodu(sablona, polozka);

            string newSablona = string.Empty;
            DateTime? datPoz;
            decimal? osCislo;
            short? tmp_potv;
            short cislo_pom;
            // The request's template and person are resolved from id_poz, independent of the
            // template argument. newSablona receives the template name, and a request with no
            // person throws.
            SablonaPT.GetDatumSablonyProIdPoz(id_poz, ref newSablona, out datPoz, out osCislo, out tmp_potv, out cislo_pom);
            if (osCislo == null) throw new Exception(string.Format("GetEditacniData: zjišťování osobního čísla podle id požadavku {0} skončilo neúspěchem", id_poz));
            r.OsCislPrijmeniJmeno = string.Format("{0} {1}", osCislo, AlriDor.Funkce.Pracovnik.CeleJmeno(osCislo.Value));

            // The caption and validation come from the item in the request's own template. Missing
            // validations are replaced by new default objects, so the client always receives both.
            PolozkaPT pol = SablonaPT.Create(newSablona).Polozky.FirstOrDefault(aa => aa.NameId == polozka);
            r.PolozkaPopisek = pol.Popisek.GetValue();
            r.DuvodValidation = pol.DuvodValidation ?? new DuvodValidationPT(false, false);
            r.NumericValidation = pol.NumericValidation ?? new NumericValidationPT();
            return r;
        }

        /// <summary>
        /// Same lookup as GetEditacniData, but records are retrieved with the flag true and no
        /// reasons or validation rules are returned; the error text still names GetEditacniData.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ResultEditacePT GetPotvrzenaData(int id_poz, short potvrzeno, string sablona, string polozka, int rok, int mes, string zdroj)
        {
            pt_s_porizovani pt_sp = new pt_s_porizovani();
            List<str_pt_s_porizovani> l = pt_sp.Retrieve(new DateTime(rok, mes, 1), sablona, polozka, id_poz, true, zdroj);
            ResultEditacePT r = new ResultEditacePT();
            r.Data = l;

            string newSablona = string.Empty;
            DateTime? datPoz;
            decimal? osCislo;
            short? tmp_potv;
            short tmp_cislo_pom;
            SablonaPT.GetDatumSablonyProIdPoz(id_poz, ref newSablona, out datPoz, out osCislo, out tmp_potv, out tmp_cislo_pom);
            if (osCislo == null) throw new Exception(string.Format("GetEditacniData: zjišťování osobního čísla podle id požadavku {0} skončilo neúspěchem", id_poz));
            r.OsCislPrijmeniJmeno = string.Format("{0} {1}", osCislo, AlriDor.Funkce.Pracovnik.CeleJmeno(osCislo.Value));

            r.PolozkaPopisek = SablonaPT.Create(newSablona).Polozky.FirstOrDefault(aa => aa.NameId == polozka).Popisek.GetValue();
            return r;
        }
     
        /// <summary>
        /// Returns the JSON string that the template's GetJsonDataNepotvrzeno produces for one
        /// request.
        /// </summary>
        [WebMethod]
        public static string GetDataRadek(int id_poz, string asablona)
        {
            SablonaPT sablona = SablonaPT.Create(asablona);
            string s = sablona.GetJsonDataNepotvrzeno(id_poz);
            return s;
        }            

        // Vytvoří novou datovou položku. SP pak vytvoří jeden záznam pro každé nové id_pozadavku podle čísla pracovního poměru
        [WebMethod(EnableSession = true)]
        public static void CreateFormData(List<int> id_poz, string asablona, string polozka, int rok, int mes, string hodnota, string duvod)
        {
            // The item definition is taken from the template named by the caller; First throws if
            // that template has no such item.
            SablonaPT sablona = SablonaPT.Create(asablona);
            PolozkaPT pol = sablona.Polozky.Where(aa => aa.NameId == polozka).First();

            // Musím před kontrolami z db samostatně získat data z databáze a následně až dělat inserty abych neměl otevřené 2 readery současně
            List<Tuple<int, decimal, short ,short, DateTime>> mzdaProInsert = new List<Tuple<int, decimal, short, short, DateTime>>();
            // Every request is checked before anything is written. Each must resolve to a person,
            // a cislo_pom value and a period equal to the first day of rok/mes, or the whole call
            // throws with nothing inserted. asablona is passed by ref, so each lookup may replace
            // it, and the insert loop uses its final value.
            foreach (int idpoz in id_poz)
            {
                SablonaPT.GetDatumSablonyProIdPoz(idpoz, ref asablona, out DateTime? datPoz, out decimal? osCislo, out short? cislo_pom, out short faze);      
                if (osCislo == null || cislo_pom == null)
                    throw new Exception(string.Format("Pro id požadavku {0}, nebylo mezi šablonami nalezeno os. číslo a číslo poměru", idpoz));
                if (datPoz == null) 
                    throw new Exception(string.Format("Pro id požadavku {0}, nezjištěno období", idpoz));
                if (datPoz.Value != new DateTime(rok, mes, 1)) 
                    throw new Exception(string.Format("Pro id požadavku {0} bylo zjištěno období{1}, ale z UI přišlo {2}", idpoz, datPoz.Value, new DateTime(rok, mes, 1)));
                mzdaProInsert.Add(Tuple.Create(idpoz, osCislo.Value, cislo_pom.Value, faze, datPoz.Value));
            }

            // Each request gets its own record. The UI string is parsed by F_String.StrDecNum into
            // castka for Castka and Prescasy items or into hodiny for Hodiny; Slovo items store it
            // as text.
            foreach (Tuple<int, decimal, short, short, DateTime> t in mzdaProInsert)
            {
                str_pt_s_porizovani pt_inf = new str_pt_s_porizovani();

                // Založit nový záznam
                if (pol.ObsahHodnoty == ObsahHodnotyPTEnum.Castka || pol.ObsahHodnoty == ObsahHodnotyPTEnum.Prescasy)
                    pt_inf.castka = F_String.StrDecNum(hodnota);
                else if (pol.ObsahHodnoty == ObsahHodnotyPTEnum.Slovo)
                    pt_inf.text = hodnota;
                else if (pol.ObsahHodnoty == ObsahHodnotyPTEnum.Hodiny)
                    pt_inf.hodiny = F_String.StrDecNum(hodnota);

                pt_inf.polozka = polozka;
                pt_inf.sablona = asablona;
                pt_inf.os_cislo = t.Item2;
                pt_inf.cislo_pom = t.Item3;
                pt_inf.datum_cas = DateTime.Now;
                pt_inf.duvod = duvod;
                pt_inf.user = Globals.User;
                pt_inf.datum = t.Item5;
                // New records start with potvrzeno 0 and are stamped with the current user and
                // time.
                pt_inf.potvrzeno = 0;
                pt_inf.id_poz = t.Item1;
                pt_inf.faze = t.Item4;

                // ZaznamProSchvalovaniPrepare is called on the record's own template for the
                // request and period before each insert.
                SablonaPT sablonaZaznamu = SablonaPT.Create(pt_inf.sablona);
                sablonaZaznamu.ZaznamProSchvalovaniPrepare(pt_inf.id_poz, pt_inf.datum);
                pt_s_porizovani.DbInsert(pt_s_porizovani_zdroj.Portal, pt_inf);                
            }         
        }

        [WebMethod(EnableSession = true)]
        public static void DestroyFormData(int id)
        {
            // Marks one record through DbZneplatnit with the portal source, using the id the
            // client passes.
            pt_s_porizovani.DbZneplatnit(pt_s_porizovani_zdroj.Portal, id);
        }

        [WebMethod(EnableSession = true)]
        public static void UpdateFormData(string par)
        {
        }

        /// <summary>
        /// Returns the workflow states for the request, with the row index passed back so the
        /// client can match the answer to its grid row.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ResultStavyPozPT GetStavy(int id_poz, int dataItemIndex)
        {
            var stavy = AlriDor.Pozadavky.WorkflowProces.StavyPozadavkuProTyp(id_poz, nodel: false);
            List<AlriDor.Pozadavky.Str_workfl_stavy> sss = stavy.ToList<AlriDor.Pozadavky.Str_workfl_stavy>();
            ResultStavyPozPT r = new ResultStavyPozPT();
            r.Data = sss;
            r.DataItemIndex = dataItemIndex;
            return r;
        }

        /// <summary>
        /// Moves each listed request to stav. It returns, per request, the id, the row index and a
        /// text: the new state text for changed requests, or the submitted note for those already
        /// in stav. data is a JSON array of objects with id_poz, index and poznamka. Requests are
        /// processed one at a time, so when a transition fails, this method does not undo earlier
        /// transitions, and no notification is sent.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<Tuple<int, int, string>> ZmenaStavu(string data, string stav)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Tuple<int, int, string>> g = new List<Tuple<int, int, string>>();
            string poznamka = string.Empty;

            dynamic m = js.Deserialize<dynamic>(data);

            foreach (dynamic id_poz in m)
            {
                // poznamka ends up holding the last non-null note in the list, and only that note
                // goes into the notification.
                if (id_poz["poznamka"] != null)
                    poznamka = Convert.ToString(id_poz["poznamka"]);
                int item_id = Convert.ToInt32(id_poz["id_poz"]);
                int item_index = Convert.ToInt32(id_poz["index"]);
                string item_poznamka = Convert.ToString(id_poz["poznamka"]);
                Tuple<int, int, string> t = new Tuple<int, int, string>(item_id, item_index, item_poznamka);
                g.Add(t);
            }

            try
            {
                DateTime mzdobd = new DateTime();  // datum naplanovani outputu
                var pozadavky = new List<Str_workfl_proc>();

                for (var i = 0; i < g.Count; i++)
                {                    
                    var item = g[i];
                    var pozadavek = AlriDor.Pozadavky.workfl_proc.NaplnStrukturuPodleIdPoz(item.Item1, false);
                    // pouze pokud se jedna o jiny stav nez ma pozadavek, v opacnem pripade preskocit (necha se v g.Item1 puvodni stav/faze)
                    if (pozadavek.stav.SafeTrim() != stav.SafeTrim())
                    {                        
                        // The notification period comes from the first request that actually
                        // changes. If none change, mzdobd keeps its default value and
                        // PrepareAndSend receives an empty list.
                        if (mzdobd == default(DateTime))
                        {
                            workfl_body wb = new workfl_body(pozadavek.id_poz);
                            mzdobd = wb.GetObdobiOd().Value;
                        }

                        try
                        {
                            AlriDor.Pozadavky.WorkflowProces.KrokProcesuTrans(item.Item1, stav, item.Item3, 0);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Při změně stavu u požadavku {0} došlo k chybě ", pozadavek.id_poz), ex);
                        }

                        // The request is read again after the transition so the returned text
                        // reflects its new state and phase.
                        var pozadavekZaktualizovany = AlriDor.Pozadavky.workfl_proc.NaplnStrukturuPodleIdPoz(item.Item1, false);
                        var stav_text = AlriDor.Pozadavky.WorkflowProces.GetStavText(item.Item1, pozadavekZaktualizovany.stav, pozadavekZaktualizovany.faze);
                        Tuple<int, int, string> t = new Tuple<int, int, string>(item.Item1, item.Item2, stav_text);
                        g[i] = t;
                        pozadavky.Add(pozadavekZaktualizovany);
                    }
                }

                var notif = new NotifikacePT(mzdobd, poznamka);
                notif.PrepareAndSend(pozadavky);
                return g;
            }
            catch (Exception ex)
            {
                throw new Exception("Při změně stavu požadavku došlo k chybě: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads the template for id_poz and checks case-insensitively that its name matches the
        /// template the client sent. A false result from UplatnitGaranci returns the template's
        /// message with Provedeno false; success returns the id and row index with Provedeno true.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ResultGarancePT UplatnitGaranci(string sablona, int id_poz, int rok, int mes, int index)
        {
            ResultGarancePT r = new ResultGarancePT();

            SablonaPT sablonaPoz = SablonaPT.Create(id_poz);

            if (sablona.ToLower() != sablonaPoz.NameId.ToLower())
                throw new Exception(String.Format("Id požadavku {0} neexistuje v šabloně {1}", id_poz, sablona));

            // Toto může být velké
            try
            {
                if(!sablonaPoz.UplatnitGaranci(out string message))
                {
                    r.Message = message;
                    r.Provedeno = false;
                    return r;
                }

                Tuple<int, int, string> t = new Tuple<int, int, string>(id_poz, index, null);
                r.Data.Add(t);
                r.Provedeno = true;
                return r;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Při uplatňování garance u požadavku {0} došlo k chybě: {1}", id_poz, ex.Message), ex);
            }
        }

        /// <summary>
        /// Stores the template chosen on the client; the columns follow it at the next column
        /// build.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static void NastavSablonu(string args)
        {
            SessionInfo.SetVariable("odmeny_pt_sablona_name_vybrana", args);
        }

        /// <summary>
        /// Stores the argument text as the filter flag. Readers convert it with Convert.ToBoolean,
        /// so only "true" or "false" text is read without an exception.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static void NastavFiltraci(string args)
        {
            SessionInfo.SetVariable("odmeny_pt_sablona_filtrace", args);
        }

        /// <summary>
        /// Saves the client's grid state under a key made of user number, page path and selected
        /// template, so each template keeps its own layout. Nothing is saved when no template is
        /// selected or when the checked state is empty. The state is wrapped in a ControlSetting
        /// XML fragment, and LoadStateSeznam later extracts the part between braces.
        /// </summary>
        [WebMethod()]
        public static void SaveStateSeznam(string state)
        {
            string vybrana_sablona = SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana").SafeString();
            if (!string.IsNullOrEmpty(vybrana_sablona))
            {
                state = AlriDor.Security.InputChecker.Text(state, "State odmenypt");
                string key = Globals.OsCisloAktUser + ";" + System.Web.HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath + ";" + vybrana_sablona;

                if (!string.IsNullOrEmpty(state))
                {
                    DatabaseStorageProvider databaseStorageProvider = new DatabaseStorageProvider(key);
                    state = "<ControlSetting><Name>OdmenyPT.TRG_odmeny</Name><Value Type=\"System.String\"><string>" + state + "</string></Value></ControlSetting>";
                    databaseStorageProvider.SaveStateToStorage(key, state);
                }
            }
        }

        [WebMethod()]
        public static string LoadStateSeznam()
        {
            string vybrana_sablona = SessionInfo.GetVariable("odmeny_pt_sablona_name_vybrana").SafeString();
            if (!string.IsNullOrEmpty(vybrana_sablona))
            {
                string key = Globals.OsCisloAktUser + ";" + System.Web.HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath + ";" + vybrana_sablona;

                DatabaseStorageProvider databaseStorageProvider = new DatabaseStorageProvider(key);
                string state = databaseStorageProvider.GetSettingFromStorage();
                // Returns the text from the first { to the last } inclusive; for example
                // "<x>{"a":1}</x>" yields {"a":1}. Without such a pair the result is empty.
                int idx1 = state.IndexOf("{");
                int idx2 = state.LastIndexOf("}");
                if ((idx2 > idx1) && (idx1 > -1))
                {
                    return state.Substring(idx1, idx2 - idx1 + 1);
                }
                else return string.Empty;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Removing the key makes every reader fall back to false.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static void RemoveFilterPrizn()
        {
            SessionInfo.RemoveVariable("odmeny_pt_sablona_filtrace");
        }

        /// <summary>
        /// Metoda kontrolující maximální povolenou částku u dané šablony
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Vrací nepovedené položky</returns>
        [WebMethod()]
        public static string HromValidaceMaxCastky(string data)
        {
            string chyba1 = string.Empty;

            // v tuhle chvíli je chyba miminum pokud nic nevracíme a tím pádem se pokračuje dál na prepareCallBack
            
            JavaScriptSerializer js = new JavaScriptSerializer();
            // data is a JSON array read by position, and each element holds one key: id_pozs
            // (comma-separated ids), rok, mes, sablona, castka and polozka; a different order
            // throws.
            dynamic d = js.Deserialize<dynamic>(data);

            string id_pozs = d[0]["id_pozs"];
            int rok = Convert.ToInt16(d[1]["rok"]);
            int mes = Convert.ToInt32(d[2]["mes"]);
            string asablona = d[3]["sablona"];
            decimal castka = Convert.ToDecimal(d[4]["castka"]);
            string polozka = d[5]["polozka"];

            string chybaidpoz = string.Empty;
            // int.Parse throws on any empty or non-numeric entry.
            List<int> pozIDs = id_pozs.Split(',').Select(i => int.Parse(i)).ToList();
            foreach (int idpoz in pozIDs)
            {
                // Each request's own template sets the limit; an item without MaxValue is not
                // checked.
                var sab = SablonaPT.Create(idpoz);

                var polField = sab.Polozky.Where(aa => aa.NameId == polozka).FirstOrDefault();

                decimal? maxAllowed = polField.NumericValidation.MaxValue;
                if (maxAllowed.HasValue)
                { 
                    // vyber ze stejného místa co ve screenu s úpravami, ale filtruju na aktuální položku a ze všech udělám součet, abych tu získal celkovou sumu
                    ResultEditacePT pt = GetEditacniData(idpoz, 0, asablona, polozka, rok, mes, "P");
                    // The existing total is the sum of castka over the item's records that are not
                    // marked invalid, read as in the edit dialog with source "P"; Sum ignores null
                    // amounts.
                    decimal sumCastka = (decimal)pt.Data.Where(aa => aa.zneplatneno == false).Sum(aa => aa.castka);
                    // Example: a limit of 5000, an existing total of 4000 and a new amount of 1500
                    // give 5500, so the person is listed with an excess of 500.
                    if ((castka + sumCastka) > maxAllowed.GetValueOrDefault())
                    {
                        chybaidpoz += string.Format("<b>{0}  {1}<b/></br>", pt.OsCislPrijmeniJmeno, (castka + sumCastka) - maxAllowed);
                    }
                }
            }

            // An empty return means every request stayed within its limit.
            if (!string.IsNullOrEmpty(chybaidpoz))
                chyba1 = "<b>Nelze pokračovat.<b/></br> U následujících os. čísel by došlo k překročení maximální povolené částky:</br> " + chybaidpoz.Substring(0, chybaidpoz.Length - 2);

            return chyba1;
        }
        #endregion

        // Obsluha filtrování
        protected void TRB_filtrace_Click(object sender, EventArgs e)
        {
            // Switching the toggle off removes the session flag and clears the filter expression
            // and filter row before the reload. Switching it on only reloads, with the flag as
            // stored in session.
            if(!((AlriDor.WebControls.TRadButton)sender).Checked)
            {
                SessionInfo.RemoveVariable("odmeny_pt_sablona_filtrace");
                TRB_filtrace.Checked = false;
                TRG_odmeny.MasterTableView.FilterExpression = "";
                TRG_odmeny.MasterTableView.IsFilterItemExpanded = false;
            }

            _nacist(sender, true);
        }

        protected void TRB_export_Click(object sender, EventArgs e)
        {
            // Only exportable columns are written, so the select column and the Řešit checkbox
            // column are left out.
            TRG_odmeny.ExportToExcel();
        }

        protected void TRG_odmeny_ItemCommand(object sender, GridCommandEventArgs e)
        {
        }
    }
}
