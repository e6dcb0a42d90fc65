namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class zalohaNaDanType
    {

        private string zakladDaneField;

        private string vypoctenaZalohaField;

        private string danZalohaPoSleveField;

        private string danBonusField;
        public string zakladDane
        {
            get
            {
                return this.zakladDaneField;
            }
            set
            {
                this.zakladDaneField = value;
            }
        }

        public string vypoctenaZaloha
        {
            get
            {
                return this.vypoctenaZalohaField;
            }
            set
            {
                this.vypoctenaZalohaField = value;
            }
        }

        public string danZalohaPoSleve
        {
            get
            {
                return this.danZalohaPoSleveField;
            }
            set
            {
                this.danZalohaPoSleveField = value;
            }
        }

        public string danBonus
        {
            get
            {
                return this.danBonusField;
            }
            set
            {
                this.danBonusField = value;
            }
        }
    }
}
