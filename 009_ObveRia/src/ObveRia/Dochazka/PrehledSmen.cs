/*
 * Shows shift rows from DefSestavy_dch015 for one period, from SelectedObdobi to the date
 * PosledniDen returns for it. Each day has a column group and four columns named d<day> with the
 * suffixes p, r, o and n. TRG_NeedDataSource queries on postback, relabels the day groups with
 * dates and hides the columns for days past the period end. TRG_PreRender then sets a fixed width
 * on every column whose name starts with "d".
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
using Telerik.Web.UI;
using System.Data.SqlClient;
using AlriDor.Extensions;

namespace ObveRia.Dochazka
{
	public class PrehledSmen : AlriDor.TPage
	{
		protected AlriDor.WebControls.StrSkupDiv StrSkupDiv;
		protected Telerik.Web.UI.RadAjaxManagerProxy ajmp;
		protected AlriDor.WebControls.TRadGrid TRG;

		public PrehledSmen()
		{
			IdPrava = 97;
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!IsPostBack)
			{
				TRG.Datum.SelectedObdobi = DateTime.Now.Date.PrvniDen();
			}
		}
		protected void TRG_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			DateTime dOd = TRG.Datum.SelectedObdobi.Value;
			DateTime dDo = dOd.PosledniDen();

			DataTable data = new DataTable();
			if (IsPostBack)
			{
				data = new DefSestavy_dch015().Retrieve(dOd, StrSkupDiv.GetStred(), TRG.Strediska.GetValue);
			}

			// skupiny
			DateTime dtTemporary = dOd;
			int iIndJmenaSloupce = 0;
			// Runs once per day from dOd to dDo inclusive and writes the short date into the group
			// with the same index. A 30-day period relabels groups 0 to 29.
			while (dtTemporary <= dDo)
			{
				TRG.MasterTableView.ColumnGroups[iIndJmenaSloupce].HeaderText = dtTemporary.ToString("d");
				dtTemporary = dtTemporary.AddDays(1);
				iIndJmenaSloupce++;
			}

			// Days 28 to 31 are shown again first, because the next loop only hides columns.
			// Without this, a column hidden for a shorter period would stay hidden after switching
			// to a longer one.
			for (int i = 28; i <= 31; i++)
			{
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "p").Visible = true;
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "r").Visible = true;
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "o").Visible = true;
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "n").Visible = true;
			}

			int iPosDnuDatOd = dDo.Day;
			// If dDo.Day is 28, the loop hides days 29, 30 and 31. If it is 31, nothing is hidden.
			for (int i = iPosDnuDatOd + 1; i <= 31; i++)
			{
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "p").Visible = false;
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "r").Visible = false;
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "o").Visible = false;
				TRG.MasterTableView.GetColumnSafe("d" + i.ToString() + "n").Visible = false;
			}

			TRG.DataSource = data;
		}
		protected void TRG_Init(object sender, EventArgs e)
		{
		}
		protected void TRG_PreRender(object sender, EventArgs e)
		{
			foreach (GridColumn item in TRG.Columns)
			{
				if (item.UniqueName.StartsWith("d"))
				{
					item.ItemStyle.Width = 70;
					item.HeaderStyle.Width = item.ItemStyle.Width;
					item.FilterControlWidth = 45;
				}
			}
		}
		protected void TRG_ItemCommand(object sender, GridCommandEventArgs e)
		{
		}
	}
}
