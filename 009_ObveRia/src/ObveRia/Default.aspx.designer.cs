namespace ObveRia
{
    public partial class Default
    {
        protected global::System.Web.UI.WebControls.ObjectDataSource ODS_Oznameni;

        protected global::AlriDor.WebControls.TDataList TDataListOznameni;

        protected global::System.Web.UI.WebControls.ObjectDataSource ODS_Odkazy;

        protected global::AlriDor.WebControls.TDataList TDataListOdkazy;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell td_schvalene;

        protected global::Controls_SchvaleneNeprit schvalene;

        protected global::System.Web.UI.WebControls.ObjectDataSource ODS_VolnePozice;

        protected global::AlriDor.WebControls.TDataList TDataListVolnePozice;
    }
}
