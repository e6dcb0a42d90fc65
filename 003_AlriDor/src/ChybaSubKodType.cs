using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:isvs:cssz:schemas:IkrMessageTypes:v1")]
public enum ChybaSubKodType {
    /// <remarks/>
    PREKROCEN_CAS,
    
    /// <remarks/>
    PREKROCEN_SEZNAM,
    
    /// <remarks/>
    NENI_OPRAVNENI,
    
    /// <remarks/>
    NEPLATNY_CAS,
    
    /// <remarks/>
    NEPLATNA_VERZE,
    
    /// <remarks/>
    NENI_K_DISPOZICI,
    
    /// <remarks/>
    NEVALIDNI_DATA,
    
    /// <remarks/>
    APLIKACNI_CHYBA,
    
    /// <remarks/>
    SPECIFIKACE_V_POPISU,
}
