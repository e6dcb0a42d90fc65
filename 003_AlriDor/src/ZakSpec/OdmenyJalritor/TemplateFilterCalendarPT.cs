/*
 * Builds a filter cell with a date picker named "fltr_" plus the item name and a filter button
 * named "bfltr_" plus the same name. The button does no postback; clicking it runs the client
 * function DatumFilterChanged.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class TemplateFilterCalendarPT : ITemplate
    {
        protected RadDatePicker lCalendar;
        string _polozka;

        public TemplateFilterCalendarPT(string dataitemName)
        {
            _polozka = dataitemName;
        }

        public void InstantiateIn(Control container)
        {

            lCalendar = new RadDatePicker();
            lCalendar.ID = "fltr_" + _polozka;
            container.Controls.Add(lCalendar);

            RadButton rbtnFilter = new RadButton();
            rbtnFilter.ID = "bfltr_" + _polozka;
            rbtnFilter.Icon.PrimaryIconCssClass = "fi fi-filter";
            rbtnFilter.ButtonType = RadButtonType.SkinnedButton;
            // With no postback, filtering by the picked date is left to DatumFilterChanged in the
            // browser.
            rbtnFilter.AutoPostBack = false;
            rbtnFilter.OnClientClicked = "DatumFilterChanged";
            container.Controls.Add(rbtnFilter);
        }
    }
}
