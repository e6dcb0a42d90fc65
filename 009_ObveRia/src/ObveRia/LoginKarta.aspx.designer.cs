namespace ObveRia
{
	public partial class LoginKarta
	{
		protected global::Telerik.Web.UI.RadFormDecorator RadFormDecorator1;

		protected global::System.Web.UI.WebControls.Label Label1;

		protected global::System.Web.UI.WebControls.Label ErrorLabel;

		protected global::System.Web.UI.WebControls.Label Label5;

		protected global::Telerik.Web.UI.RadTextBox TB_Karta;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl LoginAnimace;
	}
}
