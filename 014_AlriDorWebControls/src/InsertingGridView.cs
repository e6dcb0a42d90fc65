/*
 * Extends the grid with an insert row. A "New" command or the InsertIndex setter sets a flag and
 * requests rebinding; PerformDataBinding then copies a DataView source into a table and splices an
 * empty DataRow in at a computed position, and CreateRow puts the row built for that position into
 * Insert state. An "Insert" command raises RowInserting, copies the insert row's editor values
 * into the ObjectDataSource insert parameters, calls Insert and raises RowInserted, then clears
 * the insert state and rebinds unless a handler keeps edit mode. All state sits in ViewState so it
 * survives postbacks, and editing or deleting a row also resets it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class InsertingGridView : TGridView
    {

        #region Public properties
        [Browsable(true)]
        [DefaultValue("true")]
        [Category("Behavior")]
        public bool AllowInserting
        {
            get
            {
                // An unset value counts as true, so inserting is on until it is explicitly turned
                // off.
                object o = ViewState["_AllowInserting"];
                return ((o == null) || ((bool)o));
            }
            set
            {
                this.ViewState["_AllowInserting"] = value;
            }
        }
        public GridViewInsertRowPosition InsertRowPosition
        {
            get
            {
                // Defaults to Bottom when never set.
                object o = ViewState["_InsertRowPosition"];
                return (o == null) ? GridViewInsertRowPosition.Bottom : (GridViewInsertRowPosition)o;
            }
            set
            {
                ViewState["_InsertRowPosition"] = value;
            }
        }
        #endregion

        #region Protected properties

        /// <summary>
        /// Position of the spliced empty row in the bound data, counted over the whole source
        /// rather than the page; -1 means none.
        /// </summary>
        protected int InsertRowDataSourceIndex
        {
            get
            {
                object o = ViewState["_InsertRowDataSourceIndex"];
                return (o == null) ? -1 : (int)o;
            }
            set
            {
                ViewState["_InsertRowDataSourceIndex"] = value;
            }
        }

        #endregion

        #region Private Properties


        /// <summary>
        /// Set by HandleNew and cleared by Cancel, by a negative InsertIndex or by a finished
        /// insert; PerformDataBinding adds the empty row only while it is true.
        /// </summary>
        private bool _showNewRow
        {
            get
            {
                object o = this.ViewState["_showNewRow"];
                return (o != null && (bool)o);
            }
            set
            {
                this.ViewState["_showNewRow"] = value;
            }
        }

        /// <summary>
        /// Row index of the insert row within the rendered page, recorded by CreateRow; -1 means
        /// none.
        /// </summary>
        private int _insertRowIndex
        {
            get
            {
                object o = this.ViewState["_insertRowIndex"];
                return (o == null) ? -1 : (int)o;
            }
            set
            {
                this.ViewState["_insertRowIndex"] = value;
            }
        }

        #endregion

        #region Externí properties

        /// <summary>
        /// Reading returns the page row of the insert row. Setting a non-negative value runs
        /// HandleNew without validation, which raises NewRowInserting and rebinds unless cancelled;
        /// the value itself only reaches the event args. Setting a negative value just clears the
        /// flag and does not request rebinding.
        /// </summary>
        public int InsertIndex
        {
            get { return _insertRowIndex; }
            set
            {
                if (value >= 0)
                {
                    HandleNew(value, false);
                }
                else
                {
                    _showNewRow = false;
                }
            }
        }

        #endregion

        #region Public (Events) 

        [Category("Action")]
        public event GridViewInsertEventHandler RowInserting
        {
            add
            {
                Events.AddHandler(EventItemInserting, value);
            }
            remove
            {
                Events.RemoveHandler(EventItemInserting, value);
            }
        }

        [Category("Action")]
        public event GridViewInsertedEventHandler RowInserted
        {
            add
            {
                Events.AddHandler(EventItemInserted, value);
            }
            remove
            {
                Events.RemoveHandler(EventItemInserted, value);
            }
        }

        [Category("Action")]
        public event GridViewNewRowInsertingEventHandler NewRowInserting
        {
            add
            {
                Events.AddHandler(EventNewRowInserting, value);
            }
            remove
            {
                Events.RemoveHandler(EventNewRowInserting, value);
            }
        }

        [Category("Action")]
        public event InitNewDataRowEventHandler InitNewDataRow
        {
            add
            {
                Events.AddHandler(EventInitNewDataRow, value);
            }
            remove
            {
                Events.RemoveHandler(EventInitNewDataRow, value);
            }
        }
        #endregion

        #region Events defines
        /// <summary>
        /// Keys into the control's Events list, one per event, so a handler is stored only when it
        /// is attached.
        /// </summary>
        private static readonly object EventItemInserting = new object();
        private static readonly object EventItemInserted = new object();
        private static readonly object EventNewRowInserting = new object();
        private static readonly object EventInitNewDataRow = new object();
        #endregion

        #region Public methods

        protected override void PerformDataBinding(IEnumerable data)
        {
            if (AllowInserting)
            {
                // Only DataView sources are changed; any other enumerable is bound as it is,
                // without an insert row.
                if (_showNewRow && data != null)
                {
                    //When DataSource is of type DataView rows cannot be inserted, so convert DataView to a DataTable
                    if (data is DataView)
                    {
                        // ToTable copies the view into a new table, so the empty row never reaches
                        // the source data.
                        DataTable newDataSource = ((DataView)data).ToTable();
                        if (EditIndex < 0)//Not in new and edit state
                        {
                            switch (InsertRowPosition)
                            {
                                case GridViewInsertRowPosition.Top:
                                    // Top places the row first on the current page, e.g. PageSize
                                    // 10 and PageIndex 2 give 20.
                                    InsertRowDataSourceIndex = PageSize * PageIndex;
                                    break;
                                case GridViewInsertRowPosition.Bottom:
                                    if (this.AllowPaging)
                                    {
                                        // With paging, Bottom takes the last slot of the current
                                        // page, capped at the row count so it can append. PageSize
                                        // 10, PageIndex 2 and 35 rows give min(29, 35) = 29; with
                                        // 25 rows it gives 25, the end of the table.
                                        InsertRowDataSourceIndex = Math.Min((PageIndex + 1) * PageSize - 1, newDataSource.Rows.Count);
                                    }
                                    else
                                    {
                                        InsertRowDataSourceIndex = newDataSource.Rows.Count;
                                    }
                                    break;
                            }
                            DataRow newRow = newDataSource.NewRow();
                            newDataSource.Rows.InsertAt(newRow, InsertRowDataSourceIndex);
                            // InitNewDataRow handlers receive the empty row and can fill default
                            // values before it is bound.
                            InitNewDataRowEventHandler handler = (InitNewDataRowEventHandler)Events[EventInitNewDataRow];
                            if (handler != null)
                                handler(newRow);
                        }
                        data = newDataSource.DefaultView;
                    }
                }
            }
            base.PerformDataBinding(data);
        }

        protected override GridViewRow CreateRow(int rowIndex, int dataSourceIndex, DataControlRowType rowType, DataControlRowState rowState)
        {
            // The base row is built first; only its state and visibility are adjusted here.
            GridViewRow row = base.CreateRow(rowIndex, dataSourceIndex, rowType, rowState);

            // The row built for the spliced data index becomes the insert row, and its page index
            // is saved so HandleInsert can reach its editors through Rows.
            if ((rowType == DataControlRowType.DataRow) && (AllowInserting) && (_showNewRow) && (dataSourceIndex == InsertRowDataSourceIndex))
            {
                _insertRowIndex = rowIndex;
                row.RowState = DataControlRowState.Insert;
            }

            //Se vše přesouvá - zakazuje se poslední řádek stránky
            if (_insertRowIndex < 0 && (rowIndex == this.PageSize - 1))
            {
                // This check runs for every row type while no insert row index is recorded, and
                // hides whichever row lands at page position PageSize - 1.
                row.Visible = false;
            }
            return row;
        }

        protected override void OnRowCommand(GridViewCommandEventArgs e)
        {
            // Base handling runs first, so the standard commands are processed before the
            // insert-specific ones below.
            base.OnRowCommand(e);
            bool causesValidation = false;
            string validationGroup = String.Empty;
            int rowIndex = -1;
            // The row index comes from the command source when possible: the grid itself means the
            // selected row, and a control inside a GridViewRow means that row.
            if (e.CommandSource != null)
            {
                if (e.CommandSource == this)
                    rowIndex = SelectedRowIndex;
                else if (e.CommandSource is Control)
                {
                    if ((e.CommandSource as Control).NamingContainer is GridViewRow)
                        rowIndex = ((e.CommandSource as Control).NamingContainer as GridViewRow).RowIndex;
                }

                // The validation settings are taken from the clicked button, so New and Insert
                // validate only when that button does.
                IButtonControl button = e.CommandSource as IButtonControl;
                if (button != null)
                {
                    causesValidation = button.CausesValidation;
                    validationGroup = button.ValidationGroup;
                }
            }
            // Otherwise the command argument decides the row. An empty argument means the selected
            // row; anything else must parse as an invariant integer, such as the row index
            // GridViewCommandField writes, or Convert throws.
            if (rowIndex == -1)
            {
                if (e.CommandArgument.ToString() == "")
                    rowIndex = this.SelectedRowIndex;
                else
                    rowIndex = Convert.ToInt32(e.CommandArgument, CultureInfo.InvariantCulture);
            }
            switch (e.CommandName)
            {
                case "New":
                    HandleNew(rowIndex, causesValidation);
                    break;
                case "Cancel":
                    // Cancel only clears the new-row flag here; no rebind is requested in this
                    // method.
                    if (_showNewRow)
                    {
                        //Zrušení přidání nového záznamu
                        _showNewRow = false;
                    }
                    break;
                case "Insert":
                    HandleInsert(rowIndex, causesValidation);
                    break;
            }
        }

        protected virtual void HandleNew(int rowIndex, bool causesValidation)
        {
            // Proceeds when validation is not wanted, when there is no page, or when the page is
            // valid.
            if (!causesValidation || (this.Page == null) || this.Page.IsValid)
            {
                if (AllowInserting)
                {
                    GridViewInsertEventArgs insertArgs = new GridViewInsertEventArgs(rowIndex);
                    OnNewRowInserting(insertArgs);
                    if (!insertArgs.Cancel)
                    {
                        _showNewRow = true;
                        // Rebinding makes PerformDataBinding add the empty row.
                        RequiresDataBinding = true;
                    }
                }
            }
        }

        protected virtual void OnNewRowInserting(GridViewInsertEventArgs e)
        {
            GridViewNewRowInsertingEventHandler handler = (GridViewNewRowInsertingEventHandler)Events[EventNewRowInserting];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void InsertRow(int rowIndex, bool causesValidation)
        {
            HandleInsert(rowIndex, causesValidation);
        }

        protected virtual void HandleInsert(int rowIndex, bool causesValidation)
        {
            // The steps run in order: RowInserting may cancel, DoInsert writes the data, and
            // RowInserted may keep the row open.
            if (!causesValidation || (Page == null) || Page.IsValid)
            {
                GridViewInsertEventArgs insertArgs = new GridViewInsertEventArgs(rowIndex);
                OnRowInserting(insertArgs);

                if (insertArgs.Cancel == false)
                {
                    // DoInsert either returns true or throws, so a failed insert surfaces as an
                    // exception rather than as false.
                    if (DoInsert(insertArgs) == true)
                    {
                        GridViewInsertedEventArgs insertedArgs = new GridViewInsertedEventArgs();

                        OnRowInserted(insertedArgs);
                        if (insertedArgs.KeepInEditMode == false)
                        {
                            // All four values are reset together; leaving any of them set would
                            // make the next binding or CreateRow treat a row as the insert row
                            // again.
                            EditIndex = -1;
                            _insertRowIndex = -1;
                            InsertRowDataSourceIndex = -1;
                            _showNewRow = false;
                            RequiresDataBinding = true;
                        }
                    }
                }
            }
        }

        protected bool DoInsert(GridViewInsertEventArgs e)
        {
            //Nastavuju pouze pro ObjectDataSource - to pro SqlDataSource je generikce
            if (!(this.DataSourceObject is ObjectDataSource)) throw new Exception("InsertingGridView pracuje pouze s DataSource typu ObjectDataSource!");
            if (!e.Cancel && this.DataSourceObject is ObjectDataSource)
            {
                ObjectDataSource ods = (ObjectDataSource)this.DataSourceObject;
                // e.RowIndex is a page row index, normally the insert row recorded by CreateRow.
                GridViewRow r = this.Rows[e.RowIndex];
                bool parameterEstablished = false;
                bool parameterFound = false;
                // Each insert parameter is filled from the insert row. The value goes into
                // DefaultValue, which a plain Parameter yields when ods.Insert evaluates it.
                foreach (Parameter p in ods.InsertParameters)
                {
                    parameterFound = false;
                    parameterEstablished = false;

                    // Comparing the exact type name skips every subclass, such as ControlParameter
                    // or SessionParameter, which supply their own values.
                    if (p.GetType().Name != "Parameter") { continue; }//s timto neni co delat, tady jen nejsou parametry

                    if (p.Direction == ParameterDirection.Output) { continue; }//parametr nenaplnuji

                    // A cell matches by BoundField.DataField or, for other fields, by
                    // SortExpression; command columns and cells without a field are skipped. The
                    // first matching cell ends the scan.
                    foreach (DataControlFieldCell c in r.Cells)
                    {
                        if (c.ContainingField == null) { continue; }

                        if (c.ContainingField is CommandField) { continue; }

                        if (c.ContainingField is BoundField)
                        {
                            if (p.Name == ((BoundField)c.ContainingField).DataField)
                            {
                                parameterFound = true;
                            }
                        }
                        else
                        {
                            if (c.ContainingField != null)
                            {
                                if (p.Name == c.ContainingField.SortExpression)
                                {
                                    parameterFound = true;
                                }
                            }
                        }

                        if (parameterFound)
                        {
                            // The first child of a known editor type supplies the value; other
                            // controls, such as labels, are passed over.
                            foreach (Control ctrl in c.Controls)
                            {
                                if (ctrl is TextBox)
                                {
                                    parameterEstablished = true;
                                    p.DefaultValue = ((TextBox)ctrl).Text;
                                    break;
                                }
                                if (ctrl is TRadDatePicker)
                                {
                                    parameterEstablished = true;
                                    DateTime? txt = (ctrl as TRadDatePicker).SelectedDate;
                                    // Dates go out as two-digit day, two-digit month and
                                    // four-digit year separated by dots, and an empty selection
                                    // goes out as an empty string.
                                    if (txt.HasValue) p.DefaultValue = string.Format("{0:dd.MM.yyyy}", txt);
                                    else p.DefaultValue = "";
                                    break;
                                }
                                if (ctrl is HiddenField)
                                {
                                    parameterEstablished = true;
                                    p.DefaultValue = ((HiddenField)ctrl).Value;
                                    break;
                                }
                                if (ctrl is CheckBox)
                                {
                                    parameterEstablished = true;
                                    p.DefaultValue = ((CheckBox)ctrl).Text; //Nestandartni napinani pro boolean - tenhle parametr se podle defaultValue neplni - vytvářím pak si ho v Pro+ v metodě
                                    break;
                                }
                                if (ctrl is DropDownList)
                                {
                                    parameterEstablished = true;
                                    p.DefaultValue = ((DropDownList)ctrl).Text;
                                    break;
                                }
                                if (ctrl is ListBox)
                                {
                                    parameterEstablished = true;
                                    p.DefaultValue = ((ListBox)ctrl).Text;
                                    break;
                                }
                                if (ctrl is System.Web.UI.WebControls.Calendar)
                                {
                                    parameterEstablished = true;
                                    // Uses the current culture's short date format, unlike the
                                    // fixed format used for the date picker above.
                                    p.DefaultValue = ((System.Web.UI.WebControls.Calendar)ctrl).SelectedDate.ToShortDateString();
                                    break;
                                }
                                if (ctrl is TCheckBoxList)
                                {
                                    parameterEstablished = true;
                                    p.DefaultValue = ((TCheckBoxList)ctrl).SelectedValues;
                                    break;
                                }
                            }
                            // A matched cell with no supported editor is an error, as is a
                            // parameter with no matching cell at all.
                            if (!parameterEstablished)
                            {
                                throw new Exception("Nenalezen Control pro InsertParameter " + p.Name + " v metodě DoInsert");
                            }
                            break;
                        }
                    }
                    if (!parameterFound)
                    {
                        throw new Exception("Nevím čím mám naplnit InsertParameters[" + p.Name + "]");
                    }
                }
                // Runs the data source insert with the parameter values just set.
                ods.Insert();
            }
            return true;
        }

        protected virtual void OnRowInserting(GridViewInsertEventArgs e)
        {
            // Handlers may set Cancel to stop the insert before DoInsert runs.
            GridViewInsertEventHandler handler = (GridViewInsertEventHandler)Events[EventItemInserting];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnRowInserted(GridViewInsertedEventArgs e)
        {
            // Handlers may set KeepInEditMode to keep the insert row open.
            GridViewInsertedEventHandler handler = (GridViewInsertedEventHandler)Events[EventItemInserted];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        //Ukonceni editace pri mazani

        protected override void OnRowDeleting(GridViewDeleteEventArgs e)
        {
            base.OnRowDeleting(e);
            // Unless the delete is cancelled, any edit row is closed and the grid rebinds.
            if (!e.Cancel)
            {
                EditIndex = -1;
                RequiresDataBinding = true;
            }

        }

        protected override void OnRowEditing(GridViewEditEventArgs e)
        {
            base.OnRowEditing(e);
            if (!e.Cancel)
            {
                EditIndex = e.NewEditIndex;
                //Kdyz se edituje nad insertovanym radkem, pak je rovny kdyz se edituje pod newRow
                // - pro vizualizaci
                if (AllowInserting && InsertRowDataSourceIndex >= 0 && _insertRowIndex < e.NewEditIndex)
                {
                    // Rows below the insert row move up by one once the empty row is gone, e.g.
                    // with the insert row at 2, editing row 5 becomes EditIndex 4.
                    EditIndex--;
                    RequiresDataBinding = true;
                }
                // The insert positions are cleared, and PerformDataBinding adds no empty row while
                // EditIndex is set, so editing replaces the insert row.
                InsertRowDataSourceIndex = -1;
                _insertRowIndex = -1;
            }

        }

        #endregion
    }
}
