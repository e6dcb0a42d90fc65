// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1")]
    [System.Xml.Serialization.XmlRootAttribute("ZamestnanecZalozeniDavkaV2", Namespace="urn:cz:mvcr:isoss:schemas:Integration:File:v1", IsNullable=false)]
    public partial class ZamestnanecZalozeniDavkaV2Type
    {
        /// <summary>
        /// SouborData holds the ZamestnanecZalozeniDavkaType2 batch, whose ZamestnanecZalozeni
        /// array carries the individual ZamestnanecZalozeniType1 records; SouborInfo and
        /// SouborMetadata sit beside it under the root element.
        /// </summary>
        public InfoType SouborInfo { get; set; }
        public ZamestnanecZalozeniDavkaType2 SouborData { get; set; }
        public MetadataType SouborMetadata { get; set; }
    }
}
