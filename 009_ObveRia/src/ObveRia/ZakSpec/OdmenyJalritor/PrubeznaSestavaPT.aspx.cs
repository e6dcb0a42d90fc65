/*
 * Fills TRadGrid_sestava from PrubeznaSestavaPT.Retrieve, passing the grid's selected period and
 * str_skup_div's value.
 */
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class PrubeznaSestavaPT : TPage
    {
        //public
        public PrubeznaSestavaPT()
        {
            IdPrava = 428;
            VerzeStranky = "1";
            AutomatickyUlozitNastaveni = true;
        }


        //event
        protected void TRadGrid_sestava_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            System.Data.DataTable table = new System.Data.DataTable();
            // On the first request the grid gets an empty DataTable with no columns, so Retrieve
            // runs only on postbacks, once a period can have been chosen.
            if (IsPostBack)
            {
                table = new AlriDor.ZakSpec.OdmenyJalritor.PrubeznaSestavaPT().Retrieve(TRadGrid_sestava.Datum.SelectedObdobi.Value, str_skup_div.GetStredBezApostrofu());
            }
            TRadGrid_sestava.DataSource = table;
        }

        internal override void On_LoadSettings(object sender, PersistenceManagerLoadAllStateEventArgs e)
        {
            base.On_LoadSettings(sender, e);
        }
    }
}
