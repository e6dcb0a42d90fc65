/*
 * Builds a grid cell for one PolozkaPT. The cell holds a label showing the row's value for the
 * item's NameId and a pencil image button whose CommandArgument is that NameId. The label text is
 * set during data binding from the GridDataItem's DataRowView.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Telerik.Web.UI;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class TemplateEditableColumnPT : ITemplate
    {
        private PolozkaPT _polozka;
        protected Label lControl;

        public TemplateEditableColumnPT(PolozkaPT pol)
        {
            _polozka = pol;
        }

        public void InstantiateIn(Control container)
        {

            lControl = new Label();
            // Control IDs are "lb_" or "img_" followed by NameId, so each item's controls can be
            // found by ID within the cell.
            lControl.ID = "lb_" + _polozka.NameId;
            lControl.DataBinding += new EventHandler(lControl_DataBinding);
            if (_polozka.Typ == TypPolozkyEnum.POZNAMKA)
            {
                // POZNAMKA items get their own CSS class on the label.
                lControl.CssClass = "ks-pt-pozn-item";
            }
            container.Controls.Add(lControl);

            ImageButton lButton = new ImageButton();
            lButton.ImageUrl = "~/Skins/ikony/uicons-bold-rounded/svg/fi-br-pencil.svg";
            lButton.Width = 15;
            lButton.ID = "img_" + _polozka.NameId;
            // The NameId travels with the button's command, so the command identifies which item's
            // pencil was clicked.
            lButton.CommandArgument = _polozka.NameId;
            lButton.CssClass = "ks-pen";
            // Only the "garancecastka" item shows no edit button.
            if (_polozka.NameId == "garancecastka")
            {
                lButton.Visible = false;
            }

            container.Controls.Add(lButton);
        }

        public void lControl_DataBinding(object sender, EventArgs e)
        {
            Label target = (Label)sender;
            // The label's naming container is the grid row, whose DataItem is a DataRowView.
            GridDataItem container = (GridDataItem)target.NamingContainer;
            // CASTKA values that are not DBNull are cast to decimal and formatted with
            // OdmenySettingsPT.NumericFormat. All other values use ToString, which gives empty
            // text for DBNull.
            if (_polozka.ObsahHodnoty == ObsahHodnotyPTEnum.CASTKA && ((DataRowView)(container.DataItem))[_polozka.NameId] != DBNull.Value)
            {
                target.Text = ((decimal)(((DataRowView)(container.DataItem))[_polozka.NameId])).ToString(OdmenySettingsPT.NumericFormat);
            }
            else
            {
                target.Text = ((DataRowView)(container.DataItem))[_polozka.NameId].ToString();
            }
            
        }
    }
}
