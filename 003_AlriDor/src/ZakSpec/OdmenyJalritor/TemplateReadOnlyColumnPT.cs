/*
 * Builds a grid cell holding only a label named "lb_" plus the item name, filled at data binding
 * from the row's column of that name. Formatting follows the same rule as
 * TemplateEditableColumnPT, but uses the content type given to the constructor.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Telerik.Web.UI;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class TemplateReadOnlyColumnPT : ITemplate
    {
        private string _polozka;
        /// <summary>
        /// Only CASTKA triggers number formatting; null or any other value shows the raw text.
        /// </summary>
        private ObsahHodnotyPTEnum? _obsah;
        protected Label lControl;

        public TemplateReadOnlyColumnPT(string dataitemName, ObsahHodnotyPTEnum? obsahHodnoty)
        {
            _polozka = dataitemName;
            _obsah = obsahHodnoty;
        }

        public void InstantiateIn(Control container)
        {

            lControl = new Label();
            lControl.ID = "lb_" + _polozka;
            lControl.DataBinding += new EventHandler(lControl_DataBinding);
            container.Controls.Add(lControl);

        }

        public void lControl_DataBinding(object sender, EventArgs e)
        {
            Label target = (Label)sender;
            GridDataItem container = (GridDataItem)target.NamingContainer;
            // For example, a decimal 1234.5 with CASTKA is formatted with NumericFormat, while
            // DBNull gives empty text whatever the content type.
            if (_obsah == ObsahHodnotyPTEnum.CASTKA && ((DataRowView)(container.DataItem))[_polozka] != DBNull.Value)
            {
                target.Text = ((decimal)(((DataRowView)(container.DataItem))[_polozka])).ToString(OdmenySettingsPT.NumericFormat);
            }
            else
            {
                target.Text = ((DataRowView)(container.DataItem))[_polozka].ToString();
            }
        }
    }
}
