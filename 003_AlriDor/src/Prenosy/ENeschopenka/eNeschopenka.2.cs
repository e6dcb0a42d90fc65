/*
 * Holds one record as a flat set of public read/write auto-properties, with no constructor, logic
 * or validation. Any caller can set or read any value in any order. System is imported only for
 * the DateTime type.
 */
using System;

namespace AlriDor.Prenosy.ENeschopenka
{
    /// <summary>
    /// With no constructor, a new instance starts with every property at its type's default value.
    /// </summary>
    public class eNeschopenka
    {
        /// <summary>
        /// An int defaults to 0, so an unset id reads the same as a real zero.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// vs is a decimal, while variabilnisymbol below is a string, and nothing here keeps the
        /// two in step.
        /// </summary>
        public decimal vs { get; set; }
        /// <summary>
        /// Every DateTime property is non-nullable, so an unset date reads as DateTime.MinValue
        /// rather than null, and no order between paired from/to dates is checked.
        /// </summary>
        public DateTime datumod { get; set; }
        public DateTime datumdo { get; set; }
        public int idnotifikace { get; set; }
        public int idpripadu { get; set; }
        public DateTime datumvznikunotif { get; set; }
        public string cislorozhodnuti { get; set; }
        public string jmeno { get; set; }
        public string prijmeni { get; set; }
        public DateTime datumnarozeni { get; set; }
        public string rodnecislo { get; set; }
        public string nazevzamestnavatel { get; set; }
        public string variabilnisymbol { get; set; }
        public string koddruhucinnosti { get; set; }
        public string nazevdruhucinnosti { get; set; }
        public string identifikacnicislo { get; set; }
        public DateTime datumneschopenod { get; set; }
        public string nazevpzs { get; set; }
        public string jmenolekare { get; set; }
        public string icpulice { get; set; }
        public string icpcislopopisne { get; set; }
        public string icpcisloorientacni { get; set; }
        public string icpnazevobce { get; set; }
        public string icppostovnismerova { get; set; }
        public string icpkodstatu { get; set; }
        public string koddruhunemoci { get; set; }
        public string pracovniuraz { get; set; }
        public string urazjinaosoba { get; set; }
        public string alkoholomamnelatky { get; set; }
        public string ulice { get; set; }
        public string cislopopisne { get; set; }
        public string cisloorientacni { get; set; }
        public string nazevobce { get; set; }
        public string dodatek { get; set; }
        public string postovnismerovacic { get; set; }
        public string kodstatu { get; set; }
        public DateTime datumadresaod { get; set; }
        public DateTime datumadresado { get; set; }
        public DateTime datumvychazkyod { get; set; }
        public DateTime datumvychazkydo { get; set; }
        /// <summary>
        /// casod and casdo are plain strings, so any time text is stored as given, with no parsing.
        /// </summary>
        public string casod { get; set; }
        public string casdo { get; set; }
        public string typvety { get; set; }
        public DateTime datumneschopendo { get; set; }
        public DateTime datumvystavenikedn { get; set; }
        /// <summary>
        /// String properties default to null, so readers must handle a missing value.
        /// </summary>
        public string os_cislo { get; set; }
        public string cislo_pom { get; set; }
        public string kod { get; set; }
        public string c_dokladu { get; set; }
        public DateTime dat_od { get; set; }
        public string prizn_zprac { get; set; }
        public DateTime datum_zprac { get; set; }
        public DateTime obdobi_zprac { get; set; }
        public string zpracoval { get; set; }
        public string file { get; set; }

        /// <summary>
        /// zmenaatributu and poznamka accept any string, with no length or content limit enforced
        /// here.
        /// </summary>
        public string zmenaatributu { get; set; }

        public string poznamka { get; set; }
    }
}
