using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://isds.czechpoint.cz/v20", IncludeInSchema=false)]
public enum ItemsChoiceType {
    
    /// <remarks/>
    ciDoneBy,
    
    /// <remarks/>
    ciNewCapacity,
    
    /// <remarks/>
    ciNewFrom,
    
    /// <remarks/>
    ciNewTo,
    
    /// <remarks/>
    ciOldCapacity,
    
    /// <remarks/>
    ciOldFrom,
    
    /// <remarks/>
    ciOldTo,
    
    /// <remarks/>
    ciPDZID,
    
    /// <remarks/>
    ciRecipientID,
    
    /// <remarks/>
    ciTransID,
}
