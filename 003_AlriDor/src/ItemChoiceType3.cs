using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:isvs:cssz:schemas:IkrMessageTypes:v1", IncludeInSchema=false)]
public enum ItemChoiceType3 {
    
    /// <remarks/>
    ChybaSubKod,
    
    /// <remarks/>
    VarovaniSubKod,
    
    /// <remarks/>
    VysledekSubKod,
}
