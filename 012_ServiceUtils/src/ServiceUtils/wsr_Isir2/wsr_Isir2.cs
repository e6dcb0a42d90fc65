namespace ServiceUtils.wsr_Isir2
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://isirws.cca.cz/", ConfigurationName = "wsr_Isir2.IsirWsCuzkPortType")]
    public interface IsirWsCuzkPortType
    {
        [System.ServiceModel.OperationContractAttribute(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getIsirWsCuzkDataResponse getIsirWsCuzkData(getIsirWsCuzkDataRequest request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://isirws.cca.cz/types/")]
    public enum filtrRazeniType
    {
        T,
        F,
    }
}
