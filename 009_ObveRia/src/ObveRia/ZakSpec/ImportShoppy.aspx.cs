/*
 * Runs imports for a chosen date range: the first load fills both date pickers, and the button
 * click creates and runs one import per checked list item, passing that item's value and the two
 * dates.
 */
using System;
using ObveRia;
using AlriDor;
using AlriDor.Extensions;
using AlriDor.Obecne;
using Telerik.Web.UI;


namespace ObveRia.ZakSpec
{
    public partial class ImportShoppy : TPage
    {
        public ImportShoppy()
        {
            IdPrava = 344;
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            // Only on the first request, so dates the user picked survive postbacks.
            if (IsPostBack == false)
            {
                dat_od.SelectedDate = ViceIco.ObdobiPodnikuPodleZamestnance(Globals.OsCisloAktUser, 1).Date;
                // The end date is derived from the chosen start date through PosledniDen.
                dat_do.SelectedDate = dat_od.SelectedDate.Value.PosledniDen().Date;
            }
        }

        protected void vytvorit_Click(object sender, EventArgs e)
        {
            var od = dat_od.SelectedDate.Value;
            var do_ = dat_do.SelectedDate.Value;

            foreach (ButtonListItem item in check_box_list.Items)
            {
                // Unchecked items are skipped, and the selected imports run one after another in
                // list order.
                if (item.Selected)
                {
                    var imp = new AlriDor.ZakSpec.DchImportDorritia(item.Value, od, do_);
                    imp.Import();
                }
            }
        }
    }
}
