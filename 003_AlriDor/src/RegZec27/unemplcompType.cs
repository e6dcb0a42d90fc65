// Schema type of the CSSZ REGZEC 2027 submission (issue 6), written from the members its users set.
namespace RegZec27
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.cssz.cz/REGZEC/2027")]
    public partial class unemplcompType
    {
        public string rsn { get; set; }
        public string typeempl { get; set; }
        /// <summary>
        /// XmlElement on an array writes each period as a repeated &lt;pensionperiod&gt; element
        /// directly inside this element, with no wrapper element as attachs has. A null array
        /// writes nothing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("pensionperiod")]
        public unemplcompTypePensionperiod[] pensionperiod { get; set; }
        public string rsnterempl { get; set; }
        /// <summary>
        /// belong and fullpay are emitted only when their Specified flags are true.
        /// </summary>
        public simpleLType belong { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool belongSpecified { get; set; }
        public simpleLType fullpay { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fullpaySpecified { get; set; }
        /// <summary>
        /// avgmonear is a string, so the caller decides how the amount is formatted in the XML.
        /// </summary>
        public string avgmonear { get; set; }
        public string rsnterrel { get; set; }
        public string replacement { get; set; }
        public string severencebenefit { get; set; }
        public string earlyterm { get; set; }
    }
}
