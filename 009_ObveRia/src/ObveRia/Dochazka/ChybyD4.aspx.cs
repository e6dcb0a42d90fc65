/*
 * Report page with permission id 213. On the first load it preselects the current attendance
 * period. On postbacks the grid loads DefSestavy_dch012 rows for the chosen period, centre
 * selection and radio choice.
 */
using AlriDor.Sestavy;
using System;
using System.Data;
using AlriDor.WebControls;
using Telerik.Web.UI;

namespace ObveRia.Dochazka;

public partial class ChybyD4 : TPage
{
    
    public ChybyD4() 
    {
        base.IdPrava = 213;
    }
    
    protected override void OnLoad(EventArgs e)
    {
        if (!IsPostBack)
        {
            TRG.Datum.SelectedObdobi = AlriDor.Globals.AktObdobiDochazka;
        }
    }

    protected void TRG_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        DataTable table = new DataTable();
        // On the initial request the grid binds to an empty table, so the report runs only after a
        // postback.
        if (IsPostBack)
        {
            table = new DefSestavy_dch012().Retrieve(TRG.Datum.SelectedObdobi.Value, StrSkupDiv.GetStred(), WebControlHelper.GetRadioButtValue(this.Page, "stredisko", "prac_str"));
        }
        TRG.DataSource = table;
    }
}
