using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace AlriDor.Prenosy.Candidate.DALVEREX
{
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(IncludeInSchema = false, Namespace = "http://www.onrea.net/ei_std_cd/2010-02-16")]
    public enum ItemsChoiceType
    {
        month,

        year,
    }

    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(IncludeInSchema = false, Namespace = "http://www.onrea.net/ei_std_cd/2010-02-16")]
    public enum ItemsChoiceType1
    {
        month,

        year,
    }
}
