/*
 * Shows a RadGrid recap by activity for the month chosen in obdobi, filtered on the current
 * employee's company id. The filter text is passed through HashAndCrypto.Code. Button1 rebinds the
 * grid, NeedDataSource loads the rows, and ItemDataBound keeps running minute totals in celkem and
 * gr_sum. Those totals are written into group footers and the grid footer as dd:hh:mm. This relies
 * on data items being bound before the footers that show their sums.
 */
using System;
using System.Collections;
using Telerik.Web.UI;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor;
using AlriDor.Sestavy;
using AlriDor.WebControls;

namespace ObveRia.Dochazka
{
    public partial class DochRekapCinnosti : TPage
    {
        /// <summary>
        /// Minutes summed over all bound data rows. It is never reset, so it depends on a new page
        /// instance for each request.
        /// </summary>
        private int celkem = 0;
        /// <summary>
        /// Minutes of the current group; set to zero at each group header and shown in that group's
        /// footer.
        /// </summary>
        private int gr_sum = 0;

        public DochRekapCinnosti():base()
        {
            VisibleSeznamZam = false;
            EnableVisibleSeznamZam = false;
            IdPrava = 162;
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            F_Telerik.AddSkinReferenceLinks(this.Page);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!this.Page.IsPostBack)
            {
                obdobi.SetDefaultObdobi(AlriDor.Dochazka.ParametryDochazky.OBDOBI_PRO_SESTAVY);
            }
        }
        protected void Button1_Command(object sender, EventArgs e)
        {
            RadGrid1.Rebind();
        }

        protected void RadGrid1_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            // On the first request dt stays at its default, so the caption gets no period label
            // and Retrieve receives that default value.
            DateTime dt = new DateTime();
            DefSestavy_rekap_cinnosti ds = new DefSestavy_rekap_cinnosti();
            if (IsPostBack)
            {
                dt = (DateTime)obdobi.SelectedValue;
                // Moves any day of the chosen month to the 1st, so the 17th becomes the 1st of the
                // same month.
                dt = new DateTime(dt.Year, dt.Month, 1);
            }

            string label = "";
            if (dt > new DateTime())
                label = dt.Year + " / " + dt.Month;

            RadGrid1.DataSource = ds.Retrieve(dt, HashAndCrypto.Code("B.id_podniku=" + Globals.ViceIcoInfo.IdPodnikuAktZamestnance.ToString(), true));
            RadGrid1.MasterTableView.Caption = ReadGlobalResource.ZmenaTextu("[%Rekapitulace po činnostech%]") + " " + label;
        }

        /// <summary>
        /// Turns a minute count into days:hours:minutes: null or DBNull gives 00:00:00, and 1500
        /// minutes gives 01:01:00.
        /// </summary>
        protected string _prevodNaTimeSpan(object data)
        {
            TimeSpan TS;
            if (data == null || data == DBNull.Value)
            {
                TS = new TimeSpan();
                return TS.ToString(@"dd\:hh\:mm");
            }

            int min = Convert.ToInt32(data);
            TS = new TimeSpan(0, min, 0);
            return TS.ToString(@"dd\:hh\:mm");
        }

        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem dataBindableItem = e.Item as GridDataItem;
                // doba is read from the table view's data key values, not from the bound row, so
                // it has to be one of the grid's data keys.
                Hashtable dataItem = (Hashtable)dataBindableItem.OwnerTableView.DataKeyValues[dataBindableItem.ItemIndex];
                string sdoba = dataItem["doba"].ToString();
                if (!string.IsNullOrEmpty(sdoba))
                {
                    // The value must be a whole number of minutes, or int.Parse throws; an empty
                    // value is skipped and adds nothing.
                    int doba = int.Parse(sdoba);
                    celkem += doba;
                    gr_sum += doba;
                }
            }
            else if (e.Item is GridFooterItem)
            {
                GridFooterItem footer = (GridFooterItem)e.Item;
                System.Web.UI.WebControls.Label label_pouzite = (System.Web.UI.WebControls.Label)footer.FindControl("lab_doba_f");
                // The footer label lab_doba_f shows celkem; for example, 90 minutes appear as
                // 00:01:30.
                label_pouzite.Text = "[%Celkem%]: " + new TimeSpan(0, celkem, 0).ToString(@"dd\:hh\:mm");
            }
            else  if (e.Item.ItemType == GridItemType.GroupHeader)
                {
                    gr_sum = 0; 
                }
            else if (e.Item.ItemType == GridItemType.GroupFooter)
                {
                    GridGroupFooterItem item = (GridGroupFooterItem)e.Item;
                    // Writes the group sum into the doba cell of the group footer, using the same
                    // format as the grid footer.
                    item["doba"].Text = "[%Celkem%]: " + new TimeSpan(0, gr_sum, 0).ToString(@"dd\:hh\:mm");                    
                }
        }

    }
}
