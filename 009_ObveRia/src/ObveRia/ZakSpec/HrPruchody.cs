/*
 * Binds the grid on a page to the rows that DefSestavyHrPruchody.Retrieve returns for the grid's
 * selected from/to date range.
 */
namespace ObveRia.ZakSpec
{
    using System;
    using AlriDor;
    using AlriDor.Data;
    using AlriDor.ZakSpec;
    using AlriDor.Funkce;
    using Telerik.Web.UI;
    using AlriDor.Extensions;
    using AlriDor.WebControls;

    public class HrPruchody : TPage
    {
        protected RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected System.Web.UI.WebControls.Label Label_nadpis;
        protected TRadGrid grid;

        public HrPruchody()
        {
            IdPrava = 446; //Průchody testů
        }

        protected void Page_Load(object sender, EventArgs e) {
            base.Page_Load(sender, e);

        }
        
        /// <summary>
        /// The selected dates are cast from nullable, so binding throws InvalidOperationException
        /// if either bound of the range is empty.
        /// </summary>
        protected void grid_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            ((RadGrid)sender).DataSource = new DefSestavyHrPruchody().Retrieve((DateTime)grid.Datum.SelectedDatumOd, (DateTime)grid.Datum.SelectedDatumDo, false);

        }
    }
}
