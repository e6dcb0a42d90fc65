/*
 * Composite control for choosing cost centres, either directly or through centre groups, divisions
 * or enterprises, with one Telerik tab and one RadMultiSelect page for each. Each multiselect
 * loads its items from an AutoCompleteService endpoint on the client. Generated script copies the
 * current selection, comma-joined, into a matching hidden field on every change, and selects all
 * items the first time a list binds. On the server, the Load and DataBound handlers put the
 * hidden-field values back into the multiselects. GetStred reads the active tab and turns the
 * selection into a quoted, comma-separated list of centre codes.
 */
using AlriDor.Data;
using Telerik.Web.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Ciselniky;
using System.ComponentModel;

namespace AlriDor.WebControls
{
    [ToolboxData("<{0}:StrSkupDiv runat=server></{0}:StrSkupDiv>")]
    public class StrSkupDiv : CompositeControl
    {

        #region Telerik controls
        /// <summary>
        /// The tab strip and the multipage are linked through the ID "RMP_Jednotka", so choosing a
        /// tab shows the page view at the same position.
        /// </summary>
        RadTabStrip _tabStrip = new RadTabStrip();
        RadMultiPage _multiPage = new RadMultiPage();
        RadMultiSelect _RMSStr = new RadMultiSelect();
        RadMultiSelect _RMSSkup = new RadMultiSelect();
        RadMultiSelect _RMSDiv = new RadMultiSelect();
        RadMultiSelect _RMSPod = new RadMultiSelect();
        RadPageView _RPVStr = new RadPageView();
        RadPageView _RPVSkup = new RadPageView();
        RadPageView _RPVDiv = new RadPageView();
        RadPageView _RPVPod = new RadPageView();

        /// <summary>
        /// Each hidden field holds the comma-joined values selected on one page, written by the
        /// client onChange script and read back through the hf_*_val properties.
        /// </summary>
        private HiddenField HF_skup = new HiddenField();
        private HiddenField HF_stred = new HiddenField();
        private HiddenField HF_div = new HiddenField();
        private HiddenField HF_pod = new HiddenField();

        /// <summary>
        /// These marker fields are empty until the client DataBound script has selected all items
        /// once and stored "a", so the select-all happens only on the first bind.
        /// </summary>
        private HiddenField HF_skup_n = new HiddenField();
        private HiddenField HF_stred_n = new HiddenField();
        private HiddenField HF_div_n = new HiddenField();
        private HiddenField HF_pod_n = new HiddenField();

        /// <summary>
        /// EnsureChildControls runs first so the hidden fields exist in the control tree with their
        /// IDs before their values are read.
        /// </summary>
        string[] hf_stred_val
        {
            get
            {
                this.EnsureChildControls();
                return _getSelecteItems(HF_stred);
            }
        }
        string[] hf_skup_val
        {
            get
            {
                this.EnsureChildControls();
                return _getSelecteItems(HF_skup);
            }
        }
        string[] hf_div_val
        {
            get
            {
                this.EnsureChildControls();
                return _getSelecteItems(HF_div);
            }
        }
        string[] hf_pod_val
        {
            get
            {
                this.EnsureChildControls();
                return _getSelecteItems(HF_pod);
            }
        }

        #endregion


        public enum TypStrediska { Všechna, Pracovní, Kmenová }
        /// <summary>
        /// Show offers the enterprise tab together with the centre tabs, JenPodniky offers only
        /// enterprises, and BezPodniku leaves the enterprise tab out.
        /// </summary>
        public enum PodnikyZobrazeni { Show, JenPodniky, BezPodniku }
        /// <summary>
        /// Defaults to Všechna when nothing is stored; the value is sent to the centre web service
        /// as typ_stred ("all", "pracovni" or "kmenova").
        /// </summary>
        public Ciselniky.DdlStrediska.TypStrediska TypyStredisek
        {
            get
            {
                object typStred = ViewState["_typStred"];
                return (typStred == null) ? Ciselniky.DdlStrediska.TypStrediska.Všechna : (Ciselniky.DdlStrediska.TypStrediska)typStred;
            }
            set
            {
                ViewState["_typStred"] = value;
            }

        }


