namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class slevaZamestnavateleType
    {

        private bool slevaZamestnavateleEvidovanaField;

        private bool slevaZamestnavateleEvidovanaFieldSpecified;

        private slevaZamestnavateleRozpadType slevaZamestnavateleRozpadField;

        public bool slevaZamestnavateleEvidovana
        {
            get
            {
                return this.slevaZamestnavateleEvidovanaField;
            }
            set
            {
                this.slevaZamestnavateleEvidovanaField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool slevaZamestnavateleEvidovanaSpecified
        {
            get
            {
                return this.slevaZamestnavateleEvidovanaFieldSpecified;
            }
            set
            {
                this.slevaZamestnavateleEvidovanaFieldSpecified = value;
            }
        }

        public slevaZamestnavateleRozpadType slevaZamestnavateleRozpad
        {
            get
            {
                return this.slevaZamestnavateleRozpadField;
            }
            set
            {
                this.slevaZamestnavateleRozpadField = value;
            }
        }
    }
}
