namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class souhrnDataZecOdlozenyPrijemType
    {

        private prijmyOdlozenyPrijemType prijmyField;

        private zalohaNaDanType zalohaNaDanField;

        private zvlastniSazbaDaneOdlozenyPrijemType zvlastniSazbaDaneField;

        private bool prohlaseniPoplatnikaField;

        private prohlaseniPoplatnikaDaneType prohlaseniPoplatnikaDaneField;

        private rocniUhrnyType rocniUhrnyField;

        private mzdaCistaOdlozenyPrijemType mzdaCistaField;

        private zdravPojZamestnavatelType zdravPojZamestnavatelField;

        private zdravPojZamestnanecType zdravPojZamestnanecField;
        public prijmyOdlozenyPrijemType prijmy
        {
            get
            {
                return this.prijmyField;
            }
            set
            {
                this.prijmyField = value;
            }
        }

        public zalohaNaDanType zalohaNaDan
        {
            get
            {
                return this.zalohaNaDanField;
            }
            set
            {
                this.zalohaNaDanField = value;
            }
        }

        public zvlastniSazbaDaneOdlozenyPrijemType zvlastniSazbaDane
        {
            get
            {
                return this.zvlastniSazbaDaneField;
            }
            set
            {
                this.zvlastniSazbaDaneField = value;
            }
        }

        public bool prohlaseniPoplatnika
        {
            get
            {
                return this.prohlaseniPoplatnikaField;
            }
            set
            {
                this.prohlaseniPoplatnikaField = value;
            }
        }

        public prohlaseniPoplatnikaDaneType prohlaseniPoplatnikaDane
        {
            get
            {
                return this.prohlaseniPoplatnikaDaneField;
            }
            set
            {
                this.prohlaseniPoplatnikaDaneField = value;
            }
        }

        public rocniUhrnyType rocniUhrny
        {
            get
            {
                return this.rocniUhrnyField;
            }
            set
            {
                this.rocniUhrnyField = value;
            }
        }

        public mzdaCistaOdlozenyPrijemType mzdaCista
        {
            get
            {
                return this.mzdaCistaField;
            }
            set
            {
                this.mzdaCistaField = value;
            }
        }

        public zdravPojZamestnavatelType zdravPojZamestnavatel
        {
            get
            {
                return this.zdravPojZamestnavatelField;
            }
            set
            {
                this.zdravPojZamestnavatelField = value;
            }
        }

        public zdravPojZamestnanecType zdravPojZamestnanec
        {
            get
            {
                return this.zdravPojZamestnanecField;
            }
            set
            {
                this.zdravPojZamestnanecField = value;
            }
        }
    }
}
