namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class zvlastniSazbaDaneOdlozenyPrijemType : zvlastniSazbaDaneType
    {

        private string odmenaNerezidentField;

        private string srazenaDanNerezidentField;
        public string odmenaNerezident
        {
            get
            {
                return this.odmenaNerezidentField;
            }
            set
            {
                this.odmenaNerezidentField = value;
            }
        }

        public string srazenaDanNerezident
        {
            get
            {
                return this.srazenaDanNerezidentField;
            }
            set
            {
                this.srazenaDanNerezidentField = value;
            }
        }
    }
}
