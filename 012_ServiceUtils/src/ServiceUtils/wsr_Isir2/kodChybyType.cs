namespace ServiceUtils.wsr_Isir2 {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://isirws.cca.cz/types/")]
    public enum kodChybyType {
        
        WS1,
        
        WS2,
        
        WS3,
        
        WS4,
        
        SQL1,
        
        SERVER1,
    }
}
