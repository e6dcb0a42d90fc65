/*
 * Shows the rows that DefSestavy_dch016 returns for a date range, the StrSkupDiv selection and the
 * grid's Strediska value. OnLoad sets the range only on the first request. TRG_NeedDataSource
 * queries only on postbacks, so the first render binds an empty table.
 */
using Itenso.TimePeriod;
using AlriDor;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Sestavy;
using AlriDor.WebControls;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using static AlriDor.Dochazka.SestPritomnost;

namespace ObveRia.Dochazka
{
	public class DchEditaceMzdSlozek : AlriDor.TPage
	{
		protected AlriDor.WebControls.StrSkupDiv StrSkupDiv;
		protected Telerik.Web.UI.RadAjaxManagerProxy ajmp;
		protected AlriDor.WebControls.TRadGrid TRG;

		public DchEditaceMzdSlozek()
		{
			IdPrava = 474;
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!IsPostBack)
			{
				// Both bounds come from yesterday. The start is yesterday passed through PrvniDen,
				// and the end is yesterday itself, so the default range never includes today.
				TRG.Datum.SelectedDatumOd = DateTime.Now.AddDays(-1).PrvniDen();
				TRG.Datum.SelectedDatumDo = DateTime.Now.AddDays(-1);
			}
		}
		protected void TRG_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			DataTable data = new DataTable();
			if (IsPostBack)
			{
				data = new DefSestavy_dch016().Retrieve(TRG.Datum.SelectedDatumOd.Value, TRG.Datum.SelectedDatumDo.Value, StrSkupDiv.GetStred(), TRG.Strediska.GetValue);
			}
			TRG.DataSource = data;
		}
	}
}
