using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace AlriDor.Prenosy.AxaptaService.JournalBatchService
{
    [GeneratedCodeAttribute("svcutil", "4.6.81.0"), System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2006/02/documents/QueryCriteria")]
    public enum Operator
    {

        Equal,

        NotEqual,

        Greater,

        GreaterOrEqual,

        Less,

        LessOrEqual,

        Range,
    }


    [GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public enum AxdEnum_AC_ImportStatus
    {

        Imported,

        Processed,

        Error,
    }

    [GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public enum AxdEnum_AxdEntityAction
    {

        create,

        update,

        replace,

        delete,
    }

    [GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public enum AxdEnum_XMLDocPurpose
    {

        Original,

        Duplicate,

        Proforma,
    }

    [GeneratedCodeAttribute("svcutil", "4.6.81.0")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/JournalBatch")]
    public enum AxdEnum_Timezone
    {

        GMTMINUS1200INTERNATIONALDATELINEWEST,

        GMTMINUS1100MIDWAYISLAND_SAMOA,

        GMTMINUS1000HAWAII,

        GMTMINUS0900ALASKA,

        GMTMINUS0800PACIFICTIME,

        GMTMINUS0800TIJUANA_BAJACALIFORNIA,

        GMTMINUS0700ARIZONA,

        GMTMINUS0700MOUNTAINTIME,

        GMTMINUS0700CHIHUAHUA_LAPAZ_MAZATLAN,

        GMTMINUS0600CENTRALAMERICA,

        GMTMINUS0600CENTRALTIME,

        GMTMINUS0600GUADALAJARA_MEXICOCITY,

        GMTMINUS0600SASKATCHEWAN,

        GMTMINUS0500BOGOTA_LIMA_QUITO_RIOBRANCO,

        GMTMINUS0500EASTERNTIME,

        GMTMINUS0500INDIANA,

        GMTMINUS0400ATLANTICTIME,

        GMTMINUS0400LAPAZ,

        GMTMINUS0400MANAUS,

        GMTMINUS0400SANTIAGO,

        GMTMINUS0430CARACAS,

        GMTMINUS0330NEWFOUNDLAND,

        GMTMINUS0300BRASILIA,

        GMTMINUS0300BUENOSAIRES_GEORGETOWN,

        GMTMINUS0300GREENLAND,

        GMTMINUS0300MONTEVIDEO,

        GMTMINUS0200MIDATLANTIC,

        GMTMINUS0100AZORES,

        GMTMINUS0100CAPEVERDIS,

        GMT_CASABLANCA_MONTROVIA_REYKJAVIK,

        GMT_DUBLIN_EDINBURGH_LISBON_LONDON,

        GMTPLUS0100_AMSTERDAM_BERLIN_BERN_ROME,

        GMTPLUS0100BELGRADE_BRATISLAVA_BUDAPEST,

        GMTPLUS0100BRUSSELS_COPENHAGEN_MADRID,

        GMTPLUS0100SARAJEVO_SKOPJE_WARSAW_ZAGREB,

        GMTPLUS0100WESTCENTRALAFRICA,

        GMTPLUS0200AMMAN,

        GMTPLUS0200ATHENS_BUCHAREST_ISTANBUL,

        GMTPLUS0200BEIRUT,

        GMTPLUS0200MINSK,

        GMTPLUS0200CAIRO,

        GMTPLUS0200HARARE_PRETORIA,

        GMTPLUS0200HELSINKI_KYIV_RIGA_VILNIUS,

        GMTPLUS0200JERUSALEM,

        GMTPLUS0200WINDHOEK,

        GMTPLUS0300BAGHDAD,

        GMTPLUS0300KUWAIT_RIYADH,

        GMTPLUS0300MOSCOW_STPETERSBURG_VOLGOGRAD,

        GMTPLUS0300NAIROBI,

        GMTPLUS0300TBILISI,

        GMTPLUS0330TEHRAN,

        GMTPLUS0400ABUDHABI_MUSCAT,

        GMTPLUS0400BAKU,

        GMTPLUS0400CAUCASUSSTANDARDTIME,

        GMTPLUS0400YEREVAN,

        GMTPLUS0430KABUL,

        GMTPLUS0500EKATERINBURG,

        GMTPLUS0500ISLAMABAD_KARACHI_TASHKENT,

        GMTPLUS0530CHENNAI_KOLKATA_MUMBAI,

        GMTPLUS0530SRIJAYAWARDENEPURA,

        GMTPLUS0545KATHMANDU,

        GMTPLUS0600ALMATY_NOVOSIBIRSK,

        GMTPLUS0600ASTANA_DHAKA,

        GMTPLUS0630_YANGON,

        GMTPLUS0700_BANGKOK_HANOI_JAKARTA,

        GMTPLUS0700KRASNOYARSK,

        GMTPLUS0800BEIJING_CHONGQING_HONGKONG,

        GMTPLUS0800IRKUTSK_ULAANBATAAR,

        GMTPLUS0800KUALALUMPUR_SINGAPORE,

        GMTPLUS0800PERTH,

        GMTPLUS0800TAIPEI,

        GMTPLUS0900OSAKA_SAPPORO_TOKYO,

        GMTPLUS0900SEOUL,

        GMTPLUS0900YAKUTSK,

        GMTPLUS0930ADELAIDE,

        GMTPLUS0930DARWIN,

        GMTPLUS1000BRISBANE,

        GMTPLUS1000CANBERRA_MELBOURNE_SYDNEY,

        GMTPLUS1000GUAM_PORTMORESBY,

        GMTPLUS1000HOBART,

        GMTPLUS1000VLADIVOSTOK,

        GMTPLUS1100MAGADAN_SOLOMONIS,

        GMTPLUS1200AUCKLAND_WELLINGTON,

        GMTPLUS1200FIJI_KAMCHATKA_MARSHALLIS,

        GMTPLUS1300NUKU_ALOFA,
    }
    /// <summary>
    /// Service Contract.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://schemas.microsoft.com/dynamics/2008/01/services", ConfigurationName = "JournalBatchService")]
    public interface JournalBatchService
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/read", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/readResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Prenosy.AxaptaService.JournalBatchService.schemas.microsoft.com.dynamics._2008._01.documents.Fault.AifFault), Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/readAifFaultFault" +
                    "", Name = "AifFault", Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [ServiceKnownType(typeof(AxdType_DateTime))]
        JournalBatchServiceReadResponse read(JournalBatchServiceReadRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/read", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/readResponse")]
        System.Threading.Tasks.Task<JournalBatchServiceReadResponse> readAsync(JournalBatchServiceReadRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findKeys", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findKeysResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Prenosy.AxaptaService.JournalBatchService.schemas.microsoft.com.dynamics._2008._01.documents.Fault.AifFault), Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findKeysAifFaultFault" +
                    "", Name = "AifFault", Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [ServiceKnownType(typeof(AxdType_DateTime))]
        JournalBatchServiceFindKeysResponse findKeys(JournalBatchServiceFindKeysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findKeys", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findKeysResponse")]
        System.Threading.Tasks.Task<JournalBatchServiceFindKeysResponse> findKeysAsync(JournalBatchServiceFindKeysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/find", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Prenosy.AxaptaService.JournalBatchService.schemas.microsoft.com.dynamics._2008._01.documents.Fault.AifFault), Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findAifFaultFault" +
                    "", Name = "AifFault", Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [ServiceKnownType(typeof(AxdType_DateTime))]
        JournalBatchServiceFindResponse find(JournalBatchServiceFindRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/find", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/findResponse")]
        System.Threading.Tasks.Task<JournalBatchServiceFindResponse> findAsync(JournalBatchServiceFindRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/delete", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/deleteResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Prenosy.AxaptaService.JournalBatchService.schemas.microsoft.com.dynamics._2008._01.documents.Fault.AifFault), Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/deleteAifFaultFault" +
                    "", Name = "AifFault", Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [ServiceKnownType(typeof(AxdType_DateTime))]
        AlriDor.Prenosy.AxaptaService.JournalBatchService.deleteResponse delete(JournalBatchServiceDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/delete", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/deleteResponse")]
        System.Threading.Tasks.Task<AlriDor.Prenosy.AxaptaService.JournalBatchService.deleteResponse> deleteAsync(JournalBatchServiceDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/create", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/createResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Prenosy.AxaptaService.JournalBatchService.schemas.microsoft.com.dynamics._2008._01.documents.Fault.AifFault), Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/createAifFaultFault" +
                    "", Name = "AifFault", Namespace = "http://schemas.microsoft.com/dynamics/2008/01/documents/Fault")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [ServiceKnownType(typeof(AxdType_DateTime))]
        JournalBatchServiceCreateResponse create(JournalBatchServiceCreateRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/create", ReplyAction = "http://schemas.microsoft.com/dynamics/2008/01/services/JournalBatchService/createResponse")]
        System.Threading.Tasks.Task<JournalBatchServiceCreateResponse> createAsync(JournalBatchServiceCreateRequest request);
    }
}
