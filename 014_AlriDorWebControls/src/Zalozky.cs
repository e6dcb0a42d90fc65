/*
 * Turns a server-side HtmlTable into a tab control: the header row's cells act as tab handles and
 * each later table row is the content pane of one tab. Zalozky pairs header cell k (0-based) with
 * table row k+1 and with the k-th entries of the data source ID and bound control arrays, building
 * one Zalozka per pair. Selecting a Zalozka shows its row with display:block, styles its handle,
 * and gives its bound controls a DataSourceID from the parallel array. Deselecting hides the row
 * with display:none and clears those DataSourceIDs. Handles are styled either with CSS classes
 * plus jQuery hover handlers or with inline colors, depending on which constructor was used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace AlriDor.WebControls
{
    public class Zalozky
    {
        private List<Zalozka> _zalozky;

        public Zalozky()
        {
            _zalozky = new List<Zalozka>();
        }
        /// <summary>
        /// Uses the default set of CSS class names for handles, rows and table.
        /// </summary>
        public Zalozky(HtmlTable table, HtmlTableRow row, String[][] DataSourceIDs, Control[][] BoundedControls)
            : this(table, row, "ksZal", "ksZalSelected", "ksZalHovered", "ksZalSelectedHovered", "ksZalRow", "ksZalContent", "ksZalTable", DataSourceIDs, BoundedControls)
        {
        }
        public Zalozky(HtmlTable table, HtmlTableRow row, String classUcho, String classUchoSelected, String classUchoHover, String classUchoSelectedHover, String classHeaderRow, String classContentRow, String classTable, String[][] DataSourceIDs, Control[][] BoundedControls)
        {
            _zalozky = new List<Zalozka>();
            // Starts at 1 because table row 0 is the header; cell k (1-based i) gets table.Rows[i]
            // and the array entries at i - 1, e.g. the second cell gets Rows[2] and
            // DataSourceIDs[1].
            int i = 1;
            foreach (HtmlTableCell c in row.Cells)
            {
                // Header cells with no matching content row create no tab, but i still advances,
                // e.g. with 3 table rows and 4 header cells only the first two cells become tabs.
                if (i < table.Rows.Count)
                {
                    table.Rows[i].Attributes.Add("class", classContentRow);
                    // The cell's ID becomes the tab name used by the name-based Get, Select, Show
                    // and Hide; DataSourceIDs and BoundedControls need an entry for every tab
                    // created.
                    Zalozka zalozka = new Zalozka(c.ID, table.Rows[i], c, classUcho, classUchoSelected, classUchoHover, classUchoSelectedHover, DataSourceIDs[i - 1], BoundedControls[i - 1]);
                    _zalozky.Add(zalozka);
                }
                i++;
            }
            // Assumes the header is the table's first row.
            table.Rows[0].Attributes.Add("class", classHeaderRow);
            table.Attributes.Add("class", classTable);
        }
        /// <summary>
        /// Inline-color variant: passes no class names, so each Zalozka styles its handle with
        /// these colors instead of CSS classes, and no classes are set on the table or rows.
        /// </summary>
        public Zalozky(HtmlTable table, HtmlTableRow row, String selectedColor, String unselectedColor, String borderColor, String[][] DataSourceIDs, Control[][] BoundedControls)
        {
            _zalozky = new List<Zalozka>();
            int i = 1;
            // Unlike the class-based constructor there is no row-count check here, so the table
            // must have a content row for every header cell.
            foreach (HtmlTableCell c in row.Cells)
            {
                Zalozka zalozka = new Zalozka(c.ID, table.Rows[i], c, selectedColor, unselectedColor, borderColor, DataSourceIDs[i - 1], BoundedControls[i - 1]);
                _zalozky.Add(zalozka);
                i++;
            }
        }

        public List<Zalozka> List
        {
            get { return _zalozky; }
            set { _zalozky = value; }
        }

        /// <summary>
        /// Returns null for an index at or past the end; a negative index reaches the List indexer
        /// and throws.
        /// </summary>
        public Zalozka Get(int poradi)
        {
            Zalozka z = null;
            if (poradi < _zalozky.Count) z = _zalozky[poradi];
            return z;
        }

        /// <summary>
        /// Returns the first tab with that name, or null when none matches.
        /// </summary>
        public Zalozka Get(string name)
        {
            Zalozka z = null;
            foreach (Zalozka zal in _zalozky)
                if (zal.Name == name) return zal;
            return z;
        }

        /// <summary>
        /// An out-of-range index changes nothing, so the current selection stays; a valid one
        /// leaves exactly that tab selected.
        /// </summary>
        public void Select(int poradi)
        {
            if (poradi < _zalozky.Count)
            {
                int i = 0;
                foreach (Zalozka zal in _zalozky)
                {
                    if (i == poradi)
                    {
                        // Only changed states are assigned because the Selected setter re-renders
                        // and rebinds on every assignment.
                        if (!zal.Selected) zal.Selected = true;
                    }
                    else { if (zal.Selected) zal.Selected = false; }
                    i = i + 1;
                }
            }
        }

        /// <summary>
        /// Every tab whose name matches is selected; if no name matches, all tabs end up
        /// deselected.
        /// </summary>
        public void Select(string name)
        {
            foreach (Zalozka zal in _zalozky)
                if (zal.Name == name)
                {
                    if (!zal.Selected) zal.Selected = true;
                }
                else { if (zal.Selected) zal.Selected = false; }
        }

        /// <summary>
        /// Returns the first selected tab in list order, or null when none is selected.
        /// </summary>
        public Zalozka Selected
        {
            get
            {
                Zalozka z = null;
                foreach (Zalozka zal in _zalozky)
                    if (zal.Selected) return zal;
                return z;
            }
        }

        /// <summary>
        /// Out-of-range indexes are skipped; showing a tab does not select it.
        /// </summary>
        public void Show(params int[] poradi)
        {
            foreach (int pom in poradi)
                if (pom < _zalozky.Count) _zalozky[pom].Visible = true;
        }

        public void Show(params string[] names)
        {
            foreach (Zalozka zal in _zalozky)
                if (names.Contains(zal.Name)) zal.Visible = true;
        }

        /// <summary>
        /// Hiding goes through Zalozka.Visible, which also deselects the tab, so hiding the
        /// selected tab leaves no tab selected.
        /// </summary>
        public void Hide(params int[] poradi)
        {
            foreach (int pom in poradi)
                if (pom < _zalozky.Count) _zalozky[pom].Visible = false;
        }

        public void Hide(params string[] names)
        {
            foreach (Zalozka zal in _zalozky)
                if (names.Contains(zal.Name)) zal.Visible = false;
        }
    }

    /// <summary>
    /// One tab: its handle cell, its content row, an optional Panel in that row's first cell that
    /// backs Enabled, and the controls whose data binding follows the selection.
    /// </summary>
    public class Zalozka
    {

        private HtmlTableRow _radek;
        private HtmlTableCell _ucho;
        private Panel _panel;
        private string _name;
        /// <summary>
        /// Mirrors the last state applied by vykresli.
        /// </summary>
        private bool _selected;
        private string _selectedColor;
        private string _unselectedColor;
        private string _borderColor;
        private string _classUcho;
        private string _classUchoSelected;
        private string _classUchoHover;
        private string _classUchoSelectedHover;
        /// <summary>
        /// Parallel to _dataSourceID: entry i of that array is the ID given to control i when the
        /// tab is selected, so it must be at least as long as this one.
        /// </summary>
        private Control[] _boundedControl;
        private string[] _dataSourceID;

        public Zalozka(string name, HtmlTableRow radek, HtmlTableCell ucho, string classUcho, string classUchoSelected, string classUchoHover, string classUchoSelectedHover, String[] DataSourceID, Control[] BoundedControl)
            : this(name, radek, ucho, null, null, null, classUcho, classUchoSelected, classUchoHover, classUchoSelectedHover, DataSourceID, BoundedControl)
        {
        }

        public Zalozka(string name, HtmlTableRow radek, HtmlTableCell ucho, string selectedColor, string unselectedColor, string borderColor, String[] DataSourceID, Control[] BoundedControl)
            : this(name, radek, ucho, selectedColor, unselectedColor, borderColor, null, null, null, null, DataSourceID, BoundedControl)
        {
        }
        /// <summary>
        /// Exactly one styling mode is filled in: either the three colors or the four class names;
        /// vykresli chooses inline colors when _classUcho is null or empty.
        /// </summary>
        private Zalozka(string name, HtmlTableRow radek, HtmlTableCell ucho, string selectedColor, string unselectedColor, string borderColor, string classUcho, string classUchoSelected, string classUchoHover, string classUchoSelectedHover, String[] DataSourceID, Control[] BoundedControl)
        {
            _radek = radek;
            _panel = findPanel(_radek);
            _ucho = ucho;
            _name = name;
            _boundedControl = BoundedControl;
            _dataSourceID = DataSourceID;
            _selectedColor = selectedColor;
            _unselectedColor = unselectedColor;
            _borderColor = borderColor;
            _classUcho = classUcho;
            _classUchoSelected = classUchoSelected;
            _classUchoHover = classUchoHover;
            _classUchoSelectedHover = classUchoSelectedHover;

            Control parent = null;
            int i = -1;
            // Searches the handle cell depth-first for a control whose exact type is TLinkButton;
            // parent and i receive its direct container and its index there.
            TLinkButton lb = (TLinkButton)findSub(_ucho, typeof(TLinkButton), ref parent, ref i);
            if (lb != null)
            {
                // Clicking anywhere in the handle cell posts back with the link button's UniqueID
                // as event target, as if the button itself were clicked.
                _ucho.Attributes["OnClick"] = "javascript:__doPostBack('" + lb.UniqueID + "','')";
                // The button's text moves to a bold, larger Label while the button stays in place
                // with empty text.
                Label label = new Label();
                label.Text = lb.Text;
                lb.Text = "";
                label.ForeColor = lb.ForeColor;
                label.Font.Bold = true;
                label.Font.Underline = false;
                label.Font.Size = FontUnit.Larger;
                label.CssClass = "cursorHand";
                // Inserting at the button's index puts the label just before the button, which
                // shifts to i + 1.
                parent.Controls.AddAt(i, label);
            }

            // The initial state comes from the row's inline style: any style containing "block"
            // means selected, any other style means unselected, and both paths go through the
            // setter, so bound controls get their data sources set or cleared already during
            // construction.
            if (radek.Style.Value != null)
                if (radek.Style.Value.Contains("block")) Selected = true;
                else Selected = false;
            else
            {
                // With no inline style the row is rendered hidden and the field is set directly,
                // with the same effect as assigning false through the setter.
                vykresli(false);
                _selected = false;
            }

        }

        public HtmlTableRow Radek
        {
            get { return _radek; }
            set { _radek = value; }
        }

        public HtmlTableCell Ucho
        {
            get { return _ucho; }
            set { _ucho = value; }
        }

        /// <summary>
        /// The setter re-renders even when the value is unchanged, which reassigns styles and data
        /// sources each time.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                vykresli(value);
                _selected = value;
            }
        }

        /// <summary>
        /// Proxies the Panel found in the content row; without a Panel it reports true and ignores
        /// assignments.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (_panel != null)
                {
                    return _panel.Enabled;
                }
                return true;
            }
            set
            {
                if (_panel != null)
                {
                    _panel.Enabled = value;
                }
            }
        }       

        public bool Visible
        {
            get { return Ucho.Visible; }
            // Hiding deselects first, so a hidden tab is never left selected; showing does not
            // select.
            set { if (!value) Selected = value; Ucho.Visible = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Applies the selected or unselected state: binds or unbinds the tab's controls, shows or
        /// hides the content row, and styles the handle.
        /// </summary>
        private void vykresli(bool selected)
        {
            if (selected)
            {
                // Controls are matched by exact runtime type name, so a subclass with another name
                // is not handled by the switch; each one gets its paired data source ID only when
                // its DataSourceID is empty, so an already-bound control keeps its source.
                for (int i = 0; i < _boundedControl.Count(); i++)
                {
                    if (_boundedControl[i] != null)
                        switch (_boundedControl[i].GetType().Name)
                        {
                            // TDataList shares the DataList branch, so it must be castable to
                            // DataList.
                            case "TDataList":
                            case "DataList":
                                DataList dl = (DataList)_boundedControl[i];
                                if (dl.DataSourceID == "") dl.DataSourceID = _dataSourceID[i];
                                break;
                            case "Repeater":
                                Repeater rp = (Repeater)_boundedControl[i];
                                if (rp.DataSourceID == "") rp.DataSourceID = _dataSourceID[i];
                                break;
                            case "TGridViewBulk":
                                TGridViewBulk tgvb = (TGridViewBulk)_boundedControl[i];
                                if (tgvb.DataSourceID == "") tgvb.DataSourceID = _dataSourceID[i];
                                break;
                            case "TGridView":
                                TGridView tgv = (TGridView)_boundedControl[i];
                                if (tgv.DataSourceID == "") tgv.DataSourceID = _dataSourceID[i];
                                break;
                            case "GridView":
                                GridView gv = (GridView)_boundedControl[i];
                                if (gv.DataSourceID == "") gv.DataSourceID = _dataSourceID[i];
                                break;
                            case "FormView":
                                FormView fv = (FormView)_boundedControl[i];
                                if (fv.DataSourceID == "") fv.DataSourceID = _dataSourceID[i];
                                break;
                            case "TFormView":
                                TFormView tfv = (TFormView)_boundedControl[i];
                                if (tfv.DataSourceID == "") tfv.DataSourceID = _dataSourceID[i];
                                break;
                            case "TDropDown":
                                TDropDown tdd = (TDropDown)_boundedControl[i];
                                if (tdd.DataSourceID == "") tdd.DataSourceID = _dataSourceID[i];
                                break;
                            case "RadTabStrip":
                                Telerik.Web.UI.RadTabStrip rts = (Telerik.Web.UI.RadTabStrip)_boundedControl[i];
                                if (rts.DataSourceID == "") rts.DataSourceID = _dataSourceID[i];
                                break;
                        }
                    // Checked with "is", so unlike the switch it also covers subclasses, and it
                    // runs whether or not the switch matched.
                    if(_boundedControl[i] is ObveRia.Controls.AgendaHodnoceni) {
                        ((_boundedControl[i] as ObveRia.Controls.AgendaHodnoceni)).NavazatNaData(true);
                    }
                }
                // Clearing drops every other inline style on the row before display is set.
                Radek.Style.Clear();
                Radek.Style.Add(HtmlTextWriterStyle.Display, "block");
                if (string.IsNullOrEmpty(_classUcho))
                {
                    // Inline mode: the selected handle has no bottom border, only top, right and
                    // left.
                    Ucho.Style.Clear();
                    Ucho.Style.Add(HtmlTextWriterStyle.BackgroundColor, _selectedColor);
                    Ucho.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
                    Ucho.Style.Add(HtmlTextWriterStyle.BorderColor, _borderColor);
                    Ucho.Style.Add("border-top-style", "solid");
                    Ucho.Style.Add("border-right-style", "solid");
                    Ucho.Style.Add("border-left-style", "solid");
                }

                else
                {
                    Ucho.Attributes.Add("class", _classUchoSelected);
                    // The hover handlers call jQuery, so the page must load it for hover classes
                    // to work.
                    Ucho.Attributes.Add("onmouseover", "$(this).addClass(\"" + _classUchoSelectedHover + "\");");
                    Ucho.Attributes.Add("onmouseout", "$(this).removeClass(\"" + _classUchoSelectedHover + "\");");
                }

            }
            else
            {
                // Unselected: empties each bound control's DataSourceID so the hidden tab's
                // controls have no data source.
                for (int i = 0; i < _boundedControl.Count(); i++)
                {
                    if (_boundedControl[i] != null)
                        switch (_boundedControl[i].GetType().Name)
                        {
                            case "TDataList":
                            case "DataList":
                                DataList dl = (DataList)_boundedControl[i];
                                if (dl.DataSourceID != "") dl.DataSourceID = "";
                                break;
                            case "Repeater":
                                Repeater rp = (Repeater)_boundedControl[i];
                                if (rp.DataSourceID != "") rp.DataSourceID = "";
                                break;
                            case "TGridViewBulk":
                                TGridViewBulk tgvb = (TGridViewBulk)_boundedControl[i];
                                if (tgvb.DataSourceID != "")
                                {
                                    // Grid sorting is reset with an empty sort expression before
                                    // the source is removed.
                                    tgvb.Sort("", SortDirection.Ascending);
                                    tgvb.DataSourceID = "";
                                }
                                break;
                            case "TGridView":
                                TGridView tgv = (TGridView)_boundedControl[i];
                                if (tgv.DataSourceID != "")
                                {
                                    tgv.Sort("", SortDirection.Ascending);
                                    tgv.DataSourceID = "";
                                }
                                break;
                            case "GridView":
                                GridView gv = (GridView)_boundedControl[i];
                                if (gv.DataSourceID != "")
                                {
                                    gv.Sort("", SortDirection.Ascending);
                                    gv.DataSourceID = "";
                                }
                                break;
                            case "FormView":
                                FormView fv = (FormView)_boundedControl[i];
                                if (fv.DataSourceID != "") fv.DataSourceID = "";
                                break;
                            case "TFormView":
                                TFormView tfv = (TFormView)_boundedControl[i];
                                if (tfv.DataSourceID != "") tfv.DataSourceID = "";
                                break;
                            case "TDropDown":
                                TDropDown ddl = (TDropDown)_boundedControl[i];
                                if (ddl.DataSourceID != "") ddl.DataSourceID = "";
                                break;
                        }
                    if (_boundedControl[i] is ObveRia.Controls.AgendaHodnoceni) {
                        ((_boundedControl[i] as ObveRia.Controls.AgendaHodnoceni)).NavazatNaData(false);
                    }
                }
                Radek.Style.Clear();
                Radek.Style.Add(HtmlTextWriterStyle.Display, "none");
                if (string.IsNullOrEmpty(_classUcho))
                {
                    Ucho.Style.Clear();
                    Ucho.Style.Add(HtmlTextWriterStyle.BackgroundColor, _unselectedColor);
                    // Unselected handles get a full border on all four sides.
                    Ucho.Style.Add("border", "1px solid " + _borderColor);
                }
                else
                {
                    Ucho.Attributes.Add("class", _classUcho);
                    Ucho.Attributes.Add("onmouseover", "$(this).addClass(\"" + _classUchoHover + "\");");
                    Ucho.Attributes.Add("onmouseout", "$(this).removeClass(\"" + _classUchoHover + "\");");
                }
            }
            // Applied in both states and both styling modes, after the mode-specific styles.
            Ucho.Style.Add(HtmlTextWriterStyle.Padding, "4px");
            Ucho.Style.Add(HtmlTextWriterStyle.Height, "20px");
            Ucho.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
            Ucho.Align = "center";
        }

        /// <summary>
        /// Looks only at the direct children of the row's first cell, so the row must have at least
        /// one cell; returns null when no Panel is there.
        /// </summary>
        private Panel findPanel(HtmlTableRow r)
        {
            foreach (Control c in r.Cells[0].Controls)
            {
                if (c is Panel) return (Panel)c;
            }
            return null;
        }
        /// <summary>
        /// Depth-first search by exact type, not subclasses; on a match parent is the match's
        /// direct container and i its index in parent.Controls. For a cell holding [Literal,
        /// Panel[Label, TLinkButton]], the inner call matches at index 1 with parent = Panel, and
        /// the outer call copies that 1 into i.
        /// </summary>
        private Control findSub(Control C, Type T, ref Control parent, ref int i)
        {
            Control o = null;
            i = -1;
            foreach (Control c in C.Controls)
            {
                i = i + 1;
                if (c.GetType() == T)
                {
                    parent = C;
                    return c;
                }
                else
                {
                    int pom = -1;
                    // A fresh index is used for the nested search so the outer loop's counter is
                    // only overwritten when a match is found below.
                    o = findSub(c, T, ref parent, ref pom);
                    if (o != null)
                    {
                        i = pom;
                        return o;
                    }
                }
            }
            return o;
        }
    }
}
