/*
 * Lists imports for a chosen period in a grid that asks for its rows through NeedDataSource. The
 * first request binds an empty table, and postbacks load the imports for the period picked in the
 * grid's own period selector.
 */
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Obecne;
using AlriDor;
using Telerik.Web.UI;
using AlriDor.ZakSpec.OdmenyJalritor;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class ImportyPT : TPage
    {
        public ImportyPT()
        {
            this.IdPrava = 429;
            this.VerzeStranky = "1";
            this.AutomatickyUlozitNastaveni = true;            
        }

        protected void TRadGrid_sestava_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            // An empty table is bound on the first load, so the grid renders without a query.
            DataTable dat = new DataTable();
            if (IsPostBack)
            {
                if (IsPostBack)
                {
                    dat = new SeznamImportuPT().Retrieve(TRadGrid_sestava.Datum.SelectedObdobi.Value);
                }
            }
            TRadGrid_sestava.DataSource = dat;
        }
    }
}