        [DefaultValue(PodnikyZobrazeni.Show)]
        public PodnikyZobrazeni Podniky
        {
            get
            {
                object jenPodniky = ViewState["_JenPodniky"];
                return (jenPodniky == null) ? PodnikyZobrazeni.Show : (PodnikyZobrazeni)ViewState["_JenPodniky"];
            }
            set
            {
                ViewState["_JenPodniky"] = value;
            }

        }

        #region Private props
        /// <summary>
        /// Queries the skup_stred table only when no cached value exists, then caches the result in
        /// ViewState so later postbacks skip the query.
        /// </summary>
        private bool SkupStr_Visible
        {
            get
            {
                object rv = ViewState["SkupStr_Visible"];
                if (rv == null)
                {
                    bool val = SkupStred_Exists();
                    ViewState["SkupStr_Visible"] = val;
                    return val;

                }
                else return Convert.ToBoolean(ViewState["SkupStr_Visible"]);
            }

        }
        private bool Divize_Visible
        {
            get
            {
                object rv = ViewState["Divize_Visible"];
                if (rv == null)
                {
                    bool val = Divize_Exists();
                    ViewState["Divize_Visible"] = val;
                    return val;

                }
                else return Convert.ToBoolean(ViewState["Divize_Visible"]);
            }

        }


        /// <summary>
        /// Defaults to true; its lower-case text is written straight into the client script as the
        /// JSON value "prava" for the centre service.
        /// </summary>
        [DefaultValue(true)]
        public bool Aplikovat_Prava
        {
            get
            {
                object rv = ViewState["Aplikovat_Prava"];
                if (rv == null) return true;
                else return Convert.ToBoolean(ViewState["Aplikovat_Prava"]);
            }
            set
            {
                ViewState["Aplikovat_Prava"] = value;
            }
        }
        #endregion
        #region CreateChild

