/*
 * Shows the rows that DefSestavy_dch010 returns for a date range, the StrSkupDiv selection and the
 * grid's Strediska value. OnLoad sets the default range only on the first request, and the query
 * runs only on postbacks.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using AlriDor;
using AlriDor.WebControls;
using AlriDor.Sestavy;
using AlriDor.Extensions;

namespace ObveRia.Dochazka
{
	public class SmenyNavic : AlriDor.TPage
	{
		protected AlriDor.WebControls.StrSkupDiv StrSkupDiv;
		protected Telerik.Web.UI.RadAjaxManagerProxy ajmp;
		protected AlriDor.WebControls.TRadGrid TRG;

		public SmenyNavic()
		{
			IdPrava = 466;
		}


		protected override void OnLoad(EventArgs e)
		{
			if (!IsPostBack)
			{
				// Both bounds come from yesterday, with PrvniDen applied to the start.
				TRG.Datum.SelectedDatumOd = DateTime.Now.AddDays(-1).PrvniDen();
				TRG.Datum.SelectedDatumDo = DateTime.Now.AddDays(-1);
			}
		}

		protected void TRG_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
		{
			System.Data.DataTable data = new System.Data.DataTable();
			if (IsPostBack)
			{
                data = new DefSestavy_dch010().Retrieve(TRG.Datum.SelectedDatumOd.Value, TRG.Datum.SelectedDatumDo.Value, StrSkupDiv.GetStred(), TRG.Strediska.GetValue);
			}
			TRG.DataSource = data;
		}
	}
}
