// JMHZ form schema (http://schemas.cssz.cz/JMHZ/form/1.0) types that the generated classes beside
// this file and eXmlForms name as members; no caller reads their content, so they carry none.
namespace Timesheet.Bol.Reference.TypPliStr
{
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class rocniUhrnyType { }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class mzdaCistaOdlozenyPrijemType { }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class zdravPojZamestnavatelType { }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class zdravPojZamestnanecType { }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class osobaType { }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.cssz.cz/JMHZ/form/1.0")]
    public partial class prohlaseniPoplatnikaDaneTypeZvyhodneniDetiMesicVyzivovaneDite { }
}
