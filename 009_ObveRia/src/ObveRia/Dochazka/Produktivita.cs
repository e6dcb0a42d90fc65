/*
 * Shows the rows that DefSestavy_dch011 returns for a date range, the StrSkupDiv selection and the
 * grid's Strediska value. The range defaults once on the first request, and the query runs only on
 * postbacks, so the first render shows an empty grid.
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
using AlriDor.Extensions;
using AlriDor.Sestavy;
using AlriDor.WebControls;
using Telerik.Web.UI;

namespace ObveRia.Dochazka
{
	public class Produktivita : AlriDor.TPage
	{
		protected AlriDor.WebControls.StrSkupDiv StrSkupDiv;
		protected Telerik.Web.UI.RadAjaxManagerProxy ajmp;
		protected AlriDor.WebControls.TRadGrid TRG;

		public Produktivita()
		{
			IdPrava = 465;
		}


		protected override void OnLoad(EventArgs e)
		{
			if (!IsPostBack)
			{
				// The start is yesterday passed through PrvniDen, and the end is yesterday itself.
				TRG.Datum.SelectedDatumOd = DateTime.Now.AddDays(-1).PrvniDen();
				TRG.Datum.SelectedDatumDo = DateTime.Now.AddDays(-1);
			}
		}

		protected void TRG_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			DataTable data = new DataTable();
			if (IsPostBack)
			{
				data = new DefSestavy_dch011().Retrieve(TRG.Datum.SelectedDatumOd.Value, TRG.Datum.SelectedDatumDo.Value, StrSkupDiv.GetStred(), TRG.Strediska.GetValue);
			}
			TRG.DataSource = data;
		}
	}
}
