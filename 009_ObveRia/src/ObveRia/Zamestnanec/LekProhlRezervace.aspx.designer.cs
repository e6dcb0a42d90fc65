namespace ObveRia.Zamestnanec
{
    public partial class LekProhlRezZam
    {
        protected global::ObveRia.Controls.LekProhlRezervace LekProhlRez1;
    }
}
