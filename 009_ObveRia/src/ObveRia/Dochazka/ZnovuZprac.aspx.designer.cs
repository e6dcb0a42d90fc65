namespace ObveRia.Dochazka
{
    public partial class ZnovuZprac
    {
        protected global::AlriDor.WebControls.StrSkupDiv StrSkupDiv;

        protected global::AlriDor.WebControls.TRadGrid TRG;
    }
}
