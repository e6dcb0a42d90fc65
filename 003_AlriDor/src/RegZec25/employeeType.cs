// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class employeeType
    {
        /// <summary>
        /// String and class-typed members left null are omitted from the XML; the others become
        /// child elements named after the property.
        /// </summary>
        public string sqnr { get; set; }
        public string act { get; set; }
        /// <summary>
        /// dat has no DataType and no Specified flag, so it is always written as a full
        /// xs:dateTime, time included, even at its default.
        /// </summary>
        public System.DateTime dat { get; set; }
        public string dep { get; set; }
        public clientType client { get; set; }
        public compType comp { get; set; }
        public jobType job { get; set; }
        public inshType insh { get; set; }
        public factType fact { get; set; }
        public nocitizenType nocitizen { get; set; }
        /// <summary>
        /// Items go inside an attachs wrapper as attach elements, and null items are skipped rather
        /// than written as nil.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("attach", IsNullable=false)]
        public attachsTypeAttach[] attachs { get; set; }
        public unemplcompType unemplcomp { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime fro { get; set; }
        /// <summary>
        /// Setting fro alone is not enough, because the element is written only while froSpecified
        /// is true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool froSpecified { get; set; }
        public forinType forin { get; set; }
        public pensType pens { get; set; }
        public insoType inso { get; set; }
        public inspType insp { get; set; }
        public forinregType forinreg { get; set; }
    }
}
