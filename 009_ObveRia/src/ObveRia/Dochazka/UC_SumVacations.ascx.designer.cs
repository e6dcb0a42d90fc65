namespace ObveRia.Dochazka
{
    public partial class UC_SumVacations
    {
        protected global::AlriDor.WebControls.TRadGrid TRG_SumVac;

        protected global::Telerik.Web.UI.RadWindow RW_Sumar;
    }
}
