using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/JMHZ/form/1.0", IncludeInSchema=false)]
public enum ItemChoiceTypeII {
    
    /// <remarks/>
    ico,
    
    /// <remarks/>
    rodneCislo,
    
    /// <remarks/>
    zahranicniOsoba,
}
