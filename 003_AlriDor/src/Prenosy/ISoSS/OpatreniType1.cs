// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class OpatreniType1
    {
        /// <summary>
        /// With no XmlElement attributes, each property's name becomes its element name, and
        /// XmlSerializer leaves out any property that is null.
        /// </summary>
        public CisloPoradoveType Cislo { get; set; }
        public OpatreniKlicType1 Klic { get; set; }
        public OpatreniTypType Typ { get; set; }
        public SystemizaceMistoIdType SystemizaceMistoId { get; set; }
        public CinnostPopisType CinnostPopis { get; set; }
        /// <summary>
        /// TitulPred and TitulZa share TitulType but serialize as separate elements named after the
        /// properties.
        /// </summary>
        public TitulType TitulPred { get; set; }
        public TitulType TitulZa { get; set; }
        public UradSluzebniIdType UradSluzebniId { get; set; }
        public OznaceniSluzebniType OznaceniSluzebni { get; set; }
        public OznaceniSluzebniType OznaceniZastupce { get; set; }
        public OpatreniPomerType1 PomerSluzebni { get; set; }
        public ZarazeniPlatoveType1 ZarazeniPlatove { get; set; }
        public UvazekZkraceniType UvazekZkraceni { get; set; }
        public EmailType1 Email { get; set; }
        /// <summary>
        /// Typed as the base EmailType, so an EmailType1 assigned here, allowed by EmailType's
        /// XmlInclude, is written with an xsi:type attribute, unlike Email above.
        /// </summary>
        public EmailType NotifikaceEmail { get; set; }
        public VzdelaniType Vzdelani { get; set; }
        public OdbytneCastkaType OdbytneVraceneCastka { get; set; }
    }
}
