namespace ObveRia.Controls
{
    public partial class VyhledaniZam
    {
        protected global::Telerik.Web.UI.RadComboBox RadComboBox_zam;
    }
}
