using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:isvs:cssz:schemas:IkreVratDzNp:v1", IncludeInSchema=false)]
public enum ItemChoiceType2 {
    
    /// <remarks/>
    DatumOcekavanehoPorodu,
    
    /// <remarks/>
    DatumPorodu,
}
