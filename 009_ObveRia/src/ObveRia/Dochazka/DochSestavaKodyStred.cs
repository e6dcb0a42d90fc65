/*
 * Fills its grid from DefSestavyKodyStred for the selected period and StrSkupDiv selection,
 * filtered by a toggle button in the grid's command item. The toggle state is mirrored in
 * jen_kody_fond. The click handler and the data-source handler read it from the button, and the
 * DataBinding handler writes it back so the button keeps its state when the command item is
 * rebound.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor;
using AlriDor.WebControls;
using System.Data;

namespace ObveRia.Dochazka
{
    public class DochSestavaKodyStred : TSestavaPredek
    {
        /// <summary>
        /// This is a plain instance field, so it starts false on each request until it is read from
        /// the button.
        /// </summary>
        bool jen_kody_fond;
        protected Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected AlriDor.WebControls.StrSkupDiv StrSkupDiv;
        protected AlriDor.WebControls.TRadGrid TRadGrid_sestava;

        public DochSestavaKodyStred()
        {
            IdPrava = 406;
        }

        protected void TRadGrid_sestava_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {

            DataTable data = new DataTable();
            if (IsPostBack)
            {
                TRadButton tbJenFond = TRadGrid_sestava.GetGridCommandItem("jen_kody_fond", typeof(TRadButton)) as TRadButton;
                // If the button isn't found in the command item, no query runs and the empty table
                // is bound.
                if (tbJenFond != null)
                {
                    jen_kody_fond = tbJenFond.Checked;
                    data = new AlriDor.Sestavy.DefSestavyKodyStred().Retrieve(TRadGrid_sestava.Datum.SelectedObdobi.Value, StrSkupDiv.GetStred(), tbJenFond.Checked);
                }
            }
            TRadGrid_sestava.DataSource = data;
        }

        protected void jen_kody_fond_Click(object sender, EventArgs e)
        {
            jen_kody_fond = ((TRadButton)TRadGrid_sestava.GetGridCommandItem("jen_kody_fond", typeof(TRadButton))).Checked;
            // Rebind raises NeedDataSource again, which reads the button once more and passes its
            // state to Retrieve.
            TRadGrid_sestava.Rebind();
        }

        protected void jen_kody_fond_DataBinding(object sender, EventArgs e)
        {
            ((TRadButton)sender).Checked = jen_kody_fond;
        }
    }
}
