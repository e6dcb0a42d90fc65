// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class pensType
    {
        public string typ { get; set; }
        /// <summary>
        /// tak is written as a date only, and only when takSpecified is true.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime tak { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool takSpecified { get; set; }
        /// <summary>
        /// early and reducedAge each need their own Specified flag set to true. Otherwise they are
        /// omitted even when a value was assigned.
        /// </summary>
        public simpleLType early { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool earlySpecified { get; set; }
        public simpleLType reducedAge { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reducedAgeSpecified { get; set; }
    }
}
