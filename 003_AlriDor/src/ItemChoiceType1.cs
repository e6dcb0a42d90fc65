using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:isvs:cssz:schemas:IkreNpMessages:v1", IncludeInSchema=false)]
public enum ItemChoiceType1 {
    
    /// <remarks/>
    NarizenaKarantena,
    
    /// <remarks/>
    NemuzePecovatODite,
    
    /// <remarks/>
    Onemocnela,
}
