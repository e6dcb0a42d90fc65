/*
 * Report page with permission id 470. The first load presets the date range from PrvniDen of
 * yesterday's date up to yesterday. Postbacks fill the grid from DefSestavy_dch013 using the
 * selected period, centre and radio choice, and the initial request binds an empty table.
 */
using AlriDor.Extensions;
using AlriDor.Sestavy;
using System;
using System.Data;
using AlriDor.WebControls;
using Telerik.Web.UI;

namespace ObveRia.Dochazka;

public partial class ZnovuZprac : TPage
{
    public ZnovuZprac() 
    {
        base.IdPrava = 470;
    }

    protected override void OnLoad(EventArgs e)
    {
        if (!IsPostBack)
        {
            TRG.Datum.SelectedDatumOd = DateTime.Now.AddDays(-1).PrvniDen();
            // Both bounds derive from yesterday, so the default range ends yesterday rather than
            // today.
            TRG.Datum.SelectedDatumDo = DateTime.Now.AddDays(-1);
        }
    }

    protected void TRG_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
        DataTable table = new DataTable();
        if (IsPostBack)
        {
            table = new DefSestavy_dch013().Retrieve(TRG.Datum.SelectedObdobi.Value, StrSkupDiv.GetStred(), WebControlHelper.GetRadioButtValue(this.Page, "stredisko", "prac_str"));
        }
        TRG.DataSource = table;
    }
}
