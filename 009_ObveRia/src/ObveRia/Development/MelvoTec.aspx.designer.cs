namespace ObveRia.Development
{
    public partial class MelvoTec
    {
        protected global::AlriDor.WebControls.TRadButton testBtn;
        protected global::AlriDor.WebControls.TEmailForm mailtest;
    }
}
