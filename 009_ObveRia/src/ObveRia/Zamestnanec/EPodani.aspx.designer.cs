namespace ObveRia.Zamestnanec
{
    public partial class EPodani
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected global::Telerik.Web.UI.RadCodeBlock RadScriptBlock1;
        protected global::Telerik.Web.UI.RadWindow Window_xml;
        protected global::System.Web.UI.WebControls.Panel Panel_xml;
        protected global::System.Web.UI.WebControls.Literal Xml_text;
        protected global::Telerik.Web.UI.RadWindow RadWindow1;
        protected global::System.Web.UI.WebControls.Panel Panel1;
        protected global::AlriDor.WebControls.TRadButton TRadButton2;
        protected global::AlriDor.WebControls.TRadButton TRadButton3;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div1;
        protected global::System.Web.UI.HtmlControls.HtmlTable Table_cert;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox TB_cislo;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::AlriDor.WebControls.TRadButton TRB_Nahrat;
        protected global::AlriDor.WebControls.TRadButton TRB_Zmenit;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Zaslani_cap;
        protected global::System.Web.UI.HtmlControls.HtmlTable Table_zaslani;
        protected global::Telerik.Web.UI.RadAsyncUpload ImportXML;
        protected global::System.Web.UI.WebControls.Label Label_etype;
        protected global::System.Web.UI.WebControls.Label Error1;
        protected global::AlriDor.WebControls.TRadButton TRB_poslat;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Eneshopenka;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Div2;
        protected global::System.Web.UI.HtmlControls.HtmlTable Table_eneschopenka;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::AlriDor.WebControls.TRadDatePicker TRDP_Od;
        protected global::System.Web.UI.WebControls.Label Label6;
        protected global::AlriDor.WebControls.TRadDatePicker TRDP_Do;
        protected global::AlriDor.WebControls.TRadButton TRadButton5;
        protected global::Telerik.Web.UI.RadButton HiddenButtonXML;
        protected global::System.Web.UI.WebControls.CheckBox Testovaci;
        protected global::System.Web.UI.WebControls.CheckBox Neaktivni;
        protected global::AlriDor.WebControls.TRadGrid TRadGrid1;
    }
}
