/*
 * Code-behind for a grid page whose edit and insert forms each hold two combo boxes, one for a
 * template and one for an item of that template. The item combo is filled on demand from the
 * template currently selected beside it. When an existing row opens for editing, ItemDataBound
 * puts the row's stored template and item into both combos, so they show the saved values before
 * any list is loaded.
 */
using AlriDor.ZakSpec.OdmenyJalritor;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using AlriDor.WebControls;
using AlriDor.Extensions;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class DuvodyPT : TPage
    {
        public DuvodyPT()
        {
            this.IdPrava = 424; //Defaultní hodnota jinak bychom museli vždy zadávat v definici stránky
        }

        /// <summary>
        /// Finds the template combo in the same naming container, then fills this combo with the
        /// editable items that SablonyPTManager returns for the template's selected value.
        /// </summary>
        protected void rcb_polozky_ItemsRequested(object sender, RadComboBoxItemsRequestedEventArgs e)
        {
            var cmb = (RadComboBox)sender;            
            // The insert form and the edit form name their template combo differently, so the
            // insert name is tried first and the edit name is the fallback.
            var cmb2 = WebControlHelper.FindControl(cmb.NamingContainer, "rcb_sablony_insert") as TRadComboBox;
            if (cmb2 == null)
                cmb2 = WebControlHelper.FindControl(cmb.NamingContainer, "rcb_sablony_edit") as TRadComboBox;
            var lst = SablonyPTManager.SeznamEditovatelnychPolozek(cmb2.SelectedValue);
            // An empty first entry lets the user leave the item unselected.
            cmb.Items.Add(new RadComboBoxItem("", ""));
            foreach (PolozkaPT P in lst)
            {
                // The shown text comes from Popisek.GetValue() and the posted value is NameId.
                var rci = new RadComboBoxItem(P.Popisek.GetValue(), P.NameId);                
                cmb.Items.Add(rci);
            }            
        }


        protected void grid_duvody_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.IsInEditMode)
            {
                GridEditableItem item = (GridEditableItem)e.Item;                
                // Only existing rows get this step, so the insert form starts with empty combos.
                if (e.Item is IGridInsertItem == false)
                {
                    RadComboBox cmb = (RadComboBox)item.FindControl("rcb_sablony_edit");
                    RadComboBoxItem rci = new RadComboBoxItem();
                    // A single entry with the same text and value lets the combo show and post
                    // back the stored template name without loading the full list.
                    string value = ((AlriDor.ZakSpec.OdmenyJalritor.DuvodPTItem)e.Item.DataItem).SablonaNameId;
                    rci.Text = value;
                    rci.Value = value;                    
                    cmb.Items.Add(rci);

                    cmb = (RadComboBox)item.FindControl("rcb_polozky_edit");
                    rci = new RadComboBoxItem();
                    value = ((AlriDor.ZakSpec.OdmenyJalritor.DuvodPTItem)e.Item.DataItem).Polozka;
                    rci.Text = value;
                    rci.Value = value;
                    cmb.Items.Add(rci);
                }                
            }
        }
    }
}
