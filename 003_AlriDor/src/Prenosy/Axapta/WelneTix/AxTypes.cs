/*
 * Plain data holders describe one employee taken from the source system: personal data, a
 * residence address, absences, and one PPVType per employment relation with its assigned and
 * superior work positions. Some properties are not stored but recomputed on every read: the birth
 * date from RodneCislo, the centre name from PracStr, and the personal numbers currently on a work
 * position. WelneTix_AX_WS.GetAXData turns a ZamestnanecType into one service request per PPV
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Prenosy.Axapta.WelneTix
{
    public class ZamestnanecType
    { 
        public string EvidCislo { get; set; }
        public decimal OsCislo { get; set; }
        public string RodneCislo { get; set; }
        /// <summary>
        /// Recomputed on every read by Funkce.F_RodneCislo.DatumNarozeni; null, later sent as an
        /// empty date, when RodneCislo is null, empty or whitespace.
        /// </summary>
        public DateTime? DatumNarozeni
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(RodneCislo))
                    return Funkce.F_RodneCislo.DatumNarozeni(RodneCislo);
                return null;
            }
        }
        public string TitulPred { get; set; }
        public string TitulZa { get; set; }
        public string Jmeno { get; set; }
        public string Prijmeni { get; set; }
        public string RodnePrijmeni { get; set; }
        public AdresaType AdresaPobytu { get; set; }     /// adresa pobytu
        public string BankovniUcet { get; set; }
        public string StPrisl { get; set; }
        public string KmenStr { get; set; }
        public DateTime OsobniUdajePosledniZmena { get; set; }
        public int SpolecnostID { get; set; }
        public string SpolecnostNazev { get; set; }
        public string SpolecnostICO { get; set; }
        public string SpolecnostSidloStatKod { get; set; }
        public string SpolecnostZdroj { get; set; }
        /// <summary>
        /// Copied into every request built for this employee; both null and empty give an empty
        /// absence array.
        /// </summary>
        public AbsenceType[] SeznamVyneti { get; set; }
        /// <summary>
        /// GetAXData builds one request per element and iterates this without a null check, so it
        /// must be set.
        /// </summary>
        public PPVType[] PPV { get; set; }
    }

    public class AdresaType
    {
        public string Ulice { get; set; }
        public string Mesto { get; set; }
        public string PSC { get; set; }
        public string StatKod { get; set; }
        public DateTime AdresaPosledniZmena { get; set; }
    }

    public class AbsenceType
    {
        public string DuvodKod { get; set; }
        public string DuvodNazev { get; set; }
        public DateTime PlatnostOd { get; set; }
        public DateTime? PlatnostDo { get; set; }
    }
    public class PracovniMistoType
    {
        public int ID { get; set; }
        public string Cislo { get; set; }
        public string Nazev { get; set; }
        public DateTime? PlatnostOd { get; set; }
        public DateTime? PlatnostDo { get; set; }
        /// <summary>
        /// Not cached: every read queries the relations on position ID valid today and projects
        /// their OsCislo, so two reads run two queries.
        /// </summary>
        public List<decimal> OsCisList
        {
            get
            {
                return _GetPersonalNumberListByWorkPosition(ID);
            }
        } // seznam os.cisel
        public DateTime PracovniMistoPosledniZmena { get; set; }

        /// <summary>
        /// Only ID is set here; callers fill the other properties.
        /// </summary>
        public PracovniMistoType(int aIdWp)
        {
            ID = aIdWp;
        }

        private List<decimal> _GetPersonalNumberListByWorkPosition(int aIdWp)
        {
            return Funkce.Prac_pom.GetPomeryPodleMista(aIdWp, DateTime.Today).Select(x => x.OsCislo).ToList();
        }
    }

    public class PPVType
    {
        public short CisloPom { get; set; }              /// evid. cislo pomeru
        public string PracovniPomerPoznamka { get; set; }  /// poznamka u pomeru
        public string PracStr { get; set; }           /// pjede se jen ev. cislo stredisky
        /// <summary>
        /// Looked up through Ciselniky.CisStredisko.Nazev on every read, keyed by PracStr.
        /// </summary>
        public string PracStrNazev { get {
                return Ciselniky.CisStredisko.Nazev(PracStr);
            } }

        public DateTime ZahajeniPracovnihoPomeru { get; set; }
        public string DruhPracovnihoPomeruKod { get; set; }
        public string DruhPracovnihoPomeruNazev { get; set; }
        public string DelkaUvazkuKod { get; set; }
        public string DelkaUvazkuNazev { get; set; }
        /// <summary>
        /// -1 is sent as an empty string; any other value is written with a dot separator, e.g. 0.5
        /// gives "0.5".
        /// </summary>
        public decimal ZakonnyUvazek { get; set; }
        /// <summary>
        /// Dereferenced without a null check when requests are built, so it must be present; the
        /// superior position may be null.
        /// </summary>
        public PracovniMistoType PracovniMistoPrirazene { get; set; }
        public PracovniMistoType PracovniMistoNadrizene { get; set; }
        public DateTime? DatumPlanovanehoOdchodu { get; set; }
        public DateTime? UkonceniPracovnihoPomeru { get; set; } // Datum ukončení prac. poměru
        public DateTime PracovniPomerPosledniZmena { get; set; } // datum poslední změny údajů o pracovním poměru
    }

    public class SendDataType
    {
        public ZamestnanecType zamestnanec { get; set; }
        public int[] DbArchID { get; set; }
        public string DbArchProcessState { get; set; }
    }

}
