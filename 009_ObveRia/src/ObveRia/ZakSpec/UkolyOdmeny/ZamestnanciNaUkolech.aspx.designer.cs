namespace ObveRia.ZakSpec.UkolyOdmeny
{
    public partial class ZamestnanciNaUkolech
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RAMP;

        protected global::System.Web.UI.WebControls.ObjectDataSource ODS_ukoly;

        protected global::AlriDor.WebControls.TRadComboBox TRCB_ukoly;

        protected global::System.Web.UI.WebControls.ObjectDataSource ODS_ukol;

        protected global::AlriDor.WebControls.TDataList TDL_ukol;

        protected global::AlriDor.WebControls.TRadGrid TRadGrid1;

        protected global::AlriDor.WebControls.TRadButton TRadButton1;

        protected global::AlriDor.WebControls.TRadButton TRadButton2;
    }
}
