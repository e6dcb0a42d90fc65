namespace ObveRia.Dokumenty
{
    public partial class Convertor
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy ramp;

        protected global::Telerik.Web.UI.RadAsyncUpload RadAsyncUpload1;

        protected global::Telerik.Web.UI.RadButton clear;

        protected global::Telerik.Web.UI.RadComboBox combo;

        protected global::Telerik.Web.UI.RadButton ExportTo_button;
    }
}
