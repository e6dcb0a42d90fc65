/*
 * Fills its grid from DefSestavy_dch014 for a date range and the StrSkupDiv selection. The range
 * is set on the first request, and the query runs only on postbacks. The last argument comes from
 * WebControlHelper.GetRadioButtValue for "stredisko", with "prac_str" passed as the third
 * argument, rather than from the grid's Strediska value.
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
	public class EditacePrimDat : AlriDor.TPage
	{
		protected AlriDor.WebControls.StrSkupDiv StrSkupDiv;
		protected Telerik.Web.UI.RadAjaxManagerProxy ajmp;
		protected AlriDor.WebControls.TRadGrid TRG;

		public EditacePrimDat()
		{
			IdPrava = 473;
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!IsPostBack)
			{
				// The start is yesterday passed through PrvniDen, and the end is yesterday, so the
				// default range ends the day before the page is opened.
				TRG.Datum.SelectedDatumOd = DateTime.Now.AddDays(-1).PrvniDen();
				TRG.Datum.SelectedDatumDo = DateTime.Now.AddDays(-1);
			}
		}
		protected void TRG_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			DataTable data = new DataTable();
			if (IsPostBack)
			{
				data = new AlriDor.Sestavy.DefSestavy_dch014().Retrieve(TRG.Datum.SelectedDatumOd.Value, TRG.Datum.SelectedDatumDo.Value, StrSkupDiv.GetStred(), WebControlHelper.GetRadioButtValue(this.Page, "stredisko", "prac_str"));
			}
			TRG.DataSource = data;
		}
	}
}
