/*
 * Extends TGridView with bulk saving of edited rows. On the first bound data row it copies that
 * row's source DataTable, replaces apostrophes in every string cell with a placeholder, and keeps
 * the copy in ViewState under a per-grid key. A later BulkUpdate call reloads that snapshot and
 * finds each grid row's original record by its data keys. It then reads the editor controls in the
 * chosen cells and compares their values with the original column mapped through DataFields; any
 * row with a difference goes to UpdateRow. DataFields must list one data source column per grid
 * column, and _columnIndex, set by the BulkUpdate overloads, selects which cells are compared.
 */
using AjaxControlToolkit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    public class TGridViewBulk : TGridView
    {
        /// <summary>
        /// Snapshot of the original values: filled during binding and reloaded from ViewState on
        /// postback.
        /// </summary>
        private DataTable _originalDataTable;
        private string originalValuesDataTableKey
        {
            get
            {
                // Built from ClientID so that several grids on one page keep separate snapshots.
                return $"tgbv_origValues_{this.ClientID}";
            }
        }
        /// <summary>
        /// Ensures only one snapshot per binding pass; Update clears it so the next DataBind copies
        /// fresh data.
        /// </summary>
        private bool _tableCopied = false;
        private bool _onlyVisible = true;
        /// <summary>
        /// Cell indexes to compare, or null for every cell; it keeps whatever the last BulkUpdate
        /// call set, and IsTableModified uses it too.
        /// </summary>
        private int[] _columnIndex = null;
        private string[] templateControlsID = null;
        private List<BulkTemplateControl> _templateControls = new List<BulkTemplateControl>();
        private string[] dataFields = null;
        readonly string[] emptyDataFields = new string[0];
        private List<long> updatedRows = new List<long>();

        public TGridViewBulk() : base()
        {
        }

        [DefaultValue(""),Category("Bulk")]
        [Description("Obsahuje seznam názvů sloupců v datovém zdroji v pořadí sloupců v této tabulce."),
        TypeConverter(typeof(StringArrayConverter))]
        public string[] DataFields
        {
            // Returns a shared empty array when unset, so the getter never yields null.
            get { if (dataFields != null) { return dataFields; } else { return emptyDataFields; } }
            set { dataFields = value; }
        }

        [DefaultValue(""),Category("Bulk")]
        [Description("Obsahuje seznam názvů Controů, jejihž změna hodnoty způsobí update řádku. (nebo null)")]
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] TeplateControls
        {
            // An unset list means every supported control counts. An assigned empty array means
            // none does, because the filter in _findTemplateControls reads the field, not this
            // getter.
            get { if (templateControlsID != null) { return templateControlsID; } else { return new string[0]; } }
            set { templateControlsID = value; }
        }

        [DefaultValue(true),Category("Bulk")]
        [Description("Indikuje zda Update řádku vyvolá i změna neviditelného TemplateControl")]
        public bool OnlyVisibledControls
        {
            get { return _onlyVisible; }
            set { _onlyVisible = value; }
        }

        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);

            // DataFields must be assigned before binding and must have exactly one entry per grid
            // column; this check runs for every row, header and footer included.
            if (Columns.Count != dataFields.Count())
                throw new NotSupportedException(
                    $"Počet hodnot vlastnosti {ID}.DataFields[{dataFields.Count()}] se neshoduje s počtem sloupců v {ID}.Columns[{Columns.Count}].");

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                if (!_tableCopied)
                {
                    // The data item must be a DataRowView. The whole source table is copied once,
                    // from the first data row, not row by row.
                    _originalDataTable = ((DataRowView)e.Row.DataItem).Row.Table.Copy();
                    // Escaping the copy makes its stored strings comparable with the escaped
                    // control values in _isRowModified.
                    upravTabulku(ref _originalDataTable);
                    this.ViewState[originalValuesDataTableKey] = _originalDataTable;
                    _tableCopied = true;
                }

            }
        }

        [Description("Provede update na všech řádcích tabulky, které byly změněny při editaci alespoň v jednom sloupci."), Category("Misc")]
        public void BulkUpdate()
        {
            _columnIndex = null;
            Update(false);
        }

        [Description("Provede update na všech řádcích tabulky, které byly změněny při editaci alespoň v jednom sloupci. Na konci provede Databind."), Category("Misc")]
        public void BulkUpdate(bool PerformDataBind)
        {
            _columnIndex = null;
            Update(PerformDataBind);
        }

        [Description("Provede update na všech řádcích tabulky, které byly změněny při editaci v určených sloupcích."), Category("Misc")]
        public void BulkUpdate(params int[] ColumnIndex)
        {
            BulkUpdate(false, ColumnIndex);
        }

        [Description("Provede update na všech řádcích tabulky, které byly změněny při editaci v určených sloupcích. Na konci provede Databind."), Category("Misc")]
        public void BulkUpdate(bool PerformDataBind, params int[] ColumnIndex)
        {
            _columnIndex = ColumnIndex;
            Update(PerformDataBind);
        }

        [Description("Provede update na všech řádcích tabulky, které byly změněny při editaci."), Category("Misc")]
        public void BulkUpdate(params string[] ColumnNames)
        {
            BulkUpdate(false, ColumnNames);
        }

        [Description("Provede update na všech řádcích tabulky které byly změněny při editaci v určených sloupcích. Na konci provede Databind."), Category("Misc")]
        public void BulkUpdate(bool PerformDataBind, params string[] ColumnNames)
        {
            int _index = 0;
            // Every name is mapped to its grid column index before anything is updated, so one
            // unknown name throws NotSupportedException and no row is saved.
            _columnIndex = new int[ColumnNames.Count()];
            foreach (string cName in ColumnNames)
            {
                _columnIndex[_index] = GetColumnDataFieldIndex(cName);
                _index++;
            }

            Update(PerformDataBind);
        }

        [Description("Vrátí index sloupce tabulky, který je svázaný se zadaným slouopcem v datovém zdroji."), Category("Misc")]
        public int GetColumnDataFieldIndex(string ColumnName)
        {
            // The Contains check guarantees the scan below stops at the first match; e.g.
            // DataFields {"Id","Name"} and "Name" give 1.
            if (dataFields.Contains(ColumnName))
            {
                int result = 0;
                while (ColumnName != dataFields[result] || result > dataFields.Count()) result++;

                return result;
            }
            else throw new NotSupportedException($"Vlastnost {ID}.DataFields neobsahuje název databázového sloupce '{ColumnName}'");

        }

        [Description("Vrátí jméno slouopce v datovém zdroji, který je svázaný se zadaným sloupcem v tabulce."), Category("Misc")]
        public string GetColumnDataFieldName(int ColumnIndex)
        {
            if (ColumnIndex < dataFields.Count())
                return dataFields[ColumnIndex];
            else
                throw new NotSupportedException($"Parametr funkce {ID}.GetColumnDataFieldName({ColumnIndex}) je větší než množství hodnot vlastnosti {ID}.DataFields[{dataFields.Count()}]");
        }

        [Description("Indikuje zda byla v tabulce provedena změna"), Category("Misc")]
        public bool IsTableModified()
        {
            bool result = false;
            // Stops at the first modified row. Only the cells selected by the last BulkUpdate call
            // are compared, or all cells if none was made.
            foreach (GridViewRow gr in Rows)
            {
                if (_isRowModified(gr))
                {
                    return true; // stačí jeden
                };
            };
            return result;
        }

        private void Update(bool PerformDataBind)
        {
            // A disabled grid saves nothing and shows no notification.
            if (IsEnabled)
            {
                _originalDataTable = (DataTable)ViewState[originalValuesDataTableKey];

                // Makes the key filter below case-sensitive for Update, so a key that differs only
                // in case does not match another record.
                if (_originalDataTable != null)
                    _originalDataTable.CaseSensitive = true;

                bool isModified = false;
                foreach (GridViewRow gr in Rows)
                {
                    if(_isRowModified(gr))
                    {
                        // The true argument is UpdateRow's causesValidation, so validation is
                        // requested before each row is updated.
                        UpdateRow(gr.RowIndex, true);
                        isModified = true;
                    }
                }
                // Cleared so that the DataBind below, or any later one, takes a new snapshot of
                // the saved data.
                _tableCopied = false;
                if (PerformDataBind)
                    DataBind();


                // The notification is shown only if at least one row was passed to UpdateRow.
                if (isModified)
                {
                    MessageBox.NotifikaceInfoUlozeni();
                }
            }
        }
        private bool _isRowModified(GridViewRow r)
        {
            string m_NewValue;
            string WhereExpression = "";

            // The snapshot is loaded lazily when IsTableModified runs without a preceding Update;
            // without a snapshot no row counts as modified.
            if (_originalDataTable == null)
            {
                _originalDataTable = (DataTable)ViewState[originalValuesDataTableKey];
                if (_originalDataTable == null)
                    return false;
            }
            ;
            foreach (string keyname in DataKeyNames)
            {
                // DataKeys covers only the current page, so the absolute item index is rebased;
                // e.g. PageSize 10, PageIndex 2 and DataItemIndex 23 give key slot 3.
                Object keyval = DataKeys[r.DataItemIndex - PageSize * PageIndex].Values[keyname];
                switch (keyval.GetType().Name)
                {
                    // For string key columns, a null key also matches empty or blank originals,
                    // because upravTabulku turned null string cells into empty strings.
                    case "DBNull":
                        if (_originalDataTable.Columns[keyname].DataType.Name == "String")
                            WhereExpression = WhereExpression + "( " + keyname + " IS NULL OR TRIM(" + keyname + ") = '' ) AND ";
                        else
                            WhereExpression = WhereExpression + keyname + " IS NULL AND ";
                        break;
                    case "String":
                        // String keys are escaped the same way as the snapshot cells, so a key
                        // containing an apostrophe still matches its escaped original.
                        WhereExpression = WhereExpression + keyname + " = '" + EscapeLikeValue(keyval.ToString()) + "' AND ";
                        break;
					case "DateTime":
						WhereExpression = WhereExpression + keyname + " = '" + keyval.ToString() + "' AND ";
						break;
					default:
                        WhereExpression = WhereExpression + keyname + " = " + keyval.ToString() + " AND ";
                        break;
                };
            }
            // Drops the trailing " AND " (five characters); e.g. "Id = 5 AND " becomes "Id = 5".
            // At least one DataKeyNames entry is required, otherwise the length is negative and
            // Substring throws.
            WhereExpression = WhereExpression.Substring(0, WhereExpression.Length - 5);
            DataRow[] _row = _originalDataTable.Select(WhereExpression);

            if (_row.Length == 0)
                return false;  // Vybraný řádek nebyl nalezen v datasourcu

            // If the keys select several records, only the first one is used.
            DataRow mRow = _row[0];

            // The list is a shared field, so it is rebuilt for each row.
            _templateControls.Clear();
            _findControls(r);


            foreach (BulkTemplateControl bc in _templateControls)
            {
                m_NewValue = "";

                // These type names must match the list in _findTemplateControls; a collected type
                // without a case here would compare an empty string.
                switch (bc.TempControl.GetType().Name)
                {
                    case "TextBox":
                        m_NewValue = EscapeLikeValue(((TextBox)bc.TempControl).Text);
                        break;
                    case "TTextBox":
                        m_NewValue = EscapeLikeValue(((TTextBox)bc.TempControl).Text);
                        break;
                    case "ListBox":
                        m_NewValue = EscapeLikeValue(((ListBox)bc.TempControl).Text);
                        break;
                    case "TDropDown":
                        m_NewValue = EscapeLikeValue(((TDropDown)bc.TempControl).SelectedValue);
                        break;
                    case "TRadioButtonList":
                        m_NewValue = EscapeLikeValue(((TRadioButtonList)bc.TempControl).SelectedValue);
                        break;
                    case "CalendarExtender":
                        m_NewValue = ((CalendarExtender)bc.TempControl).SelectedDate.ToString();
                        break;
                    case "ComboBox":
                        m_NewValue = ((ComboBox)bc.TempControl).SelectedItem.Text.ToString();
                        break;
                    case "EditLabel":
                        m_NewValue = EscapeLikeValue(((EditLabel)bc.TempControl).Text);
                        break;
                    case "DateControl":
                        m_NewValue = EscapeLikeValue(((DateControl)bc.TempControl).SelectedDateTime.ToString());
                        break;
                    case "HodnAtribPM":
                        m_NewValue = EscapeLikeValue(((HodnAtribPM)bc.TempControl).Hodnota_text);
                        break;
                    case "CheckBox":
                        // Booleans compare as "True" or "False", the same text a bool column
                        // produces through ToString.
                        m_NewValue = EscapeLikeValue(((CheckBox)bc.TempControl).Checked.ToString());
                        break;
                    case "TCheckBox":
                        m_NewValue = EscapeLikeValue(((TCheckBox)bc.TempControl).Checked.ToString());
                        break;
                    case "TRadDatePicker":
                        m_NewValue = EscapeLikeValue(((TRadDatePicker)bc.TempControl).SelectedDate.ToString());
                        break;
					case "RadDatePicker":
						m_NewValue = EscapeLikeValue(((RadDatePicker)bc.TempControl).SelectedDate.ToString());
						break;
					default:
                        break;
                };

                // Both sides are trimmed and compared case-sensitively as strings. bc.TabIndex is
                // the cell index, mapped to the data source column through dataFields, and the
                // first difference returns true.
                if (!m_NewValue.Trim().Equals(mRow[dataFields[bc.TabIndex]].ToString().Trim()))
                    return true; // Hodnota zadaná do Template control je rozdílná od hodnoty v DataTable
            }
            return false;  // nenalezena žádná rozdílná hodnota
        }

        private void _findControls(GridViewRow r)
        {
            int index = 0;
            foreach (Control cell in r.Cells)
            {
                // With _columnIndex null every cell is searched; e.g. BulkUpdate(1, 3) searches
                // only cells 1 and 3.
                if (_columnIndex == null) // všechny sloupce
                    _findTemplateControls(cell, index);
                else
                    if (_columnIndex.Contains(index))
                    _findTemplateControls(cell, index);
                index++;
            };
        }

        private string EscapeLikeValue(string value)
        {
            // Replaces each apostrophe with a fixed placeholder token and copies every other
            // character unchanged. Both snapshot strings and control values pass through it, so
            // they stay comparable.
            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case '\'':
                        sb.Append("%apostrof%");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private void upravTabulku(ref DataTable DT)
        {
            // Rewrites every string cell in place; DBNull cells become empty strings because
            // DBNull's ToString is empty.
            for (int i = 0; i < DT.Rows.Count; i++)
                for (int j = 0; j < DT.Columns.Count; j++)
                    if (DT.Columns[j].DataType.Name == "String")
                        DT.Rows[i][j] = this.EscapeLikeValue(DT.Rows[i][j].ToString());
        }


        private void _findTemplateControls(Control cont, int Tab_Index)
        {
            foreach (Control c in cont.Controls)
            {
                // A hidden control and all its children are skipped unless OnlyVisibledControls is
                // false.
                if (c.Visible || !_onlyVisible) // OnlyVisibleControls
                {
                    // Matching uses the exact runtime type name, so a subclass with a different
                    // name is not collected even when its base type is listed.
                    if (c.GetType().Name == "TextBox" || c.GetType().Name == "TTextBox"
                        || c.GetType().Name == "ListBox" || c.GetType().Name == "TDropDown"
                        || c.GetType().Name == "TRadioButtonList" || c.GetType().Name == "CalendarExtender"
                        || c.GetType().Name == "ComboBox" || c.GetType().Name == "EditLabel"
                        || c.GetType().Name == "DateControl" || c.GetType().Name == "HodnAtribPM" || c.GetType().Name == "CheckBox" || c.GetType().Name == "TCheckBox" || c.GetType().Name == "TRadDatePicker"
                        || c.GetType().Name == "RadDatePicker")
                    {
                        if (templateControlsID == null || (templateControlsID != null && templateControlsID.Contains(c.ID)))
                            _templateControls.Add(new BulkTemplateControl(c, Tab_Index));
                    }

                    // The recursion keeps the index of the top-level cell, so nested controls are
                    // compared against that cell's column.
                    if (c.HasControls()) _findTemplateControls(c, Tab_Index);
                }
            }
        }
    }

    /// <summary>
    /// Pairs an editor control with the index of the grid cell it was found in. TabIndex holds that
    /// cell index, not a tab order, and the parameterless constructor sets it to -1, meaning no
    /// cell.
    /// </summary>
    public class BulkTemplateControl
    {
        private Control _tempControl;
        private int _tabIndex;

        public BulkTemplateControl() : this(null, -1) { }

        public BulkTemplateControl(Control TemplateControl, int TabIndex)
        {
            _tempControl = TemplateControl;
            _tabIndex = TabIndex;
        }

        public Control TempControl { get => _tempControl; set => _tempControl = value; }
        public int TabIndex { get => _tabIndex; set => _tabIndex = value; }
    }
}