        protected override void CreateChildControls()
        {

            // get a ref to our page 
            Page page = HttpContext.Current.Handler as Page;

            // At design time only a placeholder text box of the computed width is rendered, and no
            // data or script is set up.
            if (this.DesignMode)
            {
                TextBox tb = new TextBox();
                tb.Width = Unit.Pixel(_sirkaTabStrip());
                tb.Text = "Kontrolka pro výběr středisek.";
                tb.BorderStyle = BorderStyle.None;
                Controls.Add(tb);
                return;
            }
            else
            {
                _tabStrip.CssClass = "ksprvek";
                _tabStrip.Width = Unit.Pixel(_sirkaTabStrip());

                // Tabs are added in the fixed order centres, groups, divisions, enterprises. Their
                // values ("Strediska", "SkupinaStredisek", "Divize", "Podniky") are the keys
                // GetStred switches on.
                if (Podniky != PodnikyZobrazeni.JenPodniky)
                {
                    var x = new RadTab("[%Střediska%]", "Strediska");
                    x.Style.Add(HtmlTextWriterStyle.FontSize, "12px");
                    _tabStrip.Tabs.Add(x);

                    if (SkupStr_Visible)
                    {
                        var y = new RadTab("[%Skup. středisek%]", "SkupinaStredisek");
                        y.Style.Add(HtmlTextWriterStyle.FontSize, "12px");
                        _tabStrip.Tabs.Add(y);

                    }
                    if (Divize_Visible)
                    {
                        var z = new RadTab("[%Divize%]", "Divize");
                        z.Style.Add(HtmlTextWriterStyle.FontSize, "12px");
                        _tabStrip.Tabs.Add(z);

                    }
                }

                if (Globals.IsViceIco && Podniky != PodnikyZobrazeni.BezPodniku)
                {
                    var xx = new RadTab("[%Podniky%]", "Podniky");
                    xx.Style.Add(HtmlTextWriterStyle.FontSize, "12px");
                    _tabStrip.Tabs.Add(xx);
                }

                _tabStrip.MultiPageID = "RMP_Jednotka";
                _tabStrip.SelectedIndex = 0;
                Controls.Add(_tabStrip);

                _multiPage.ID = "RMP_Jednotka";
                _multiPage.SelectedIndex = 0;


                // Page views are added in the same order as the tabs, so a tab index selects the
                // matching multiselect.
                if (Podniky != PodnikyZobrazeni.JenPodniky)
                {
                    _RMSStr.ID = "RMS_STRED";
                    _nastavMultiSelect(_RMSStr);
                    _RPVStr.Controls.Add(_RMSStr);
                    _multiPage.PageViews.Add(_RPVStr);
                    _RMSStr.DataValueField = "str";
                    _RMSStr.DataTextField = "cely_nazev";
                    _RMSStr.Placeholder = WebControlHelper.ZmenaTextu("[%Výběr středisek%]...");
                    _RMSStr.Load += new System.EventHandler(_RMSStr_Load);
                    _RMSStr.DataBound += new EventHandler(_RMSStr_DataBound);



                    // Resolved through the Page taken from HttpContext.Current.Handler, because
                    // the control needs the page before it is attached to a parent.
                    _RMSStr.WebServiceClientDataSource.WebServiceSettings.Select.Url = page.ResolveUrl("~/PrivateWebServices/AutoCompleteService.asmx/GetStrediska");
                    _RMSStr.WebServiceClientDataSource.WebServiceSettings.Select.ContentType = "application/json";

                    // Only the centre list sends extra parameters; the named function is defined
                    // in the script block below and supplies the rights flag and centre type.
                    _RMSStr.WebServiceClientDataSource.ClientEvents.OnCustomParameter = ClientID + "_RMSStr_OnCustomParametr";

                    _RMSStr.ClientEvents.OnDataBound = ClientID + "_RMSStr_OnDataBound";

                    // Hidden fields are added directly to this control, so their client IDs are
                    // ClientID plus "_HF_...", which is the form the generated script uses.
                    HF_stred.ID = "HF_stred";
                    Controls.Add(HF_stred);
                    HF_stred_n.ID = "HF_stred_n";
                    Controls.Add(HF_stred_n);

                    if (SkupStr_Visible)
                    {
                        _RMSSkup.ID = "RMS_SKUP";
                        _nastavMultiSelect(_RMSSkup);
                        _RPVSkup.Controls.Add(_RMSSkup);
                        _multiPage.PageViews.Add(_RPVSkup);
                        _RMSSkup.DataValueField = "skup_str";
                        _RMSSkup.DataTextField = "cely_nazev";
                        _RMSSkup.Placeholder = WebControlHelper.ZmenaTextu("[%Výběr skupin střed.%]...");
                        _RMSSkup.Load += new EventHandler(_RMSSkup_Load);
                        _RMSSkup.WebServiceClientDataSource.WebServiceSettings.Select.Url = page.ResolveUrl("~/PrivateWebServices/AutoCompleteService.asmx/GetSkupStred");


                        _RMSSkup.ClientEvents.OnDataBound = ClientID + "_RMSSkup_OnDataBound";

                        HF_skup.ID = "HF_skup";
                        Controls.Add(HF_skup);
                        HF_skup_n.ID = "HF_skup_n";
                        Controls.Add(HF_skup_n);
                    }

                    if (Divize_Visible)
                    {
                        _RMSDiv.ID = "RMS_DIV";
                        _nastavMultiSelect(_RMSDiv);
                        _RPVDiv.Controls.Add(_RMSDiv);
                        _multiPage.PageViews.Add(_RPVDiv);
                        _RMSDiv.DataValueField = "cis_divize";
                        _RMSDiv.DataTextField = "cely_nazev";
                        _RMSDiv.Placeholder = WebControlHelper.ZmenaTextu("[%Výběr divizí%]...");
                        _RMSDiv.Load += new EventHandler(_RMSDiv_Load);
                        _RMSDiv.WebServiceClientDataSource.WebServiceSettings.Select.Url = page.ResolveUrl("~/PrivateWebServices/AutoCompleteService.asmx/GetDivize");

                        _RMSDiv.ClientEvents.OnDataBound = ClientID + "_RMSDiv_OnDataBound";

                        HF_div.ID = "HF_div";
                        Controls.Add(HF_div);
                        HF_div_n.ID = "HF_div_n";
                        Controls.Add(HF_div_n);
                    }
                }
                if (Globals.IsViceIco || Podniky != PodnikyZobrazeni.BezPodniku)
                {
                    _RMSPod.ID = "RMS_POD";
                    _nastavMultiSelect(_RMSPod);
                    _RPVPod.Controls.Add(_RMSPod);
                    _multiPage.PageViews.Add(_RPVPod);
                    _RMSPod.DataValueField = "id_podniku";
                    _RMSPod.DataTextField = "cely_nazev";
                    _RMSPod.Placeholder = WebControlHelper.ZmenaTextu("[%Výběr podniků%]...");
                    _RMSPod.Load += new EventHandler(_RMSPod_Load);
                    _RMSPod.WebServiceClientDataSource.WebServiceSettings.Select.Url = page.ResolveUrl("~/PrivateWebServices/AutoCompleteService.asmx/GetPodniky");


                    _RMSPod.ClientEvents.OnDataBound = ClientID + "_RMSPod_OnDataBound";

                    HF_pod.ID = "HF_pod";
                    Controls.Add(HF_pod);
                    HF_pod_n.ID = "HF_pod_n";
                    Controls.Add(HF_pod_n);

                    //Zobrazi to jenom v pripade vice ico
                    if (Podniky == PodnikyZobrazeni.JenPodniky)
                        Visible = Globals.IsViceIco;
                }

                Controls.Add(_multiPage);

                ///Naimplementovani prace s formularem

                StringBuilder sb = new StringBuilder();
                // The script is keyed by ClientID, and every function name is prefixed with it, so
                // several instances on one page do not overwrite each other's handlers.
                if (!Page.ClientScript.IsClientScriptBlockRegistered("StrSkupDiv" + ClientID))
                {
                    // Picks the hidden field by the suffix of the multiselect's ID and stores its
                    // selected values joined with commas, for example "10,11".
                    sb.Append(" function " + ClientID + "_RMS_onChange(sender, args)  {var HF;if (sender.get_id().endsWith('RMS_STRED')){  HF=$('#" + ClientID + "_HF_stred');}else if (sender.get_id().endsWith('RMS_DIV')) {  HF=$('#" + ClientID + "_HF_div');}else if (sender.get_id().endsWith('RMS_SKUP')) {  HF=$('#" + ClientID + "_HF_skup');}else if (sender.get_id().endsWith('RMS_POD')) {  HF=$('#" + ClientID + "_HF_pod');} var vx=sender.get_value();if (vx!=null && vx!=undefined)   { HF.val(vx.join(',')); }  }");

                    string typStred = string.Empty;
                    switch (TypyStredisek)
                    {
                        case Ciselniky.DdlStrediska.TypStrediska.Všechna: typStred = "all"; break;
                        case Ciselniky.DdlStrediska.TypStrediska.Pracovní: typStred = "pracovni"; break;
                        case Ciselniky.DdlStrediska.TypStrediska.Kmenová: typStred = "kmenova"; break;
                    }


                    // On a list's first bind the marker field is empty, so every item is selected
                    // and the marker is set to "a". Later binds leave the user's choice alone.
                    sb.Append(" function " + ClientID + "_RMSStr_OnDataBound(sender, args) { var hf_n= $('#" + ClientID + "_HF_stred_n'); var val_n=hf_n.val(); if (val_n==null || val_n==''){" + ClientID + "_RMS_SelectAllItems(sender, '" + ClientID + "_HF_stred');hf_n.val('a');};}");
                    sb.Append(" function " + ClientID + "_RMSDiv_OnDataBound(sender, args) { var hf_n= $('#" + ClientID + "_HF_div_n'); var val_n=hf_n.val(); if (val_n==null || val_n==''){" + ClientID + "_RMS_SelectAllItems(sender, '" + ClientID + "_HF_div');hf_n.val('a');};}");
                    sb.Append(" function " + ClientID + "_RMSSkup_OnDataBound(sender, args) { var hf_n= $('#" + ClientID + "_HF_skup_n'); var val_n=hf_n.val(); if (val_n==null || val_n==''){" + ClientID + "_RMS_SelectAllItems(sender, '" + ClientID + "_HF_skup');hf_n.val('a');};}");
                    sb.Append(" function " + ClientID + "_RMSPod_OnDataBound(sender, args) { var hf_n= $('#" + ClientID + "_HF_pod_n'); var val_n=hf_n.val(); if (val_n==null || val_n==''){" + ClientID + "_RMS_SelectAllItems(sender, '" + ClientID + "_HF_pod');hf_n.val('a');};}");

                    string aprava = Aplikovat_Prava.ToString().ToLower();
                    // Builds the request body for the centre service, for example {"prava": true,
                    // "typ_stred": "all"}.
                    sb.Append(" function " + ClientID + "_RMSStr_OnCustomParametr(sender, args) { args.set_parameterFormat(JSON.stringify({ 'prava': " + aprava + ", 'typ_stred':'" + typStred + "' })) } ");
                    // Takes each item's visible text up to " - " as its value, so an item shown as
                    // "10 - Name" contributes "10". The result becomes the multiselect value and
                    // the hidden-field content.
                    sb.Append("  function " + ClientID + "_RMS_SelectAllItems (rms, hf_id) {  var new_arr = []; var arr = rms.get_items(); var arrayLength = arr.length; for (var i = 0; i < arrayLength; i++) {  var p = arr[i].outerText;  new_arr.push(p.split(' - ')[0].trim()); }  rms.set_value(new_arr);if (hf_id)  { if (new_arr!=null) $('#' + hf_id).val(new_arr.join(','));  }  };");


                    // The last argument asks ScriptManager to wrap the code in script tags; the
                    // style literal is added only when this block is registered.
                    ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "StrSkupDiv" + ClientID, sb.ToString(), true);
                    LiteralControl mses = new LiteralControl(@"<style>.RadMultiSelect{font-size:12px !important;}</style>");
                    Controls.Add(mses);


                }
            }

        }

