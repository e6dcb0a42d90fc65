namespace ObveRia.Dochazka
{
    public partial class ChybyD4
    {
        protected global::AlriDor.WebControls.StrSkupDiv StrSkupDiv;

        protected global::AlriDor.WebControls.TRadGrid TRG;
    }
}
