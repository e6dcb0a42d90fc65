// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class jobType
    {
        /// <summary>
        /// Each non-string member here has an XmlIgnore'd Specified flag. XmlSerializer writes the
        /// element only when that flag is true, and sets the flag to true on reading when the
        /// element is present.
        /// </summary>
        public string oid { get; set; }
        public string rel { get; set; }
        /// <summary>
        /// With DataType="date", fro, to and contractfro are written without any time of day.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime fro { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool froSpecified { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime to { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool toSpecified { get; set; }
        /// <summary>
        /// contractfro has its own flag, so setting froSpecified or toSpecified does not make it
        /// appear.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime contractfro { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool contractfroSpecified { get; set; }
        public string relat { get; set; }
        public string workmode { get; set; }
        /// <summary>
        /// cont, endbydeath, notstart and sme are gated the same way: while a flag is false, that
        /// element is omitted even if a value was assigned.
        /// </summary>
        public simpleLType cont { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool contSpecified { get; set; }
        public string place { get; set; }
        public jobTypeProf prof { get; set; }
        public jobTypePosition position { get; set; }
        public simpleLType endbydeath { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool endbydeathSpecified { get; set; }
        public simpleLType notstart { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool notstartSpecified { get; set; }
        public simpleLType sme { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool smeSpecified { get; set; }
        /// <summary>
        /// The remaining strings need no flag. Null omits the element, but an empty string still
        /// writes an empty element.
        /// </summary>
        public string relDetail { get; set; }
        public string preplace { get; set; }
        public string contractplace { get; set; }
        public string cit { get; set; }
        public string municode { get; set; }
    }
}
