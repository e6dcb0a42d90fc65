/*
 * Renders one data row of a DetailView as an HTML table, placing the parent's field groups either
 * one per row or into the cells of the parent's Rows template. Each group becomes a nested table
 * in which every visible field turns into a table row. Command fields give a select link that
 * posts back to the parent with the row's index, link fields a hyperlink, data fields a caption
 * cell plus the formatted column value, and plain fields their text. The selected or normal item
 * style is chosen on Init; group, header and cell styles are applied during rendering.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    [ToolboxItem(false)]
    public class DetailViewItem : WebControl {

        private DataRow _dataRow = null;
        private AlriDor.WebControls.DetailView _detailView = new AlriDor.WebControls.DetailView();
        
        
        /// <summary>
        /// Private, so an item is always created with a parent view and a row.
        /// </summary>
        private DetailViewItem() {
        }

        public DetailViewItem(AlriDor.WebControls.DetailView parentDetailView, DataRow row) {
            this._detailView = parentDetailView;
            _dataRow = row;
        }

        protected override HtmlTextWriterTag TagKey {
            get {
                return HtmlTextWriterTag.Table;
            }
        }

        /// <summary>
        /// Without a Rows template each group gets its own row and cell. With one, groups fill the
        /// template's cells in order, row by row. With two rows of two cells and three groups,
        /// groups 0 and 1 fill the first row, group 2 fills the first cell of the second row, and
        /// the last cell stays empty. Groups beyond the cell count are not rendered.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (_detailView.Rows.Count == 0) {
                foreach (DetailViewFieldCollection item in _detailView.FieldGroups) {
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    RenderGroup(item, writer);
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }
            } else {
                int cnt = 0;

                foreach (TableRow row in _detailView.Rows) {
                    row.RenderBeginTag(writer);
                    foreach (TableCell cell in row.Cells) {
                        //  special case
                        cell.VerticalAlign = VerticalAlign.Top;
                        
                        cell.RenderBeginTag(writer);
                        if (cnt < _detailView.FieldGroups.Count) {
                            RenderGroup(_detailView.FieldGroups[cnt], writer);
                            cnt++;
                        }
                        cell.RenderEndTag(writer);
                    }
                    row.RenderEndTag(writer);
                }

            }
        }

        /// <summary>
        /// Builds the group as a server Table and renders it directly, without adding it to the
        /// control tree.
        /// </summary>
        private void RenderGroup(DetailViewFieldCollection coll, HtmlTextWriter writer) {
            //  create group
            Table tbl = new Table();
            tbl.ApplyStyle(coll.Style);
            //  set primary width
            if(coll.Style.Width.IsEmpty)
                tbl.Width = new Unit("100%");
            //  group title
            if (!string.IsNullOrEmpty(coll.Title)) {
                TableRow rowTitle = new TableRow();
                TableCell cellTitle = new TableCell();
                cellTitle.ApplyStyle(this._detailView.GroupTitleStyle);
                // Spans both the caption and value columns used by data fields.
                cellTitle.ColumnSpan = 2;
                cellTitle.Text = coll.Title;
                
                //  zmena textu
                if(!this.DesignMode)
                    WebControlHelper.ZmenaTextu(cellTitle);
                rowTitle.Cells.Add(cellTitle);
                tbl.Rows.Add(rowTitle);
            }
            if (this.DesignMode)
                tbl.GridLines = GridLines.Both;
            for (int cnt = 0; cnt < coll.Fields.Count; cnt++) {
                DVField field = coll.Fields[cnt];
                //  visibility
                if (!field.Visible) {
                    continue;
                }
                //  transformation
                if (!this.DesignMode) {
                    WebControlHelper.ZmenaTextu(field);
                }
                TableRow row = new TableRow();
                if (field is DVCommandField) {
                    DVCommandField cField = (DVCommandField)field;
                    TableCell cell = new TableCell();
                    cell.ApplyStyle(_detailView.TextFieldStyle);
                    cell.ColumnSpan = 2;
                    //  select
                    if (cField.ShowSelectButton) {
                        HyperLink anc = new HyperLink();
                        anc.Text = cField.SelectText;
                        // The parent receives Select$ plus the row's position in its DataTable on
                        // postback. OnInit compares that same index with SelectedIndex.
                        anc.NavigateUrl = this.Page.ClientScript.GetPostBackClientHyperlink(_detailView, "Select$" + _dataRow.Table.Rows.IndexOf(_dataRow));
                        cell.Controls.Add(anc);
                    }
                    row.Cells.Add(cell);
                }else if (field is DVHyperLink) {
                    DVHyperLink hlField = (DVHyperLink)field;

                    HyperLink hl = new HyperLink();
                    hl.Text = hlField.Text;
                    hl.NavigateUrl = hlField.NavigateUrl;
                    hl.Target = hlField.Target;
                    //  cell
                    TableCell cell = new TableCell();
                    cell.ApplyStyle(_detailView.TextFieldStyle);
                    cell.ColumnSpan = 2;
                    cell.Controls.Add(hl);
                    row.Cells.Add(cell);
                } else if (field is DVDataField) {
                    DVDataField dField = (DVDataField)field;

                    //  cell - header
                    TableCell cellHeader = new TableCell();
                    cellHeader.ApplyStyle(_detailView.DataFieldHeaderStyle);
                    // The group's header width applies to the caption cell only when the group
                    // sets one.
                    if(coll.DataHeaderWidth!=System.Web.UI.WebControls.Unit.Empty)
                        cellHeader.Width = coll.DataHeaderWidth;
                    cellHeader.Text = dField.Text;
                    row.Cells.Add(cellHeader);
                    //  cell
                    String cellText = String.Empty;
                    if (this.DesignMode) {
                        cellText = "Bind(\"" + dField.DataField + "\")";
                    } else {
                        // A blank DataField or a column the row lacks leaves the text empty.
                        if (!string.IsNullOrEmpty(dField.DataField) && _dataRow.Table.Columns.Contains(dField.DataField)) {
                            // With DataFormatString {0:d} a date value shows as a short date;
                            // without a format string ToString is used.
                            object odata = _dataRow[dField.DataField];
                            //  format string
                            if (!string.IsNullOrEmpty(dField.DataFormatString))
                                cellText = string.Format(dField.DataFormatString, odata);
                            else
                                cellText = odata.ToString();
                        }
                        // Encoding runs after formatting, so characters produced by the format
                        // string are encoded too; design-mode placeholders are never encoded.
                        if (dField.HtmlEncode)
                            cellText = HttpContext.Current.Server.HtmlEncode(cellText);
                    }
                    //  cell
                    TableCell cell = new TableCell();
                    // When the field sets its own back colour, that colour overrides the shared
                    // data field style.
                    cell.ApplyStyle(_detailView.DataFieldStyle);
                    //  individual back color
                    if (!dField.BackColor.IsEmpty)
                        cell.BackColor = dField.BackColor;
                    cell.Text = cellText;
                    row.Cells.Add(cell);
                } else {
                    //  cell
                    TableCell cell = new TableCell();
                    // Fields of any other kind, including a plain DVField, show only their Text
                    // across both columns.
                    cell.ApplyStyle(_detailView.TextFieldStyle);
                    cell.ColumnSpan = 2;
                    cell.Text = field.Text;
                    row.Cells.Add(cell);
                }
                //  add row to table
                tbl.Rows.Add(row);
            }
            //  render table
            tbl.RenderControl(writer);
        }

        /// <summary>
        /// Stretches to full width only when the parent's RepeatColumns is zero; design mode adds
        /// grid rules so the layout is visible.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer) {
            if (_detailView.RepeatColumns == 0)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");

            if (this.DesignMode) {
                writer.AddAttribute(HtmlTextWriterAttribute.Rules, "all");
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
            base.AddAttributesToRender(writer);
        }

        /// <summary>
        /// The item counts as selected when the parent's SelectedIndex equals the row's position in
        /// its DataTable, the same index the select link posts back. In design mode the normal item
        /// style is always used.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            if (!this.DesignMode && _detailView.SelectedIndex == _dataRow.Table.Rows.IndexOf(_dataRow))
                ApplyStyle(_detailView.SelectedItemStyle);
            else
                ApplyStyle(_detailView.ItemStyle);
        }
    }
}
