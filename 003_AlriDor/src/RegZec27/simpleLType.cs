namespace RegZec27 {
    
    /// <summary>
    /// Typ pro zvolení "Ano / Ne"
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/baseTypes/v2")]
    public enum simpleLType {
        
        /// <remarks/>
        A,
        
        /// <remarks/>
        N,
    }
}
