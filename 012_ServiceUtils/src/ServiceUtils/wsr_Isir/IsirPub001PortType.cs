namespace ServiceUtils.wsr_Isir
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "urn:IsirPub001/wsdl", ConfigurationName = "wsr_Isir.IsirPub001PortType")]
    public interface IsirPub001PortType
    {
        [System.ServiceModel.OperationContractAttribute(Action = "", ReplyAction = "urn:IsirPub001/wsdl:IsirPub001SEI:getIsirPub0012Response")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getIsirPub0012Response getIsirPub0012(getIsirPub0012Request request);

        [System.ServiceModel.OperationContractAttribute(Action = "", ReplyAction = "urn:IsirPub001/wsdl:IsirPub001SEI:getIsirPub001Response")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        getIsirPub001Response getIsirPub001(getIsirPub001Request request);
    }
}
