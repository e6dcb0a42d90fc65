/*
 * Loads every dch_kody row into Polozky as DchKod items, then derives lookups from their
 * identifications. A single-code field holds the Vyr_kod of the first match, or 0 when none
 * matches. A list field holds matching codes enclosed in pipes, so codes 12 and 31 give "|12|31|"
 * and no match gives "|". Only LoadParametrKodu fills the fields, and the items must be loaded
 * before _prvni and _seznam run, since both read Polozky.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// The attendance codes of table dch_kody (Globals.DchKody, cached): every code in Polozky and the
    /// codes of each identification (CisDchKody.IdentifikaceText) as "|kod|kod|" lists, "|" when empty.
    /// </summary>
    [Serializable]
    public class DchKodyPar
    {
        /// <summary>
        /// Ordered by vyr_kod, because the query sorts that way, so "first" in _prvni means the
        /// lowest code.
        /// </summary>
        public List<DchKod> Polozky = new List<DchKod>();
        public int KodPrac;
        public int KodOdchod;
        public int KodFondu;
        public int KodNS;
        public int KodDovolCelyDen;
        public int KodDovolPulDen;
        /// <summary>
        /// "|" is the empty list; the list fields start from it before loading.
        /// </summary>
        public string KodDovolHodiny = "|";
        public string KodDovolInterval = "|";
        public string KodNV = "|";
        public int KodNV1;
        public string KodNVN = "|";
        public string KodyNVS = "|";
        public string KodyAbs = "|";
        public string KodyPrac = "|";
        public string KodyPrest = "|";
        public string KodyGenPrest = "|";
        public string KodyPohot = "|";
        public string KodyPrescasu = "|";
        public string KodyPriplatku = "|";
        public string KodyStravne = "|";
        public string KodyOsPrekazekSk = "|";
        /// <summary>
        /// Unlike Odpoledni and Nocni, this holds one whole item rather than a code list.
        /// </summary>
        public DchKod Ranni = new DchKod();
        public string Odpoledni = "|";
        public string Nocni = "|";

        /// <summary>
        /// Builds a fresh instance on each call; nothing is shared between calls.
        /// </summary>
        public static DchKodyPar LoadParametrKodu()
        {
            DchKodyPar par = new DchKodyPar();
            // A NULL vyr_kod throws InvalidCastException. A NULL ident becomes 0. Every other
            // numeric column goes through _short and stays null, and "?? 0" turns it into 0. A
            // flag built with "== 1" is false when the column is NULL or holds any other number.
            foreach (DataRow row in SqlPrikaz.ExecuteCommand("select * from dch_kody order by vyr_kod").Rows)
                par.Polozky.Add(new DchKod
                {
                    Vyr_kod = Convert.ToInt32(row["vyr_kod"]),
                    Ident = Convert.ToInt16(row["ident"] == DBNull.Value ? 0 : row["ident"]),
                    Ident2 = _short(row["ident2"]),
                    Ident3 = _short(row["ident3"]),
                    MzdKod1 = _short(row["mzd_kod1"]),
                    MzdKod2 = _short(row["mzd_kod2"]),
                    MzdKod3 = _short(row["mzd_kod3"]),
                    ZkratkaCS = row["zkratka"] as string,
                    ZkratkaEN = row["zkratka"] as string,
                    NazevCS = row["nazev"] as string,
                    NazevEN = row["nazev"] as string,
                    Zpusob = row["zpusob"] as string,
                    Sumace = _short(row["sumace"]) ?? 0,
                    Term_poradi = _short(row["term_poradi"]) ?? 0,
                    Terminal = _short(row["terminal"]) == 1,
                    MesSumace = _short(row["mes_sumace"]) == 1,
                    PlanSmen = _short(row["plan_smen"]) ?? 0,
                    Prestavka = _short(row["prestavka"]) ?? 0,
                    PrestavkaRucni = _short(row["prestavka_rucni"]) == 1,
                    PPD = _short(row["ppd"]) == 1,
                    BarvaFore = row["barva_fore"] as string,
                    BarvaBack = row["barva_back"] as string,
                    Prenaset = _short(row["prenaset"]) ?? 0,
                    Kalendar = _short(row["kalendar"]) ?? 0,
                    Strava = _short(row["strava"]),
                    Podniky = row["podniky"] as string,
                    DruhyPom = row["druhy_pom"] as string,
                    ExtTerminal = row["ext_terminal"] as string,
                    Evidencni = _short(row["evidencni"]) == 1,
                    PlatnostDo = row["platnost_do"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["platnost_do"]),
                    Promenna = Enum.TryParse(Convert.ToString(row["promenna"]).Trim(), out ParVystupSloupec promenna) ? promenna : ParVystupSloupec.nespecifikovano,
                    PriplDPP = _short(row["pripl_dpp"]) ?? 0,
                    PriplCasCelou = _short(row["pripl_cas_celou"]) ?? 0,
                    Mzdzpm = _short(row["mzdzpm"]) ?? 0,
                });

            // Identification 7 gives the work code. Codes 3, 11 and 531 give the leave, fund and
            // KodNS codes.
            par.KodPrac = par._prvni(7);
            par.KodOdchod = par._prvni(3);
            par.KodFondu = par._prvni(11);
            par.KodNS = par._prvni(531);
            // Among codes with identification 521, the first with Zpusob "c" or "p" gives the
            // whole-day or half-day leave code, and 0 when no such code exists.
            par.KodDovolCelyDen = par._prvni(521, "c");
            par.KodDovolPulDen = par._prvni(521, "p");
            par.KodDovolHodiny = par._seznam(aa => aa.Idents.Contains(521) && aa.Zpusob == "h");
            par.KodDovolInterval = par._seznam(aa => aa.Idents.Contains(521) && aa.Zpusob == "i");
            par.KodNV = par._seznam(aa => aa.Idents.Contains(520));
            par.KodNV1 = par._prvni(520);
            par.KodyNVS = par._seznam(aa => aa.Idents.Contains(522));
            par.KodNVN = par._seznam(aa => aa.Idents.Contains(524));
            // Absence covers any identification from 500 through 599, and work covers 4 through 7,
            // bounds included.
            par.KodyAbs = par._seznam(aa => aa.Idents.Any(ii => ii >= 500 && ii <= 599));
            par.KodyPrac = par._seznam(aa => aa.Idents.Any(ii => ii >= 4 && ii <= 7));
            par.KodyPrest = par._seznam(aa => aa.Idents.Contains(2));
            par.KodyGenPrest = par._seznam(aa => aa.GenPrest);
            par.KodyPohot = par._seznam(aa => aa.Idents.Contains(234));
            par.KodyPrescasu = par._seznam(aa => aa.Idents.Contains(8));
            par.KodyPriplatku = par._seznam(aa => aa.Idents.Contains(10));
            // A null Strava counts as 0, so that code is left out.
            par.KodyStravne = par._seznam(aa => (aa.Strava ?? 0) > 0);
            // Built from OsPrekazkySk in the same pipe format, not from Polozky.
            par.KodyOsPrekazekSk = "|" + string.Concat(OsPrekazkySk.GetKodyOsPrekazek().Select(aa => aa + "|"));
            // Falls back to an empty DchKod, so Ranni is never null even when no code has
            // identification 4.
            par.Ranni = par.Polozky.FirstOrDefault(aa => aa.Idents.Contains(4)) ?? new DchKod();
            par.Odpoledni = par._seznam(aa => aa.Idents.Contains(5));
            par.Nocni = par._seznam(aa => aa.Idents.Contains(6));
            return par;
        }

        /// <summary>
        /// Returns the Vyr_kod of the first item with the identification. A null zpusob accepts any
        /// method, while a given one must match exactly. When nothing matches the result is 0.
        /// </summary>
        private int _prvni(short ident, string zpusob = null)
        {
            return Polozky.FirstOrDefault(aa => aa.Idents.Contains(ident) && (zpusob == null || aa.Zpusob == zpusob))?.Vyr_kod ?? 0;
        }

        /// <summary>
        /// The result starts with "|" and each matching code adds "kod|". For matches 5 and 8 the
        /// result is "|5|8|".
        /// </summary>
        private string _seznam(Func<DchKod, bool> podminka)
        {
            return "|" + string.Concat(Polozky.Where(podminka).Select(aa => aa.Vyr_kod + "|"));
        }

        /// <summary>
        /// DBNull becomes null and any other value is converted. A number outside the short range,
        /// such as 40000, throws OverflowException.
        /// </summary>
        private static short? _short(object value)
        {
            return value == DBNull.Value ? (short?)null : Convert.ToInt16(value);
        }
    }
}
