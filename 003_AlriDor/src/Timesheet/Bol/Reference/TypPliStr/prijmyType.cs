namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(prijmyOdlozenyPrijemType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(prijmyCinnostKSType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(prijmyBezPriznakuType))]
    public partial class prijmyType
    {

        private string zuctovanoCelkemField;

        private string osvobozenoCelkemField;

        public string zuctovanoCelkem
        {
            get
            {
                return this.zuctovanoCelkemField;
            }
            set
            {
                this.zuctovanoCelkemField = value;
            }
        }

        public string osvobozenoCelkem
        {
            get
            {
                return this.osvobozenoCelkemField;
            }
            set
            {
                this.osvobozenoCelkemField = value;
            }
        }
    }
}
