namespace ObveRia
{
    public partial class PublicPage
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

        protected global::System.Web.UI.HtmlControls.HtmlTable TablePage;

        protected global::System.Web.UI.WebControls.Panel Panel_top;

        protected global::System.Web.UI.WebControls.Panel P_flags_m;

        protected global::System.Web.UI.WebControls.Image I_Flags;

        protected global::System.Web.UI.WebControls.Panel Panel_zam;

        protected global::AlriDor.WebControls.TRadButton TIB_logo;

        protected global::System.Web.UI.WebControls.Panel Panel_loginfo;

        protected global::System.Web.UI.WebControls.Image Image2;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl video;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_img;

        protected global::System.Web.UI.WebControls.Panel P_UnloggedHolder;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder HlavniOblast;

        protected global::System.Web.UI.WebControls.Panel PanelBottom;

        protected global::System.Web.UI.WebControls.HyperLink HyperLink1;

        protected global::System.Web.UI.WebControls.Label L_Verze;

        protected global::Telerik.Web.UI.RadContextMenu RCM_flags;
    }
}
