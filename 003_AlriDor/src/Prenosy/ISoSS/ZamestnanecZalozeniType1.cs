// ISoSS schema type (issue 6), written from the members its users set.
namespace AlriDor.Prenosy.ISoSS
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:cz:mvcr:isoss:schemas:Common:v1")]
    public partial class ZamestnanecZalozeniType1
    {
        /// <summary>
        /// Each property without an attribute is written as a child element named after the
        /// property, and a property left null is omitted from the output.
        /// </summary>
        public CisloPoradoveType Cislo { get; set; }
        public ZamestnanecIdExterniType ZamestnanecIdExterni { get; set; }
        public JmenoType Jmeno { get; set; }
        public PrijmeniType Prijmeni { get; set; }
        public TitulType TitulPred { get; set; }
        public TitulType TitulZa { get; set; }
        public NarozeniDatumType NarozeniDatum { get; set; }
        public StatType ObcanstviStatni { get; set; }
        public UradSluzebniIdType UradSluzebniId { get; set; }
        public OznaceniSluzebniType OznaceniSluzebni { get; set; }
        public SystemizaceMistoIdType SystemizaceMistoId { get; set; }
        public CinnostPopisType CinnostPopis { get; set; }
        public PomerType1 PomerSluzebni { get; set; }
        /// <summary>
        /// The XmlElement attribute on the array writes each entry as its own repeated
        /// ZkouskaUredniId element directly under this record, with no wrapping array element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZkouskaUredniId")]
        public ZkouskaUredniIdType[] ZkouskaUredniId { get; set; }
        public ZarazeniPlatoveType1 ZarazeniPlatove { get; set; }
        public UvazekZkraceniType UvazekZkraceni { get; set; }
        /// <summary>
        /// Email and NotifikaceEmail use two different types, EmailType1 and EmailType, so a value
        /// of one cannot be assigned to the other.
        /// </summary>
        public EmailType1 Email { get; set; }
        public EmailType NotifikaceEmail { get; set; }
        public VzdelaniType Vzdelani { get; set; }
        public TotoznostDokladType1 TotoznostDoklad { get; set; }
    }
}