        /// <summary>
        /// Restores the centre selection from its hidden field after binding, as well as on Load,
        /// so the posted selection survives a rebind.
        /// </summary>
        private void _RMSStr_DataBound(object sender, EventArgs e)
        {
            RadMultiSelect rms = (RadMultiSelect)sender;
            rms.Value = hf_stred_val;


        }




        /// <summary>
        /// Each Load handler copies the posted hidden-field values back into its multiselect, so
        /// the selection is kept across postbacks.
        /// </summary>
        private void _RMSPod_Load(object sender, EventArgs e)
        {
            RadMultiSelect rms = (RadMultiSelect)sender;
            rms.Value = hf_pod_val;


        }



        private void _RMSDiv_Load(object sender, EventArgs e)
        {
            RadMultiSelect rms = (RadMultiSelect)sender;
            rms.Value = hf_div_val;
        }

        private void _RMSSkup_Load(object sender, EventArgs e)
        {
            RadMultiSelect rms = (RadMultiSelect)sender;
            rms.Value = hf_skup_val;
        }
        private void _RMSStr_Load(object sender, EventArgs e)
        {
            RadMultiSelect rms = (RadMultiSelect)sender;
            rms.Value = hf_stred_val;
        }




        /// <summary>
        /// Shared setup for every multiselect: POST requests with JSON, results read from the "d"
        /// property that ASP.NET script services wrap their responses in, and one shared client
        /// onChange handler.
        /// </summary>
        private void _nastavMultiSelect(RadMultiSelect rms)
        {
            rms.AutoClose = false;
            rms.WebServiceClientDataSource.AutoSync = true;
            rms.EnableViewState = true;


            // Single tag mode shows one summary tag, labelled with the SingleTag message, instead
            // of one tag per selected item.
            rms.TagMode = RadMultiSelectTagMode.Single;
            rms.Filter = RadMultiSelectFilter.StartsWith;

            rms.MessagesSettings.SingleTag = WebControlHelper.ZmenaTextu("[%položek%]");
            rms.MessagesSettings.NoData = WebControlHelper.ZmenaTextu("[%žádná data%]");
            rms.MessagesSettings.Clear = WebControlHelper.ZmenaTextu("[%zrušit výběr%]");
            rms.NoDataTemplate = "<span>" + WebControlHelper.ZmenaTextu("[%žádná data%]") + "</span>";

            rms.WebServiceClientDataSource.AutoSync = true;


            rms.WebServiceClientDataSource.WebServiceSettings.Select.RequestType = ClientDataSourceHttpMethod.Post;
            rms.WebServiceClientDataSource.WebServiceSettings.Select.DataType = ClientDataSourceDataType.JSON;
            rms.WebServiceClientDataSource.WebServiceSettings.Select.ContentType = "application/json; charset=utf-8";
            rms.WebServiceClientDataSource.Schema.DataName = "d";


            rms.ClientEvents.OnChange = ClientID + "_RMS_onChange";
            rms.Width = Unit.Pixel(_sirkaTabStrip());

        }

