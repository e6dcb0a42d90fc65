using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:isvs:cssz:schemas:IkreNpMessages:v1")]
public enum DruhDavkyNpType {
    
    /// <remarks/>
    M,
    
    /// <remarks/>
    T,
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    L,
    
    /// <remarks/>
    Z,
}
