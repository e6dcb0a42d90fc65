using System;
using System.Web.UI.WebControls;
using AlriDor.Data;
using AlriDor.Sestavy;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Zadaný rok zúčtování
    /// </summary>
    [Serializable()]
    public class StrDefSestavy_sip001
    {
        /// <summary>
        /// Plain field rather than a property, so binding by property names never shows it, while
        /// binary serialization of this class still includes it.
        /// </summary>
        internal decimal zdrpod;

        /// <summary>
        /// Čislo střediska
        /// </summary>
        public string kmen_str { get; set; }
        /// <summary>
        /// Os.čislo zaměstnance
        /// </summary>
        public decimal os_cislo { get; set; }
        /// <summary>
        /// Příjmení
        /// </summary>
        public string prijmeni { get; set; }
        /// <summary>
        /// Jméno
        /// </summary>
        public string jmeno { get; set; }
        /// <summary>
        /// Hrubý příjem
        /// </summary>
        public decimal? hr_prijem { get; set; }
        /// <summary>
        /// Orezavaný hrubý příjem
        /// </summary>
        public decimal? odvod_zakl { get; set; }
        /// <summary>
        /// Zdravotní pojištění placené zaměstnancem
        /// </summary>
        public decimal? zdrpoj_odv { get; set; }
        /// <summary>
        /// Sociální pojištění placené zaměstnavatelem
        /// </summary>
        public decimal? soczav { get; set; }
        /// <summary>
        /// Zdravotní pojištění placené zaměstnavatelem
        /// </summary>
        public decimal? zdrzav { get; set; }
        /// <summary>
        /// Příspěvek na státní politiku
        /// </summary>
        public decimal? vzdelavani { get; set; }
        /// <summary>
        /// Příspěvek na státní sociální politiku
        /// </summary>
        public decimal? soc_prog { get; set; }
        /// <summary>
        /// Příspěvek na státní zdravotní politiku
        /// </summary>
        public decimal? lekar { get; set; }
        /// <summary>
        /// Náhrady
        /// </summary>
        public decimal? nahrady { get; set; }
        /// <summary>
        /// Přijem ze zahraničí snížený o soc.pojištěnní – u lokální srážkové daně (není žádoucí)
        /// </summary>
        public decimal? ost_prijem { get; set; }
        /// <summary>
        /// Přijem ze zahraničí snížený o daňě
        /// </summary>
        public decimal? extra { get; set; }
        /// <summary>
        /// Pracovní poměr
        /// </summary>
        public string prac_str { get; set; }
        /// <summary>
        /// Číslo pracovního poměru
        /// </summary>
        public short cislo_pom { get; set; }
        /// <summary>
        /// Druh pracovního poměru
        /// </summary>
        public string druh_pom_j { get; set; }
        /// <summary>
        /// Úvazek
        /// </summary>
        public decimal? hod_uvazek { get; set; }
        /// <summary>
        /// ID pracovního místa
        /// </summary>
        public int? id_pracmist { get; set; }
        /// <summary>
        /// Suma plateb
        /// </summary>
        public decimal? celkem { get; set; }
    }
}
