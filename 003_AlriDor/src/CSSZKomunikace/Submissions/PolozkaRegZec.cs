/*
 * Maps one JSON record describing a register item onto six string properties, matched to the
 * source keys through Json.NET attribute names rather than the property names.
 */
using Newtonsoft.Json;

namespace AlriDor.CSSZKomunikace.Submissions
{
    public class PolozkaRegZec
    {
        /// <summary>
        /// This JSON key includes a trailing space, which must be kept for the match.
        /// </summary>
        [JsonProperty("ř ")]
        public string CisPolozky { get; set; }
        [JsonProperty("Název atributu")]
        public string NazevPolozky { get; set; }
        [JsonProperty("Popis")]
        public string PopisPolozky { get; set; }
        [JsonProperty("Umístění v aplikaci")]
        public string Umisteni { get; set; }
        [JsonProperty("Dohlašováno")]
        public string Dohlasovano { get; set; }
        [JsonProperty("Lze hlásit změnu")]
        public string LzeHlasitZmenu { get; set; }
    }
}
