using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/nem/DZNP/2025", IncludeInSchema=false)]
public enum ItemsChoiceTypeDZNP {
    
    /// <remarks/>
    DatumNarozeni,
    
    /// <remarks/>
    Prijmeni,
    
    /// <remarks/>
    RodneCislo,
}
