/*
 * Lets an operator pick a user and an item group, then shows and edits that user's read and write
 * rights on each item in a grid. Choosing a user reloads the connector name and the group list.
 * Choosing a group rebinds the grid from CyviLor_Data. Each checkbox change is written at once
 * with CheckStateSave, which deletes and re-inserts one webapi_permissions row. Checkboxes drawn
 * in the Read and Write column headers set a whole column at once and show whether its cells
 * agree. Three flags stop these paths from re-entering each other: _multipleCheck,
 * _headerClickForced and _loadingData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AlriDor.Data;
using AlriDor.PriveNor;

namespace ASSeanceManager
{
    public partial class CyviLor_Permissions : Form
    {
        /// <summary>
        /// Header checkboxes for the Read (grid column 1) and Write (grid column 2) columns. They
        /// are created in Form1_Load and placed over the header cells as child controls of the
        /// grid.
        /// </summary>
        private CheckBox cbxRead;
        private CheckBox cbxWrite;

        /// <summary>
        /// True while a header checkbox is setting a whole column, so CellValueChanged does not
        /// save each cell a second time.
        /// </summary>
        private bool _multipleCheck;
        /// <summary>
        /// Set before the header checkbox state is changed in code, so the header CheckStateChanged
        /// handlers skip the bulk column update. Those handlers reset it to false each time they
        /// run.
        /// </summary>
        private bool _headerClickForced;
        /// <summary>
        /// True while DGV_Permission_DataBind fills the grid. Values written into cells then are
        /// not saved back to the database.
        /// </summary>
        private bool _loadingData;

        public CyviLor_Permissions()
        {
            InitializeComponent();
        }

        private void Initialize()
        {
            // When the check fails, InitData and SetUsers are skipped, so the user list stays
            // empty and nothing else can be loaded.
            if (!CyviLor_Data.ExistWebapiItems())
            {
                MessageBox.Show("Z důvodu chybějící databázové struktury je potřeba spustit úpravu databáze v aplikaci PeltaTix.", "Chyba dat");
                return;
            }
            CyviLor_Data.InitData();

            SetUsers();
        }

        private void SetUsers()
        {
            List<string> users = CyviLor_Data.GetUsers();
            if (users.Count <= 0)
                return;

            CBUsers.Items.AddRange(users.ToArray());
        }

        private void SetItemGroups(string aUsername)
        {
            // The list is cleared before the early return, so a user with no groups ends up with
            // an empty list and not the previous user's groups.
            LBItemsGroup.Items.Clear();

            List<string> itemGroups = CyviLor_Data.GetItemGroups(aUsername);
            if (itemGroups.Count <= 0)
                return;

            LBItemsGroup.Items.AddRange(itemGroups.ToArray());
        }


        private void Form1_Load(object sender, EventArgs e)
        {
            Initialize();

            // Runs after Initialize. The header cells must already be laid out for
            // HeaderCheckboxPosition to find them.
            cbxRead = HeaderCheckbox(DGV_Permission, 1);
            cbxWrite = HeaderCheckbox(DGV_Permission, 2);

            cbxRead.CheckStateChanged += CbxRead_CheckStateChanged;
            cbxWrite.CheckStateChanged += CbxWrite_CheckStateChanged;
        }


        /// <summary>
        /// Swaps the cell type itself. Allowed cells get a fresh checkbox cell, which holds no
        /// value until SetCheckedCell sets it. Other cells become read-only blank text cells. Every
        /// later loop skips these text cells by testing the cell type.
        /// </summary>
        private void SetVisibleCell(DataGridView aDataGridView, int aRow, int aCol, bool aVisible)
        {
            if (aVisible == true)
            {
                DGV_Permission.Rows[aRow].Cells[aCol] = new DataGridViewCheckBoxCell();
            }
            else
            {
                DGV_Permission.Rows[aRow].Cells[aCol] = new DataGridViewTextBoxCell();
                DGV_Permission.Rows[aRow].Cells[aCol].Value = "";
                DGV_Permission.Rows[aRow].Cells[aCol].ReadOnly = true;
            }
        }

        private void SetCheckedCell(DataGridView aDataGridView, int aRow, int aCol, bool aChecked)
        {
            // Only checkbox cells take the value, so a blank text cell left by SetVisibleCell is
            // left alone.
            var cell = DGV_Permission[aCol, aRow];
            if (cell.GetType() == typeof(DataGridViewCheckBoxCell))
            {
                cell.Value = aChecked;
            }
        }

        private void CbxRead_CheckStateChanged(object sender, EventArgs e)
        {
            // Indeterminate is only set by CellValueChanged when a column is mixed, so it never
            // starts a bulk update. A state change made in code under _headerClickForced is
            // ignored as well.
            if (cbxRead.CheckState != CheckState.Indeterminate && !_headerClickForced)
            {
                Cursor.Current = Cursors.WaitCursor;
                _multipleCheck = true;

                for (int i = 0; i < DGV_Permission.RowCount; i++)
                {
                    // Items without read access have a text cell here and are neither changed nor
                    // saved.
                    if (DGV_Permission[1, i].GetType() == typeof(DataGridViewCheckBoxCell))
                    {
                        DGV_Permission[1, i].Value = cbxRead.Checked;
                        // The save is made directly, because _multipleCheck makes CellValueChanged
                        // skip its own save.
                        CheckStateSave(i, 1, cbxRead.Checked);
                    }
                }

                DGV_Permission.EndEdit();
                _multipleCheck = false;

                // Turning ThreeState off means a user click toggles only between checked and
                // unchecked after a mixed state was shown.
                cbxRead.ThreeState = false;
                Cursor.Current = Cursors.Default;
            }

            _headerClickForced = false;
        }

        /// <summary>
        /// Same as the Read handler, but for grid column 2. Each write cell is saved through
        /// CheckStateSave.
        /// </summary>
        private void CbxWrite_CheckStateChanged(object sender, EventArgs e)
        {
            if (cbxWrite.CheckState != CheckState.Indeterminate && !_headerClickForced)
            {
                Cursor.Current = Cursors.WaitCursor;
                _multipleCheck = true;

                for (int i = 0; i < DGV_Permission.RowCount; i++)
                {
                    if (DGV_Permission[2, i].GetType() == typeof(DataGridViewCheckBoxCell))
                    {
                        DGV_Permission[2, i].Value = cbxWrite.Checked;
                        CheckStateSave(i, 2, cbxWrite.Checked);
                    }
                }

                DGV_Permission.EndEdit();
                _multipleCheck = false;
                cbxWrite.ThreeState = false;

                Cursor.Current = Cursors.Default;
            }

            _headerClickForced = false;
        }

        private CheckBox HeaderCheckbox(DataGridView aDataGridView, int aHeaderCellIndex)
        {
            var cb = new CheckBox();
            cb.Size = new Size(15, 15);
            cb.BackColor = Color.Transparent;

            aDataGridView.Controls.Add(cb);
            HeaderCheckboxPosition(aDataGridView, cb, aHeaderCellIndex);

            return cb;
        }

        private void HeaderCheckboxPosition(DataGridView aDataGridView, CheckBox aCheckBox, int aHeaderCellIndex)
        {
            Rectangle rect = DGV_Permission.GetCellDisplayRectangle(aHeaderCellIndex, -1, true);
            // Centres the 15x15 box in the header cell. For example, a header at Left 200, Top 0,
            // Width 60 and Height 24 puts the box at (223, 6).
            aCheckBox.Location = new Point(rect.Left + rect.Width / 2 - 7, rect.Top + rect.Height / 2 - 6);
        }


        private void DGV_Permission_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Commits a checkbox click at once, so CellValueChanged fires on the click and not
            // only when the cell loses focus.
            DGV_Permission.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void DGV_Permission_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Row -1 is the header row. Bulk updates are skipped here because the header handlers
            // save and set the header state themselves.
            if (e.RowIndex != -1 && !_multipleCheck)
            {
                var currentCell = DGV_Permission[e.ColumnIndex, e.RowIndex];
                if (currentCell.GetType() == typeof(DataGridViewCheckBoxCell) && !_multipleCheck)
                {
                    Cursor.Current = Cursors.WaitCursor;

                    if (_loadingData == false)
                    {
                        CheckStateSave(e.RowIndex, e.ColumnIndex, (bool)currentCell.Value);
                    }

                    Cursor.Current = Cursors.Default;
                }

                // Scans the edited column's checkbox cells and compares each one to the first
                // row's value. Blank text cells are not counted. A mismatch turns the matching
                // header checkbox three-state and Indeterminate, then stops the scan.
                bool headerValue = false;
                bool headerValueFound = false;
                for (int i = 0; i < DGV_Permission.Rows.Count; i++)
                {
                    DataGridViewCell cell = DGV_Permission.Rows[i].Cells[e.ColumnIndex];

                    if (cell.GetType() != typeof(DataGridViewTextBoxCell))
                    {
                        headerValueFound = cell != null && cell.Value != null && (bool)cell.Value;
                        if (i == 0)
                        {
                            headerValue = headerValueFound;
                        }
                        else
                        {
                            if (headerValue != headerValueFound)
                            {
                                if (e.ColumnIndex == 1)
                                {
                                    cbxRead.ThreeState = true;
                                    cbxRead.CheckState = CheckState.Indeterminate;
                                    break;
                                }
                                else if (e.ColumnIndex == 2)
                                {
                                    cbxWrite.ThreeState = true;
                                    cbxWrite.CheckState = CheckState.Indeterminate;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // Reached with equal values when the scan ended without a mismatch. The header is
                // then synced to the shared value, and _headerClickForced stops this from starting
                // a bulk update.
                if (headerValue == headerValueFound)
                {
                    if (e.ColumnIndex == 1)
                    {
                        _headerClickForced = true;
                        cbxRead.CheckState = CheckState.Unchecked;
                        cbxRead.ThreeState = false;

                        // The flag is set again because the CheckState change above may already
                        // have run the handler, which reset it to false.
                        _headerClickForced = true;
                        cbxRead.Checked = headerValueFound;
                        _headerClickForced = false;
                    }
                    else if (e.ColumnIndex == 2)
                    {
                        _headerClickForced = true;
                        cbxWrite.CheckState = CheckState.Unchecked;
                        cbxWrite.ThreeState = false;

                        _headerClickForced = true;
                        cbxWrite.Checked = headerValueFound;
                        _headerClickForced = false;
                    }
                }
            }
        }

        private void InputSetting_SelectedIndexChanged(object sender, EventArgs e)
        {
            string username = CBUsers.SelectedItem?.ToString();
            string itemGroup = LBItemsGroup.SelectedItem?.ToString();

            // Binds only when both a user and a group are selected. Until then the grid keeps what
            // it last showed.
            if (username != null && itemGroup != null)
            {
                DGV_Permission_DataBind(username, itemGroup);
            }
        }

        private void CBUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            string username = CBUsers.SelectedItem?.ToString();
            string itemGroup = LBItemsGroup.SelectedItem?.ToString();

            try
            {
                // The label is cleared first so a failed lookup, whose exception is ignored, does
                // not leave the previous user's connector name on screen.
                LBConnector.Text = "";

                Connectors connectors = new Connectors();
                string connector = connectors.GetConnector(username);

                LBConnector.Text = connectors.GetName(connector);
            }
            catch { }

            SetItemGroups(username);

            // Tries to keep the same group selected for the new user. Setting the index fires
            // InputSetting_SelectedIndexChanged, which rebinds the grid. If the group is missing,
            // the grid is emptied.
            LBItemsGroup.SelectedIndex = LBItemsGroup.FindStringExact(itemGroup);
            if (LBItemsGroup.SelectedIndex == -1)
            {
                DGV_Permission.Rows.Clear();
            }
        }

        private void DGV_Permission_DataBind(string aUser, string aItemGroup)
        {
            // Adding rows and swapping cells below raises CellValueChanged. This flag stops those
            // changes from being saved, though the header sync still runs.
            _loadingData = true;

            DataTable itemsPermission = CyviLor_Data.GetItemsPermission(aUser, aItemGroup);
            DGV_Permission.Rows.Clear();

            for (int rowIndex = 0; rowIndex < itemsPermission.Rows.Count; rowIndex++)
            {
                DataRow row = itemsPermission.Rows[rowIndex];

                int id = (int)row["Id"];
                string item = row["Item"].ToString();
                string permissionSet = row["PermissionSet"].ToString();
                bool readAllowed = (bool) row["ReadAllowed"];
                bool writeAllowed = (bool)row["WriteAllowed"];
                bool readPermssion = (bool)row["ReadPermission"];
                bool writePermission = (bool)row["WritePermission"];

                // The value order follows the grid columns: Item, Read, Write, the hidden Id
                // (column 3) and the hidden PermissionSet (column 4). CheckStateSave reads the
                // last two by index.
                DGV_Permission.Rows.Add(new Object[] { item, readPermssion, writePermission, id, permissionSet });

                SetVisibleCell(DGV_Permission, rowIndex, 1, readAllowed);
                SetVisibleCell(DGV_Permission, rowIndex, 2, writeAllowed);

                // Values are set again after SetVisibleCell, because the new checkbox cells
                // replaced the ones that held the values from Rows.Add.
                SetCheckedCell(DGV_Permission, rowIndex, 1, readPermssion);
                SetCheckedCell(DGV_Permission, rowIndex, 2, writePermission);
            }

            _loadingData = false;

            _headerClickForced = false;
            // The header boxes are placed again after the rebind, since the header cells may have
            // moved or changed size.
            HeaderCheckboxPosition(DGV_Permission, cbxRead, 1);
            HeaderCheckboxPosition(DGV_Permission, cbxWrite, 2);
        }

        /// <summary>
        /// Builds the permission string from the row's hidden PermissionSet cell and the column
        /// that changed, then writes it for the selected user. An empty value starts from four '-'
        /// characters. Column 1 calls ReplaceAt on position 0, with 'S' or '-'. Column 2 calls
        /// ReplaceAt on positions 1 and 2, with 'U' and 'I' or with '-'.
        /// </summary>
        private void CheckStateSave(int aRow, int aColumn, bool aChecked)
        {
            int id = (int)DGV_Permission[3, aRow].Value;

            string permissionSet = DGV_Permission[4, aRow].Value?.ToString();
            string user = CBUsers.SelectedItem.ToString();

            if (string.IsNullOrEmpty(permissionSet))
                permissionSet = "----";

            if (aColumn == 1)
            {
                if (aChecked == true)
                {
                    permissionSet = permissionSet.ReplaceAt(0, 'S');
                }
                else
                {
                    permissionSet = permissionSet.ReplaceAt(0, '-');
                }
            }
            else if (aColumn == 2)
            {
                if (aChecked == true)
                {
                    permissionSet = permissionSet.ReplaceAt(1, 'U');
                    permissionSet = permissionSet.ReplaceAt(2, 'I');
                }
                else
                {
                    permissionSet = permissionSet.ReplaceAt(1, '-');
                    permissionSet = permissionSet.ReplaceAt(2, '-');
                }
            }

            // The delete and then the insert keep a single row for each item id and user pair.
            ParametryPrikazu deletePars = new ParametryPrikazu();
            deletePars.Add(new VelmeZo("id", id));
            deletePars.Add(new VelmeZo("user", user));

            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(
                @"DELETE FROM webapi_permissions WHERE id_polozky = @id AND uzivatel = @user", ref deletePars);

            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("id", id));
            pars.Add(new VelmeZo("user", user));
            pars.Add(new VelmeZo("permissionSet", permissionSet));

            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(
                @"INSERT INTO webapi_permissions (id_polozky, uzivatel, typ_prava) VALUES(@id, @user, @permissionSet)", ref pars);

            // The new string goes back into the hidden cell, so the next toggle on this row starts
            // from the saved state.
            DGV_Permission[4, aRow].Value = permissionSet;
        }

        /// <summary>
        /// Sorts grid rows by one column, comparing each value as text. Booleans become "1" or "0"
        /// and nulls become "". In ascending order, rows with a blank cell come first, then
        /// unchecked rows, then checked ones.
        /// </summary>
        class MixedColumnComparer : System.Collections.IComparer
        {
            private int columnIndex;
            private SortOrder sortOrder;

            public MixedColumnComparer(int columnIndex, SortOrder sortOrder)
            {
                this.columnIndex = columnIndex;
                this.sortOrder = sortOrder;
            }

            public int Compare(object x, object y)
            {
                DataGridViewRow rowX = x as DataGridViewRow;
                DataGridViewRow rowY = y as DataGridViewRow;

                object valueX = rowX.Cells[columnIndex].Value;
                object valueY = rowY.Cells[columnIndex].Value;

                string strX = ConvertToSortableString(valueX);
                string strY = ConvertToSortableString(valueY);

                // Ignoring case also puts item names with different case next to each other.
                int result = string.Compare(strX, strY, StringComparison.OrdinalIgnoreCase);

                return sortOrder == SortOrder.Descending ? -result : result;
            }

            private string ConvertToSortableString(object value)
            {
                if (value == null)
                    return "";

                if (value is bool boolValue)
                    return boolValue ? "1" : "0";

                return value.ToString();
            }
        }

        private void DGV_Permission_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The Read and Write columns are set to programmatic sort in the designer. This
            // handler supplies their sort, because the grid's own sort cannot order rows by
            // checkbox value.
            if (DGV_Permission.Columns[e.ColumnIndex].SortMode != DataGridViewColumnSortMode.NotSortable)
            {
                ListSortDirection direction = ListSortDirection.Ascending;

                // The first click sorts in ascending order. Each later click reverses the order
                // shown by the header's sort glyph.
                if (DGV_Permission.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }

                DGV_Permission.Sort(new MixedColumnComparer(e.ColumnIndex, direction == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending));
                DGV_Permission.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = (direction == ListSortDirection.Ascending) ? SortOrder.Ascending : SortOrder.Descending;
            }
        }
    }
}
