/*
 * Renders an editor for one attribute value, stored as a string in Hodnota. It chooses a text box,
 * number box, date picker, long-text editor, dropdown list or autocomplete box from the
 * attribute's data type and lookup-list name. When Cis_atributu is set, CreateChildControls first
 * loads those settings from the atributy table. It keeps the loaded flag in ViewState so the query
 * runs once. visibility() then shows only the active editor, or just the read-only label when the
 * control is disabled. c_Changed copies user edits back into Hodnota and Hodnota_text, raises
 * Changed and bubbles a "Changed" command to parent controls.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Resources;
using System.Collections;

using Telerik.Web.UI;
using AjaxControlToolkit;

using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.PracovniMista;

namespace AlriDor.WebControls
{
    /// <summary>
    /// ControlValueProperty makes Hodnota the value that validators and control parameters read
    /// from this control.
    /// </summary>
    [
    ToolboxData("<{0}:HodnAtribPM runat=server></{0}:HodnAtribPM>"),
    ControlValueProperty("Hodnota") // toto mi tam jde com TextBox
    ]
    public class HodnAtribPM : CompositeControl
    {
        #region objekty control HA
        /// <summary>
        /// Child controls live in fields, so each rebuild by CreateChildControls reuses the same
        /// instances. Which of them are added depends on DDDW and Dat_typ_atr.
        /// </summary>
        TDropDown _tdd = new TDropDown();
        TTextBox _tb = new TTextBox();
        EditLabel _el = new EditLabel();
        TLabel _l = new TLabel();
        TRadDatePicker _dc = new TRadDatePicker();

        // compare a custom validator pro zadehy a textboxy
        CompareValidator _valc = new CompareValidator();
        /// <summary>
        /// Has MaxLength set to 50 for the text, integer and number editors, alongside the compare
        /// and required validators.
        /// </summary>
        TCustomValidator _vald = new TCustomValidator();
         //required pro vsechny
        RequiredFieldValidator _valr = new RequiredFieldValidator();

        // AutoCompleteExtender ext
        AutoCompleteExtender _auto_ext = new AutoCompleteExtender();
        //TTextBox auto_tb
        TTextBox _auto_text = new TTextBox();
        // div ext
        HtmlGenericControl _auto_div = new HtmlGenericControl();
        #endregion

        #region properties
        /// <summary>
        /// The stored value of the attribute. For lookup lists it is the item's key, not its
        /// display text. Dropdown matching and change detection both compare against it.
        /// </summary>
        [
         CategoryAttribute("Data"),
         DefaultValue(""),
         Localizable(true),
         Bindable(true, BindingDirection.TwoWay),
         Editor("System.ComponentModel.Design.MultilineStringEditor,System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)),
         PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)
        ]
        public virtual string Hodnota
        {

            get
            {
                object s = ViewState["Hodnota"];
                // Returns null when nothing has been stored yet.
                String _s = (s == (object)null ? (string)null : s.ToString());

                return _s;
            }
            set
            {
                // Values are trimmed on the way in. An assigned " " is stored as "".
                ViewState["Hodnota"] = value.Trim();
            }
        }

        /// <summary>
        /// Display text for the value. For long text (type 5) it holds the full text while Hodnota
        /// may be shortened. c_Changed otherwise sets it equal to Hodnota.
        /// </summary>
        [
         CategoryAttribute("Data"),
         DefaultValue(""),
         Localizable(true),
         Bindable(true, BindingDirection.OneWay),
         Editor("System.ComponentModel.Design.MultilineStringEditor,System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)),
         PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)
        ]
        public virtual string Hodnota_text
        {

            get
            {
                object s = ViewState["Hodnota_text"];
                return (s == (object)null ? (string)null : s.ToString());
            }
            set
            {
                ViewState["Hodnota_text"] = value.Trim();
            }
        }

        /// <summary>
        /// Numeric argument of the lookup list. It is passed with DDDW and Filtr to the list
        /// queries and the autocomplete context key.
        /// </summary>
        [
         CategoryAttribute("Data"),
         DefaultValue(""),
         Localizable(true),
         Bindable(true, BindingDirection.OneWay),
         PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)
        ]
        public virtual Nullable<Int32> DDDW_arg
        {

            get
            {
                return (Nullable<Int32>)ViewState["DDDW_arg"];
            }
            set
            {
                ViewState["DDDW_arg"] = value;
            }
        }

        /// <summary>
        /// Chooses the editor: 1 text, 2 integer, 3 number, 4 date, 5 long text. It also controls
        /// how _normalize compares dropdown keys.
        /// </summary>
        [
         CategoryAttribute("Data"),
         Bindable(true, BindingDirection.OneWay),
         Editor("System.ComponentModel.Design.MultilineStringEditor,System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))
        ]
        public virtual Nullable<Int16> Dat_typ_atr
        {

            get
            {
                return (Nullable<Int16>)ViewState["Dat_typ_atr"];
            }
            set
            {
                ViewState["Dat_typ_atr"] = value;
            }
        }

        /// <summary>
        /// Number of the attribute in the atributy table. When set, CreateChildControls parses it
        /// to an int and reads the data type and list settings from that row.
        /// </summary>
        [
         CategoryAttribute("Data"),
         DefaultValue(""),
         Localizable(true),
         Bindable(true, BindingDirection.OneWay),
         Editor("System.ComponentModel.Design.MultilineStringEditor,System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)),
         PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)
        ]
        public virtual string Cis_atributu
        {

            get
            {
                object s = ViewState["Cis_Atributu"];
                return (s == (object)null ? (string)null : s.ToString());
            }
            set
            {
                ViewState["Cis_Atributu"] = value.Trim();
            }
        }

        /// <summary>
        /// Name of the lookup list, or an empty string when unset. "dddw_odborcinn" and "dddw_obce"
        /// get an autocomplete box; any other non-empty name gets a dropdown list.
        /// </summary>
        [
         CategoryAttribute("Data"),
         DefaultValue(""),
         Localizable(true),
         Bindable(true, BindingDirection.OneWay),
         Editor("System.ComponentModel.Design.MultilineStringEditor,System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)),
         PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)
        ]
        public virtual string DDDW
        {

            get
            {
                object s = ViewState["DDDW"];
                return (s == (object)null ? string.Empty : ViewState["DDDW"].ToString());
            }
            set
            {
                ViewState["DDDW"] = value.Trim();
            }
        }

        [
         CategoryAttribute("Data"),
         DefaultValue(""),
         Localizable(true),
         Bindable(true, BindingDirection.OneWay),
         Editor("System.ComponentModel.Design.MultilineStringEditor,System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)),
         PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)
        ]
        public virtual string Filtr
        {

            get
            {
                object s = ViewState["Filtr"];
                string _s = (s == (object)null ? string.Empty : ViewState["Filtr"].ToString());
                // Each read runs the stored text through PracMisto.filtrPodleDDDW with the current
                // DDDW and Filtr_portal. The value returned can therefore differ from the value
                // assigned.
                return PracMisto.filtrPodleDDDW(this.DDDW, _s, this.Filtr_portal);
            }
            set
            {
                ViewState["Filtr"] = value.Trim();
            }
        }

        /// <summary>
        /// Second filter part. The Filtr getter combines it with the stored filter; it is empty
        /// when unset.
        /// </summary>
        [
         CategoryAttribute("Data"),
         DefaultValue(""),
         Localizable(true),
         Bindable(true, BindingDirection.OneWay),
         Editor("System.ComponentModel.Design.MultilineStringEditor,System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)),
         PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)
        ]
        public virtual string Filtr_portal
        {

            get
            {
                object s = ViewState["Filtr_portal"];
                return (s == (object)null ? string.Empty : ViewState["Filtr_portal"].ToString());
            }
            set
            {
                ViewState["Filtr_portal"] = value.Trim();
            }
        }

        /// <summary>
        /// Editability is kept under the ViewState key "Editable" and defaults to false when
        /// absent. When false, the control shows only the label and adds no validators.
        /// </summary>
        [
         CategoryAttribute("Data"),
         DefaultValue("false"),
        Bindable(true, BindingDirection.OneWay)
        ]
        public override bool Enabled
        {

            get
            {
                object s = ViewState["Editable"];
                return s != null && (bool)s;
            }
            set
            {
                object s = ViewState["Editable"];
                bool _s = s != null && (bool)s;
                // The tree is rebuilt only on a real change, so setting the same value twice costs
                // nothing.
                if (_s != value)
                {
                    ViewState["Editable"] = value;
                    // Rebuilds immediately so the editors and validators match the new mode.
                    CreateChildControls();
                }
            }
        }

        /// <summary>
        /// True once a data type is known, either loaded from the atributy row or set directly.
        /// While false, CreateChildControls queries the database again, and the lookup-list path is
        /// skipped.
        /// </summary>
        private bool _honoty_nacteny
        {
            get
            {
                object s = ViewState["_honoty_nacteny"];
                return s != null && (bool)s;
            }
            set
            {
                ViewState["_honoty_nacteny"] = value;
            }
        }
         
        private System.Data.DataTable _ciselnik
        {
            get
            {
                // Queries on every read with the current DDDW, DDDW_arg and Filtr. Nothing is
                // cached, so the dropdown build reads it only once.
                DataTable _tab = PracMisto.CiselnikHodAtrH(DDDW, DDDW_arg, Filtr);
                return _tab;
            }
        }
         
        #endregion


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // All three validators show their messages in red.
            _valr.ForeColor = Color.Red;
            _valc.ForeColor = Color.Red;
            _vald.ForeColor = Color.Red; 
        }
        // cist honoty_atr - Cis_atribu a DDDW se musi predem nastavit, pak probehne nacteni o atrib dddw filtr atd.

        #region vytvoreni controlu
        protected override void CreateChildControls()
        {
            // Clears the tree first because this method also runs again from the Enabled setter,
            // and the same child instances are re-added.
            Controls.Clear();
            base.CreateChildControls();

            // Without Cis_atributu, the page must set Dat_typ_atr (and DDDW if needed) itself. The
            // loaded flag is then derived only from whether Dat_typ_atr has a value.
            if (Cis_atributu != null)// nemusi to fungovat pokud se nastavuje diky dat_typ u hod_atr, je to na spolecne views pro browse
            {
                if (!_honoty_nacteny)
                {
                    #region nacita se cislo atributy
                    int cis;
                    // A non-numeric attribute number ends the method with the tree cleared, so
                    // nothing at all is rendered.
                    if (!int.TryParse(Cis_atributu, out cis))
                        return;
                    // The value concatenated into the query is the parsed int, so only digits and
                    // a sign reach the SQL text.
                    string s = "SELECT dat_typ_atr, dddw, dddw_argument, filtr, filtr_portal FROM atributy WHERE cis_atributu = " + cis.ToString();
                    IDataReader _rdr = null;
                    try
                    {
                        _rdr = SqlPrikaz.ExecuteReader(s, null);
                        if (_rdr.Read())
                        {
                            Dat_typ_atr = GetNullOrData.GetInt16(_rdr, 0);
                            DDDW = GetNullOrData.GetString(_rdr, 1, true);
                            DDDW_arg = GetNullOrData.GetInt32(_rdr, 2);
                            string filtr = GetNullOrData.GetString(_rdr, 3, true);
                            string filtr_portal = GetNullOrData.GetString(_rdr, 4, true);
                            Filtr = PracMisto.filtrPodleDDDW(DDDW, filtr, filtr_portal);
                            // If the row has no data type, the flag stays false and the next
                            // rebuild queries again.
                            _honoty_nacteny = (Dat_typ_atr != null);
                        }
                    }
                    catch
                    {
                        // Any failure while reading ends the method with no children added. The
                        // finally block still releases the reader.
                        return;
                    }
                    finally
                    {
                        // Closes and disposes the reader on every path, including the early return
                        // from the catch.
                        if (_rdr != null)
                        {
                            if (!_rdr.IsClosed)
                                _rdr.Close();
                            _rdr.Dispose();
                        }
                    }
                    #endregion
                }
            }
            else
                _honoty_nacteny = (Dat_typ_atr != null);


            // The lookup-list path needs a list name and loaded settings. Otherwise the editor is
            // chosen by Dat_typ_atr below.
            if (DDDW != string.Empty && DDDW != null && _honoty_nacteny)
            {
                #region vytvoreni autocompleteextender

                // These two lists are served by an autocomplete box backed by a web service
                // instead of a dropdown list.
                if (DDDW == "dddw_odborcinn" || DDDW == "dddw_obce")
                {
                    _auto_div.ID = "DIV_auto";

                    _auto_text.ID = "TB_auto";
                    _auto_text.Width = Unit.Pixel(300);
                    _auto_text.TextChanged += new EventHandler(c_Changed);

                    _l.ID = "TL_HA_hodnota";
                    short ida;
                    // If the attribute number does not fit in Int16, TryParse leaves 0, and that
                    // is what gets passed to the lookup.
                    Int16.TryParse(Cis_atributu, out ida);
                    string value_text = AlriDor.PracovniMista.PracMisto.AtrTextZCiselniku(ida, Hodnota, DDDW, DDDW_arg, Filtr);
                    // predtim v nekterych pripadech (zrejme pri prvnim vytvoreni) nejak nebm nezobrazoval DDLB vubec
                    // mozna je to na nejednou vytvareni controlu, ptedtim nekdy induvidualne nekdy ne ?
                    _l.Text = (value_text == null || value_text == "" ? Hodnota : value_text);
                    // Shows the list's display text for the stored key, falling back to the raw
                    // key when the lookup returns null or "".
                    _auto_text.Text = (value_text == null || value_text == "" ? Hodnota : value_text);

                    #region _valr
                    _valr.ID = "VALR_HA";
                    _valr.Display = ValidatorDisplay.Dynamic;
                    _valr.ErrorMessage = "hodnota musí být vyplněna";
                    // In autocomplete mode, the required validator watches the autocomplete text
                    // box.
                    _valr.ControlToValidate = _auto_text.ID;
                    #endregion

                    #region _auto_ext
                    _auto_ext.ID = "EXT_auto";
                    _auto_ext.TargetControlID = _auto_text.ID;
                    _auto_ext.ServiceMethod = "CislHodAtribPracMist";
                    _auto_ext.ServicePath = "~/PrivateWebServices/AutoCompleteService.asmx";
                    _auto_ext.MinimumPrefixLength = 1;
                    _auto_ext.FirstRowSelected = true;
                    _auto_ext.UseContextKey = true;
                    // Packs the list settings into one space-separated string for the service. For
                    // example, DDDW "dddw_obce", argument 5 and filter "x" give " dddw_obce 5 x".
                    // A null argument contributes an empty string.
                    _auto_ext.ContextKey = " " + DDDW + " " + DDDW_arg + " " + Filtr;
                    // Suggestions are rendered into _auto_div, which is added to the tree just
                    // before the text box.
                    _auto_ext.CompletionListElementID = _auto_div.ID;
                    _auto_ext.OnClientPopulated = "onPopulated"; // definice ma byt v js funkcich na strance
                    // Suggestions are requested after the typing pause set here in milliseconds,
                    // and only after at least one character.
                    _auto_ext.CompletionInterval = 1000;
                    #endregion

                    // Styles are set before the controls are added so every child already has its
                    // display rule.
                    visibility();

                    Controls.Add(_auto_div);
                    Controls.Add(_auto_text);
                    Controls.Add(_auto_ext);
                    // The required validator is added only in edit mode.
                    if (Enabled)
                        Controls.Add(_valr);
                }
                #endregion

                #region vytvoreni dropdownlistu
                else
                {
                    // The list is filled only while empty. A second rebuild on the same instance,
                    // such as from the Enabled setter, keeps the existing items and selection.
                    if (_tdd.Items.Count == 0)
                    {
                        DataTable contab = new DataTable();
                        // In read-only mode no list is queried, the table stays empty and no items
                        // are created.
                        if (Enabled) contab = this._ciselnik;
                        bool vybran = false;
                        if (contab.Rows.Count > 0)
                        {

                            Hashtable ha = new Hashtable();
                            int i = 0;

                            foreach (DataRow dr in contab.Rows)
                            {
                                string id = GetNullOrData.GetString(dr[0]);
                                string text = GetNullOrData.GetString(dr[1]);
                                // Keys are trimmed so that padded database values still match the
                                // trimmed Hodnota.
                                id = (id == null ? null : id.Trim());

                                ListItem lst_it = new ListItem(text, id);
                                lst_it.Attributes["Title"] = text;
                                // Maps each normalized key to its item index. For type 2, key
                                // "007" is stored as "7", so a Hodnota of "7" still selects it.
                                // With duplicate keys, the last row wins.
                                ha[_normalize(id)] = i;
                                _tdd.Items.Add(lst_it);

                                i++;
                            }

                            object o = ha[_normalize(Hodnota)];
                            // Clears any preselected item first, because a DropDownList with two
                            // selected items throws when rendered.
                            if (_tdd.SelectedItem != null) _tdd.SelectedItem.Selected = false;
                            if (o != null)
                            {
                                _tdd.SelectedIndex = (int)o;
                                vybran = true;
                            }
                        }

                        // In edit mode, if the stored value matched no item, a selected
                        // placeholder is appended so no real item appears chosen.
                        if (!vybran && Enabled)
                        {
                            // With a null value, ListItem.Value returns the text "-----".
                            // visibility() relies on that to spot a list holding only the
                            // placeholder.
                            ListItem lst_it = new ListItem("-----", null);
                            lst_it.Selected = true;
                            _tdd.Items.Add(lst_it);
                        }
                    }
                    else
                    {
                    }

                    _tdd.ID = "TDD_HA_hodnota";

                    _tdd.Width = Unit.Pixel(250);
                    // The tooltip shows the selected text, which may be cut off at 250 pixels
                    // width.
                    if (_tdd.SelectedItem != null)
                        _tdd.ToolTip = _tdd.SelectedItem.Text;
                    _tdd.SelectedIndexChanged += new EventHandler(c_Changed);

                    _l.ID = "TL_HA_hodnota";
                    short idr;
                    Int16.TryParse(Cis_atributu, out idr);
                    // The read-only label shows the lookup text for the key, or the key itself
                    // when the lookup finds nothing.
                    string txt = AlriDor.PracovniMista.PracMisto.AtrTextZCiselniku(idr, Hodnota, DDDW, DDDW_arg, Filtr);
                    _l.Text = (txt == null || txt == "" ? Hodnota : txt);
                    
                    visibility();
                    Controls.Add(_tdd);
                }
                #endregion
            }
            else
            {
                #region hodnota typu tb, dc,ddlist(bez dddw)

                // A borderless one-row table puts the number box and its compare validator side by
                // side for types 2 and 3.
                Table _tab = new Table();
                _tab.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                _tab.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                _tab.Style.Add(HtmlTextWriterStyle.Margin, "0px");
                _tab.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");

                TableRow _tabrw = new TableRow();
                TableCell _tabcel_one = new TableCell();
                TableCell _tabcel_two = new TableCell();

                _valc.ID = "VALC_HA";
                _valc.Display = ValidatorDisplay.Dynamic;
                // DataTypeCheck checks only that the text parses as the Type set in each case. It
                // does not compare against another control.
                _valc.Operator = ValidationCompareOperator.DataTypeCheck;
                _valc.ErrorMessage = "?";

                _vald.ID = "VALD_HA";
                _vald.MaxLength = 50;
                _vald.Display = ValidatorDisplay.Dynamic;
                _vald.ErrorMessage = "50 znaků";

                _valr.ID = "VALR_HA";
                _valr.Display = ValidatorDisplay.Dynamic;
                _valr.ErrorMessage = "hodnota musí být vyplněna";

                // In this path the read-only label shows Hodnota_text rather than Hodnota.
                _l.Text = Hodnota_text;
                _l.ID = "TL_HA_hodnota";

                // For a data type outside 1 to 5, including null, no editor is added and only the
                // label is rendered.
                switch (Dat_typ_atr)
                {
                    #region dat_typ_atr = 1
                    // Plain text gets the 50-character and required validators but no type check.
                    case 1: //text
                        _tb.Text = Hodnota;
                        _tb.ID = "TB_HA_hodnota";
                        _tb.TextChanged += new EventHandler(c_Changed);

                        _vald.ControlToValidate = _tb.ID;
                        _valr.ControlToValidate = _tb.ID;
                        visibility();

                        Controls.Add(_tb);
                        if (Enabled)
                            Controls.Add(_vald);
                        if (Enabled)
                            Controls.Add(_valr);
                        break;
                    #endregion

                    #region dat_typ_atr = 2
                    // Integer input is checked with ValidationDataType.Integer in the table cell
                    // next to the box.
                    case 2: //integer
                        _tb.Text = Hodnota;
                        _tb.ID = "TB_HA_hodnota";
                        _tb.TextChanged += new EventHandler(c_Changed);
                        _valc.Type = ValidationDataType.Integer;
                        _valc.ControlToValidate = _tb.ID;
                        _vald.ControlToValidate = _tb.ID;
                        _valr.ControlToValidate = _tb.ID;
                        visibility();

                        _tabcel_one.Controls.Add(_tb);
                        if (Enabled)
                            _tabcel_two.Controls.Add(_valc);
                        _tabrw.Cells.Add(_tabcel_one);
                        _tabrw.Cells.Add(_tabcel_two);
                        _tab.Rows.Add(_tabrw);

                        Controls.Add(_tab);
                        if (Enabled)
                            Controls.Add(_vald);
                        if (Enabled)
                            Controls.Add(_valr);
                        break;
                    #endregion

                    #region dat_typ_atr = 3
                    // Numbers are checked as Currency, which accepts decimals in the current
                    // culture's format.
                    case 3: //number
                        _tb.Text = Hodnota;
                        _tb.ID = "TB_HA_hodnota";
                        _tb.TextChanged += new EventHandler(c_Changed); 
                        _valc.Type = ValidationDataType.Currency;
                        _valc.ControlToValidate = _tb.ID;
                        _vald.ControlToValidate = _tb.ID;
                        _valr.ControlToValidate = _tb.ID;
                        visibility();
                        
                        _tabcel_one.Controls.Add(_tb);
                        if (Enabled)
                            _tabcel_two.Controls.Add(_valc);
                        _tabrw.Cells.Add(_tabcel_one);
                        _tabrw.Cells.Add(_tabcel_two);
                        _tab.Rows.Add(_tabrw);

                        Controls.Add(_tab);
                        if (Enabled)
                            Controls.Add(_vald);
                        if (Enabled)
                            Controls.Add(_valr);
                        break;
                    #endregion

                    #region dat_typ_atr = 4
                    // Dates use the Telerik picker, which is disabled directly instead of relying
                    // only on hidden styling. No validators are added.
                    case 4: //date
                        _dc.DbSelectedDate = Hodnota;
                        _dc.Enabled = Enabled;
                        _dc.ID = "DC_HA_hodnota";
                        // The handler is attached to the picker's inner date input, so c_Changed
                        // receives that input as sender.
                        _dc.DateInput.TextChanged += new EventHandler(c_Changed);
                        
                        visibility();
                        Controls.Add(_dc);
                        break;
                    #endregion

                    #region dat_typ_atr = 5
                    // Long text is edited in EditLabel with the full Hodnota_text. Editability
                    // follows Enabled, and no validators are added.
                    case 5: //text long 
                        _el.Text = Hodnota_text;
                        _el.ID = "EL_HA_hodnota";
                        _el.Editable = Enabled;
                        _el.TextChanged += new EventHandler(c_Changed);

                        visibility();

                        Controls.Add(_el);
                        break;
                    #endregion
                }
                #endregion
            }
            // The label is added on every path that reaches here. visibility() decides whether it
            // or the editor is shown.
            Controls.Add(_l);
        }
        #endregion


        #region visibliti podle enebled a podle neni_atribut.
        /// <summary>
        /// Sets an explicit display style on each of the six children, so exactly one is block. In
        /// read-only mode that is always the label.
        /// </summary>
        private void visibility()
        {
            if (Enabled)
            {
                if (DDDW != null && DDDW != string.Empty && _honoty_nacteny)
                {
                    if (DDDW == "dddw_odborcinn" || DDDW == "dddw_obce")
                    {
                        _tdd.Style.Add(HtmlTextWriterStyle.Display, "none"); // TDD
                        _tb.Style.Add(HtmlTextWriterStyle.Display, "none"); // TB
                        _el.Style.Add(HtmlTextWriterStyle.Display, "none"); // EL
                        _l.Style.Add(HtmlTextWriterStyle.Display, "none"); // TL - static
                        _dc.Style.Add(HtmlTextWriterStyle.Display, "none"); // DC
                        _auto_text.Style.Add(HtmlTextWriterStyle.Display, "block");   //AUTO
                    }
                    else
                    {
                        // Shows the dropdown only if it has real items: more than one, or a single
                        // item that is not the placeholder. For example, a list holding only
                        // "-----" falls back to the label.
                        if (_tdd.Items.Count > 1 || (_tdd.Items.Count == 1 && _tdd.Items[0].Value != "-----"))
                        {
                            _tdd.Style.Add(HtmlTextWriterStyle.Display, "block"); // TDD
                            _tb.Style.Add(HtmlTextWriterStyle.Display, "none"); // TB
                            _el.Style.Add(HtmlTextWriterStyle.Display, "none"); // EL
                            _l.Style.Add(HtmlTextWriterStyle.Display, "none"); // TL - static
                            _dc.Style.Add(HtmlTextWriterStyle.Display, "none"); // DC
                            _auto_text.Style.Add(HtmlTextWriterStyle.Display, "none");   //AUTO
                        }
                        else
                        {
                            _tdd.Style.Add(HtmlTextWriterStyle.Display, "none"); // TDD
                            _tb.Style.Add(HtmlTextWriterStyle.Display, "none"); // TB
                            _el.Style.Add(HtmlTextWriterStyle.Display, "none"); // EL
                            _l.Style.Add(HtmlTextWriterStyle.Display, "block"); // TL - static
                            _dc.Style.Add(HtmlTextWriterStyle.Display, "none"); // DC
                            _auto_text.Style.Add(HtmlTextWriterStyle.Display, "none");   //AUTO
                        }
                    }
                }
                else
                {
                    // For a data type outside 1 to 5, no style is set here.
                    switch (Dat_typ_atr)
                    {
                        case 1:
                        case 2:
                        case 3:
                            _tdd.Style.Add(HtmlTextWriterStyle.Display, "none"); // TDD
                            _tb.Style.Add(HtmlTextWriterStyle.Display, "block"); // TB
                            _el.Style.Add(HtmlTextWriterStyle.Display, "none"); // EL
                            _l.Style.Add(HtmlTextWriterStyle.Display, "none"); // TL - static
                            _dc.Style.Add(HtmlTextWriterStyle.Display, "none"); // DC
                            _auto_text.Style.Add(HtmlTextWriterStyle.Display, "none");   //AUTO
                            break;
                        case 4:
                            _tdd.Style.Add(HtmlTextWriterStyle.Display, "none"); // TDD
                            _tb.Style.Add(HtmlTextWriterStyle.Display, "none"); // TB
                            _el.Style.Add(HtmlTextWriterStyle.Display, "none"); // EL
                            _l.Style.Add(HtmlTextWriterStyle.Display, "none"); // TL - static
                            _dc.Style.Add(HtmlTextWriterStyle.Display, "block"); // DC
                            _auto_text.Style.Add(HtmlTextWriterStyle.Display, "none");   //AUTO
                            break;
                        case 5:
                            _tdd.Style.Add(HtmlTextWriterStyle.Display, "none"); // TDD
                            _tb.Style.Add(HtmlTextWriterStyle.Display, "none"); // TB
                            _el.Style.Add(HtmlTextWriterStyle.Display, "block"); // EL
                            _l.Style.Add(HtmlTextWriterStyle.Display, "none"); // TL - static
                            _dc.Style.Add(HtmlTextWriterStyle.Display, "none"); // DC
                            _auto_text.Style.Add(HtmlTextWriterStyle.Display, "none");   //AUTO
                            break;
                    }
                }
            }
            else
            {
                // Read-only mode shows only the static label, whatever the data type.
                _tdd.Style.Add(HtmlTextWriterStyle.Display, "none"); // TDD
                _tb.Style.Add(HtmlTextWriterStyle.Display, "none"); // TB
                _el.Style.Add(HtmlTextWriterStyle.Display, "none"); // EL
                _l.Style.Add(HtmlTextWriterStyle.Display, "block"); // TL - static
                _dc.Style.Add(HtmlTextWriterStyle.Display, "none"); // DC
                _auto_text.Style.Add(HtmlTextWriterStyle.Display, "none");   //AUTO
            }
        }
        #endregion

        #region events customized
        //CommandEventArgs + zmena validacni
        public event EventHandler Changed
        {
            // Handlers are stored in the control's Events list under the shared static key
            // EventChanged.
            add
            {

                Events.AddHandler(EventChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventChanged, value);
            }
        }

        protected virtual void OnChanged(EventArgs e)
        {
            // Reads the current delegate from Events, so handlers added or removed through the
            // Changed accessors are reflected.
            EventHandler changed = (EventHandler)Events[EventChanged];

            if (changed != null)
            {
                changed(this, e);
            }
        }

        /// <summary>
        /// Handles change events from every editor. It updates Hodnota and Hodnota_text, then
        /// always raises Changed and bubbles a command, even when the value did not change.
        /// </summary>
        void c_Changed(object sender, EventArgs e)
        {
            // Dispatches on the exact runtime type name. A subclass of these controls would match
            // no case and update nothing.
            switch (sender.GetType().Name)
            {
                case "TTextBox":
                    {
                        TTextBox tb = (TTextBox)sender;
                        // The fixed IDs set in CreateChildControls tell the plain text box apart
                        // from the autocomplete box, which shares its type.
                        if (tb.ID == "TB_HA_hodnota")
                        {
                            if (tb.Text.Trim() != Hodnota)
                            {
                                Hodnota = tb.Text.Trim();
                                Hodnota_text = tb.Text.Trim();
                            }
                        }
                        else //ID = TB_auto
                        {
                            // A chosen suggestion reads "key ~ text". For example, "123 ~ Praha"
                            // yields the key "123". Typed text without the separator, or with it
                            // at position 0, is ignored.
                            int idx = tb.Text.IndexOf( " ~ ");
                            if (idx > 0) //zvoleni hodnoty v autocomplete poli
                            {
                                string value_tb = tb.Text.Substring(0, idx); //je value = identit. hodnota

                                if (value_tb != Hodnota)
                                {
                                    short iduk;
                                    short.TryParse(Cis_atributu, out iduk);
                                    string value_text = PracovniMista.PracMisto.AtrTextZCiselniku(iduk, value_tb, DDDW, DDDW_arg, Filtr);

                                    // The key is accepted unless the list lookup returns an empty
                                    // string. Both properties then receive the key.
                                    if (value_text != "")
                                    {
                                        Hodnota = value_tb;
                                        Hodnota_text = value_tb;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case "EditLabel":
                    {
                        EditLabel el = (EditLabel)sender;
                        if (el.Text.Trim() != Hodnota_text)
                        {
                            // Text longer than 40 trimmed characters is stored in Hodnota as
                            // F_String.Left(text, 40) plus "...". The full text goes to
                            // Hodnota_text, which is what the long-text editor shows.
                            Hodnota = el.Text.Trim().Length > 40 ? AlriDor.Funkce.F_String.Left(el.Text.Trim(), 40) + "..." : el.Text;
                            Hodnota_text = el.Text.Trim();
                        }

                        break;
                    }
                case "TDropDown":
                    {
                        TDropDown tdd = (TDropDown)sender;
                        // The selected key is copied to both properties. Choosing the placeholder
                        // gives "-----".
                        if (tdd.SelectedValue.Trim() != Hodnota)
                        {
                            Hodnota = tdd.SelectedValue.Trim();
                            Hodnota_text = tdd.SelectedValue.Trim();
                        }

                        break;
                    }
                case "DatePickingInput":
                    {
                        RadDateInput dpi = (RadDateInput)sender;
                        DateTime? dtp = dpi.SelectedDate;
                        // An empty Hodnota counts as no date; any other text must parse as a date
                        // here.
                        DateTime? dth = (Hodnota == ""? (DateTime?)null :  Convert.ToDateTime(Hodnota));
                        if (dtp != dth)
                        {
                            string s = (dpi.SelectedDate == null ? "" : Data.SqlPrikaz.DateTimeToString((DateTime)dpi.SelectedDate));
                            // Drops the first and last character of the DateTimeToString result.
                            // Clearing the date yields " ", which the setter trims to "".
                            s = (s == "" ? " " : s.Substring(1, s.Length - 2));
                            Hodnota = s;
                            Hodnota_text = s;
                        }

                        break;
                    }
            }
            // Changed fires after the properties are updated, so handlers read the new Hodnota.
            OnChanged(e);

            CommandEventArgs ev = null;

            // Builds a "Changed" command carrying the UniqueID of the editor that fired. For an
            // unmatched sender type, the argument stays null.
            switch (sender.GetType().Name)
            {
                case "TTextBox":
                    {
                        ev = new CommandEventArgs("Changed", ((TTextBox)sender).UniqueID);
                        break;
                    }
                case "EditLabel":
                    {
                        ev = new CommandEventArgs("Changed", ((EditLabel)sender).UniqueID);
                        break;
                    }
                case "TDropDown":
                    {
                        ev = new CommandEventArgs("Changed", ((TDropDown)sender).UniqueID);
                        break;
                    }
                case "DatePickingInput":
                    {
                        ev = new CommandEventArgs("Changed", ((RadDateInput)sender).UniqueID);
                        break;
                    }
            }
            // Bubbles the command so a containing grid or repeater can handle it through
            // OnBubbleEvent.
            this.RaiseBubbleEvent(this, ev);
        }
        #endregion

        #region other methods
        // tat metoda urcita nebude fungovat, protoze se asi u numeru ma popovidat jeste jako front_end
        private string _tryConvertToDecimal(string value)
        {
            decimal d;
            // Returns the decimal's ToString when the text parses, so "01" becomes "1". Any other
            // text is returned unchanged.
            if (decimal.TryParse(value, out d))
            {
                return d.ToString();
            }
            else
            {
                return value;
            }
        }


        /// <summary>
        /// Puts keys into one comparable form for dropdown matching, so a key and the stored value
        /// that differ only in formatting still match. Blank text becomes "".
        /// </summary>
        private string _normalize(string hodnota)
        {
            if (hodnota.Trim() == "")
                return "";
            else
            {
                // Types 2, 3 and 4 convert strictly, so text that does not parse as the type
                // throws here. Other types fall back to the lenient decimal attempt.
                switch (Dat_typ_atr)
                {
                    case 2: return Convert.ToInt32(hodnota).ToString();
                    case 3: return Convert.ToDecimal(hodnota).ToString();
                    case 4: return Convert.ToDateTime(hodnota).ToString();
                }
                // For text types, numeric-looking keys are still normalized. For example, "05" and
                // "5" match.
                return _tryConvertToDecimal(hodnota.Trim());
            }
        }
        #endregion

        #region zaznamy na eventy atributy
        // toto do Atributy se pak udela i do designeru... asi
        static readonly object EventChanged = new object();

        #endregion
    }
}
