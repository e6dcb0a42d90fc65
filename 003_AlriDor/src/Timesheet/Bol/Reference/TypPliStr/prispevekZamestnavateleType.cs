namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prispevekZamestnavateleType
    {

        private string prispevekZelSporeniOsvobField;

        private bool prispevekZelSporeniOsvobFieldSpecified;

        private string prispevekZelPojDlPeceField;

        private string prispevekPenzPripojField;

        private bool prispevekPenzPripojFieldSpecified;

        private string prispevekDoplnPenzPripojField;

        private bool prispevekDoplnPenzPripojFieldSpecified;

        private string prispevekPenzPojField;

        private bool prispevekPenzPojFieldSpecified;

        private string prispevekZivotPojField;

        private string prispevekDipField;
        public string prispevekZelSporeniOsvob
        {
            get
            {
                return this.prispevekZelSporeniOsvobField;
            }
            set
            {
                this.prispevekZelSporeniOsvobField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool prispevekZelSporeniOsvobSpecified
        {
            get
            {
                return this.prispevekZelSporeniOsvobFieldSpecified;
            }
            set
            {
                this.prispevekZelSporeniOsvobFieldSpecified = value;
            }
        }

        public string prispevekZelPojDlPece
        {
            get
            {
                return this.prispevekZelPojDlPeceField;
            }
            set
            {
                this.prispevekZelPojDlPeceField = value;
            }
        }

        public string prispevekPenzPripoj
        {
            get
            {
                return this.prispevekPenzPripojField;
            }
            set
            {
                this.prispevekPenzPripojField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool prispevekPenzPripojSpecified
        {
            get
            {
                return this.prispevekPenzPripojFieldSpecified;
            }
            set
            {
                this.prispevekPenzPripojFieldSpecified = value;
            }
        }

        public string prispevekDoplnPenzPripoj
        {
            get
            {
                return this.prispevekDoplnPenzPripojField;
            }
            set
            {
                this.prispevekDoplnPenzPripojField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool prispevekDoplnPenzPripojSpecified
        {
            get
            {
                return this.prispevekDoplnPenzPripojFieldSpecified;
            }
            set
            {
                this.prispevekDoplnPenzPripojFieldSpecified = value;
            }
        }

        public string prispevekPenzPoj
        {
            get
            {
                return this.prispevekPenzPojField;
            }
            set
            {
                this.prispevekPenzPojField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool prispevekPenzPojSpecified
        {
            get
            {
                return this.prispevekPenzPojFieldSpecified;
            }
            set
            {
                this.prispevekPenzPojFieldSpecified = value;
            }
        }

        public string prispevekZivotPoj
        {
            get
            {
                return this.prispevekZivotPojField;
            }
            set
            {
                this.prispevekZivotPojField = value;
            }
        }

        public string prispevekDip
        {
            get
            {
                return this.prispevekDipField;
            }
            set
            {
                this.prispevekDipField = value;
            }
        }
    }
}
