namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prohlaseniPoplatnikaDaneType
    {

        private string zakladniSlevaField;

        private string zakladniSlevaInvalidita12Field;

        private string rozsirenaSlevaInvalidita3Field;

        private string slevaZTPPField;

        private string danoveZvyhodneniDetiMesicField;

        private prohlaseniPoplatnikaDaneTypeZvyhodneniDetiMesic zvyhodneniDetiMesicField;

        private string slevaDiteField;

        public string zakladniSleva
        {
            get
            {
                return this.zakladniSlevaField;
            }
            set
            {
                this.zakladniSlevaField = value;
            }
        }

        public string zakladniSlevaInvalidita12
        {
            get
            {
                return this.zakladniSlevaInvalidita12Field;
            }
            set
            {
                this.zakladniSlevaInvalidita12Field = value;
            }
        }

        public string rozsirenaSlevaInvalidita3
        {
            get
            {
                return this.rozsirenaSlevaInvalidita3Field;
            }
            set
            {
                this.rozsirenaSlevaInvalidita3Field = value;
            }
        }

        public string slevaZTPP
        {
            get
            {
                return this.slevaZTPPField;
            }
            set
            {
                this.slevaZTPPField = value;
            }
        }

        public string danoveZvyhodneniDetiMesic
        {
            get
            {
                return this.danoveZvyhodneniDetiMesicField;
            }
            set
            {
                this.danoveZvyhodneniDetiMesicField = value;
            }
        }

        public prohlaseniPoplatnikaDaneTypeZvyhodneniDetiMesic zvyhodneniDetiMesic
        {
            get
            {
                return this.zvyhodneniDetiMesicField;
            }
            set
            {
                this.zvyhodneniDetiMesicField = value;
            }
        }

        public string slevaDite
        {
            get
            {
                return this.slevaDiteField;
            }
            set
            {
                this.slevaDiteField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prohlaseniPoplatnikaDaneTypeZvyhodneniDetiMesic
    {

        private bool vyzivujeJinaOsobaField;

        private osobaType[] jineOsobyField;

        private prohlaseniPoplatnikaDaneTypeZvyhodneniDetiMesicVyzivovaneDite[] vyzivovaneDetiField;

        public bool vyzivujeJinaOsoba
        {
            get
            {
                return this.vyzivujeJinaOsobaField;
            }
            set
            {
                this.vyzivujeJinaOsobaField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("jinaOsoba", IsNullable = false)]
        public osobaType[] jineOsoby
        {
            get
            {
                return this.jineOsobyField;
            }
            set
            {
                this.jineOsobyField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("vyzivovaneDite", IsNullable = false)]
        public prohlaseniPoplatnikaDaneTypeZvyhodneniDetiMesicVyzivovaneDite[] vyzivovaneDeti
        {
            get
            {
                return this.vyzivovaneDetiField;
            }
            set
            {
                this.vyzivovaneDetiField = value;
            }
        }
    }
}
