namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class slevaZamestnanceType
    {

        private bool slevaZamestnanceEvidovanaField;

        private bool slevaZamestnanceEvidovanaFieldSpecified;

        private vyseSlevaZamestnanceType slevaZamestnanceField;

        private bool slevaZamestnanceOvoZelEvidovanaField;

        private bool slevaZamestnanceOvoZelEvidovanaFieldSpecified;

        private vyseSlevaZamestnanceType slevaZamestnanceOvoZelField;

        public bool slevaZamestnanceEvidovana
        {
            get
            {
                return this.slevaZamestnanceEvidovanaField;
            }
            set
            {
                this.slevaZamestnanceEvidovanaField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool slevaZamestnanceEvidovanaSpecified
        {
            get
            {
                return this.slevaZamestnanceEvidovanaFieldSpecified;
            }
            set
            {
                this.slevaZamestnanceEvidovanaFieldSpecified = value;
            }
        }

        public vyseSlevaZamestnanceType slevaZamestnance
        {
            get
            {
                return this.slevaZamestnanceField;
            }
            set
            {
                this.slevaZamestnanceField = value;
            }
        }

        public bool slevaZamestnanceOvoZelEvidovana
        {
            get
            {
                return this.slevaZamestnanceOvoZelEvidovanaField;
            }
            set
            {
                this.slevaZamestnanceOvoZelEvidovanaField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool slevaZamestnanceOvoZelEvidovanaSpecified
        {
            get
            {
                return this.slevaZamestnanceOvoZelEvidovanaFieldSpecified;
            }
            set
            {
                this.slevaZamestnanceOvoZelEvidovanaFieldSpecified = value;
            }
        }

        public vyseSlevaZamestnanceType slevaZamestnanceOvoZel
        {
            get
            {
                return this.slevaZamestnanceOvoZelField;
            }
            set
            {
                this.slevaZamestnanceOvoZelField = value;
            }
        }
    }
}
