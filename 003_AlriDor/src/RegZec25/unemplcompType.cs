// Schema type of the CSSZ REGZEC 2025 submission (issue 6), written from the members its users set.
namespace RegZec25
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2025")]
    public partial class unemplcompType
    {
        public string rsn { get; set; }
        public string typeempl { get; set; }
        public string rsnterempl { get; set; }
        public string rsnterrel { get; set; }
        /// <summary>
        /// belong and fullpay appear in the XML only while their Specified flags are true.
        /// </summary>
        public simpleLType belong { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool belongSpecified { get; set; }
        public simpleLType fullpay { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fullpaySpecified { get; set; }
        /// <summary>
        /// XmlElement on an array writes each item as a sibling pensionperiod element with no
        /// wrapper, unlike employeeType.attachs. A null array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("pensionperiod")]
        public unemplcompTypePensionperiod[] pensionperiod { get; set; }
        /// <summary>
        /// The remaining members are strings, so any number formatting is left to the caller, and
        /// null omits the element.
        /// </summary>
        public string avgmonear { get; set; }
        public string replacement { get; set; }
        public string goldenhandshake { get; set; }
        public string severancepay { get; set; }
        public string disposal { get; set; }
        public string earlyterm { get; set; }
    }
}