        /// <summary>
        /// Counts the tabs under the same conditions CreateChildControls uses and allows 90 pixels
        /// per tab. For example, centres plus groups give 180 px, and all four tabs give 360 px.
        /// </summary>
        private int _sirkaTabStrip()
        {
            int rv = 0;
            if (Podniky != PodnikyZobrazeni.JenPodniky)
            {
                rv++;
                if (SkupStr_Visible)
                {
                    rv++;

                }
                if (Divize_Visible)
                {
                    rv++;
                }

            }
            if (Globals.IsViceIco && Podniky != PodnikyZobrazeni.BezPodniku) rv++;

            //aby RadTabStrip principielne fungoval, musime mit alespon 2 polozky v TabStripu...
            //v pripade, ze je jen div,str chybi nam to, tak tuto chybu osetrujeme touto radkou....
            if (rv == 1) rv++;




            return 90 * rv;
        }



        #endregion
        #region Udalosti, Validace
        #endregion
        #region Private metody

        private bool SkupStred_Exists()
        {
            // True when the table holds at least one row; this decides whether the group tab and
            // page are built.
            return SqlPrikaz.ExecuteScalarInt32("select count(*) from skup_stred", 0) > 0;


        }

        private bool Divize_Exists()
        {

            return SqlPrikaz.ExecuteScalarInt32("select count(*) from divize", 0) > 0;

        }

