namespace ObveRia.Development
{
    public partial class QuavoTo
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.TextBox textBox1;
    }
}
