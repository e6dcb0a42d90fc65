namespace ObveRia.Zamestnanec
{
    public partial class PracPomer
    {
        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;

        protected global::AlriDor.WebControls.TDataList TDataList1;
    }
}
