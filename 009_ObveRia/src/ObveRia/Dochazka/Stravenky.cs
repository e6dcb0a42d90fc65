/*
 * Shows the rows that DefSestavy_dch009 returns in the TRG_Stravenky grid for a date range, the
 * StrSkupDiv selection and the grid's Strediska value. OnLoad sets the default range once, on the
 * first request. The data-source handler binds an empty table until a postback, and from then on
 * it queries with whatever range the user has chosen.
 */
using AlriDor;
using AlriDor.Extensions;
using AlriDor.Sestavy;
using AlriDor.WebControls;
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;

namespace ObveRia.Dochazka
{
    public class Stravenky : AlriDor.TPage
    {
        protected AlriDor.WebControls.StrSkupDiv StrSkupDiv;
        protected Telerik.Web.UI.RadAjaxManagerProxy ajmp;
        protected AlriDor.WebControls.TRadGrid TRG_Stravenky;

        public Stravenky()
        {
            IdPrava = 467;
        }


        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
            {
                // The range runs from yesterday passed through PrvniDen to yesterday, so today is
                // never in the default range.
                TRG_Stravenky.Datum.SelectedDatumOd = DateTime.Now.AddDays(-1).PrvniDen();
                TRG_Stravenky.Datum.SelectedDatumDo = DateTime.Now.AddDays(-1);
            }
        }


        protected void TRG_Stravenky_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            DataTable data = new DataTable();
            // On the initial GET, the grid binds the empty table created above.
            if (IsPostBack)
            {
                data = new DefSestavy_dch009().Retrieve(TRG_Stravenky.Datum.SelectedDatumOd.Value, TRG_Stravenky.Datum.SelectedDatumDo.Value, StrSkupDiv.GetStred(), TRG_Stravenky.Strediska.GetValue);
            }
            TRG_Stravenky.DataSource = data;
        }
    }
}
