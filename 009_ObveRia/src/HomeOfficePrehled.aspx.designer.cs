public partial class Sestavy_HomeOfficePrehled
{
    protected global::AlriDor.WebControls.TRadGrid TRG_HomeOffice;
}
