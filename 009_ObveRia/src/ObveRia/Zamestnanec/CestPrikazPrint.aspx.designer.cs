namespace ObveRia.Zamestnanec
{
    public partial class CestPrikazPrint
    {
        protected global::ObveRia.Controls.CestovniPrikaz CP;
    }
}
