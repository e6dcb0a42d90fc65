/*
 * Builds a full-width combo box named "fltr_" plus the item name. It calls the client function
 * StavFilterChanged when the selection changes, and its items are added only when it data binds.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class TemplateFilterStavPT : ITemplate
    {
        protected RadComboBox lCombo;
        string _polozka;

        public TemplateFilterStavPT(string dataitemName)
        {
            _polozka = dataitemName;
        }

        public void InstantiateIn(Control container)
        {

            lCombo = new RadComboBox();
            lCombo.Style.Add("width", "100%");
            lCombo.DropDownAutoWidth = RadComboBoxDropDownAutoWidth.Enabled;
            lCombo.ID = "fltr_" + _polozka;
            lCombo.DataBinding += new EventHandler(lControl_DataBinding);
            lCombo.OnClientSelectedIndexChanged = "StavFilterChanged";
            container.Controls.Add(lCombo);
        }

        /// <summary>
        /// Adds an empty item, then "Vše", then one item per state description from workfl_stavy
        /// built with 42, each with equal text and value. Items are appended to whatever the combo
        /// already holds.
        /// </summary>
        public void lControl_DataBinding(object sender, EventArgs e)
        {
            RadComboBox target = (RadComboBox)sender;
            target.Items.Add(new RadComboBoxItem("", ""));
            target.Items.Add(new RadComboBoxItem("Vše", "Vše"));
            var workfl_stavy = new AlriDor.Pozadavky.workfl_stavy(42);
            workfl_stavy.Stavy.ForEach(aa => target.Items.Add(new RadComboBoxItem(aa.popis, aa.popis)));
        }
    }
}
