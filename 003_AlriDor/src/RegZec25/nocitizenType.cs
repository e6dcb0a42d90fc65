// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class nocitizenType
    {
        /// <summary>
        /// freeacc is written only when freeaccSpecified is true; otherwise the element is left out
        /// whatever its value.
        /// </summary>
        public simpleLType freeacc { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool freeaccSpecified { get; set; }
        public string permtype { get; set; }
        public string perm { get; set; }
        public string permid { get; set; }
        public string issue { get; set; }
        /// <summary>
        /// permfro and permto are written as dates without time, each behind its own flag, so one
        /// end of the range can be sent without the other.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime permfro { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool permfroSpecified { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime permto { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool permtoSpecified { get; set; }
    }
}
