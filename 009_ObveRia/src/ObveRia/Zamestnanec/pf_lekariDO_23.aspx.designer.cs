namespace ObveRia.Zamestnanec
{
    public partial class LekFormProLekare23
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::AlriDor.WebControls.TImageButton TIB_logo;
        protected global::System.Web.UI.WebControls.Label Label16;
        protected global::System.Web.UI.WebControls.Label L_Nadpis;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.ObjectDataSource odsHlavicka;
        protected global::System.Web.UI.WebControls.ObjectDataSource odsLekar;
        protected global::System.Web.UI.WebControls.Repeater rHlavicka;
        protected global::AlriDor.WebControls.TRadGrid TRadGrid1;
        protected global::System.Web.UI.WebControls.Repeater rPaticka;
    }
}