        /// <summary>
        /// vrati vybrane hodnoty ulozene v hidden field
        /// </summary>
        /// <param name="fld"></param>
        private string[] _getSelecteItems(HiddenField fld)
        {
            // Starts with an empty array, so a missing or empty field yields no selection, and
            // empty entries such as those from ",," are dropped.
            string[] val = new string[] { };
            object fldValue = fld.Value;
            if (fldValue != null)
            {
                string s = fldValue.ToString();
                val = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            }
            return val;



        }


        /// <summary>
        /// Quotes a value for a DataTable.Select filter by doubling inner apostrophes, so O'Neil
        /// becomes 'O''Neil'.
        /// </summary>
        private static string _filterLiteral(string val)
        {
            return "'" + val.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Example: ["10","O'X"] becomes "'10','O''X'"; an empty array gives "".
        /// </summary>
        private string GetSelectedValuesToDbString(string[] val)
        {
            string rv = "";
            rv = String.Join("','", val.Select(v => v.Replace("'", "''")));
            if (rv.Length > 0)
            {
                rv = "'" + rv + "'";
            }

            return rv;

        }


        public string GetStred()
        {
            // Reads the value of the selected tab, falling back to an empty string when the index
            // is out of range.
            string tabStripPage = _tabStrip != null && _tabStrip.SelectedIndex >= 0 && _tabStrip.Tabs.Count > _tabStrip.SelectedIndex ? _tabStrip.Tabs[_tabStrip.SelectedIndex].Value : "";

            StringBuilder sb = new StringBuilder();
            string s = "";
            CisStredisko cs = new CisStredisko();


            System.Data.DataTable dt = new DataTable();

            if (tabStripPage != "Strediska")
            {
                // Loads all centres for Globals.AktObdobi for the group, division and enterprise
                // tabs, which map selections to centres through its skup_str, cis_divize and
                // podnik columns.
                dt = cs.VsechnaStrediska(Globals.AktObdobi, Globals.AktObdobi);
            }

            if (tabStripPage == "Strediska")
            {
                // On the centre tab the selected values are already centre codes and are only
                // quoted.
                string[] str = hf_stred_val;
                return GetSelectedValuesToDbString(str);

            }
            else if (tabStripPage == "SkupinaStredisek")
            {
                string[] skup_str = hf_skup_val;


                DataView dv = new DataView(dt);
                DataTable skupTable = dv.ToTable(true, new string[] { "skup_str" });
                // Counts the distinct non-null groups among the loaded centres; when the selection
                // is the same size, it counts as "all" and every centre row is returned, including
                // centres with no group.
                int pocetSkup = skupTable.Select("skup_str is not null").Count();

                // Zero groups with nothing selected also match here and return all centres.
                if (pocetSkup == hf_skup_val.Count())
                {
                    foreach (DataRow dr in dt.Select("1=1"))
                    {
                        s = dr["str"].ToString();
                        sb.Append("'" + s.Replace("'", "''") + "',");


                    }

                }
                else
                {
                    for (int i = 0; i < skup_str.Length; i++)
                    {
                        // Otherwise collects the centres of each selected group in turn. For
                        // example, groups G1 (centres 10, 11) and G2 (12) with only G1 selected
                        // give "'10','11'".
                        foreach (DataRow dr in dt.Select("skup_str=" + _filterLiteral(skup_str[i])))
                        {
                            s = dr["str"].ToString();
                            sb.Append("'" + s.Replace("'", "''") + "',");


                        }

                    }





                }

                string skup = sb.ToString();
                // Strips the trailing comma left by the loop; an empty builder returns "".
                if (skup.Length > 1) return skup.Substring(0, skup.Length - 1);
                else return "";




            }
            else if (tabStripPage == "Divize")
            {
                string[] cis_divize = hf_div_val;


                DataView dv = new DataView(dt);
                DataTable divTable = dv.ToTable(true, new string[] { "cis_divize" });
                int pocetDiv = divTable.Select("cis_divize is not null").Count();

                // Divisions use the same "all selected" rule as groups, applied to the cis_divize
                // column.
                if (pocetDiv == hf_div_val.Count())
                {
                    foreach (DataRow dr in dt.Select("1=1"))
                    {
                        s = dr["str"].ToString();
                        sb.Append("'" + s.Replace("'", "''") + "',");


                    }

                }
                else
                {
                    for (int i = 0; i < cis_divize.Length; i++)
                    {
                        foreach (DataRow dr in dt.Select("cis_divize=" + _filterLiteral(cis_divize[i])))
                        {
                            s = dr["str"].ToString();
                            sb.Append("'" + s.Replace("'", "''") + "',");


                        }

                    }


                }

                string div = sb.ToString();
                if (div.Length > 1) return div.Substring(0, div.Length - 1);
                else return "";


            }
            else if (tabStripPage == "Podniky")
            {
                string[] pod = hf_pod_val;


                DataView dv = new DataView(dt);
                DataTable divTable = dv.ToTable(true, new string[] { "podnik" });
                int pocetPod = divTable.Select("podnik is not null").Count();

                // Enterprises use the same rule, applied to the podnik column of the loaded
                // centres.
                if (pocetPod == hf_pod_val.Count())
                {
                    foreach (DataRow dr in dt.Select("1=1"))
                    {
                        s = dr["str"].ToString();
                        sb.Append("'" + s.Replace("'", "''") + "',");


                    }

                }
                else
                {
                    for (int i = 0; i < pod.Length; i++)
                    {
                        foreach (DataRow dr in dt.Select("podnik=" + _filterLiteral(pod[i])))
                        {
                            s = dr["str"].ToString();
                            sb.Append("'" + s.Replace("'", "''") + "',");


                        }

                    }


                }

                string pd = sb.ToString();
                if (pd.Length > 1) return pd.Substring(0, pd.Length - 1);
                else return "";


            }

            // Reached when no tab matched, for example when the tab strip has no tabs.
            return "";


        }

        /// <summary>
        /// vrati vybrane stredisko bez apostrofu
        /// </summary>
        /// <returns></returns>
        public List<string> GetListBezApostrofu()
        {
            List<string> rv = new List<string>();


            // Removes every apostrophe from the GetStred result and splits on commas; an empty
            // result gives an empty list.
            string stred = GetStredBezApostrofu();

            if (!String.IsNullOrEmpty(stred))
            {
                rv = stred.Split(',').ToList();
            }
            return rv;

        }

        public string GetStredBezApostrofu()
        {
            string rv = GetStred();
            if (!String.IsNullOrEmpty(rv)) rv = rv.Replace("'", "");
            return rv;


        }

        /// <summary>
        /// Returns the selected enterprise values, comma-joined and unquoted, whichever tab is
        /// active.
        /// </summary>
        public string GetPodnikyRezez()
        {
            string[] pod = hf_pod_val;
            if (pod.Length == 0) return "";
            else return String.Join(",", pod);
        }

        #endregion

    }
}
