using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Systemizace;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Údaje pracovních poměrů (prac_pom). Pro období před aktuálním obdobím se čte záloha
    /// pom_zal (řádek s datum = první den období), jinak prac_pom. Pracovní místo k danému dni
    /// určuje prac_postup (platnost_od..platnost_do), bez něj prac_pom.
    /// </summary>
    public class Prac_pom
    {
        #region obecné čtení
        // Tabulka a podmínka pro období: před aktuálním obdobím záloha pom_zal.
        private static string _zdroj(DateTime? obdobi, DateTime? aktObdobi, ParametryPrikazu par)
        {
            DateTime akt = aktObdobi ?? Globals.AktObdobi;
            if (obdobi.HasValue && obdobi.Value.PrvniDen() < akt.PrvniDen())
            {
                par.Add("datum", obdobi.Value.PrvniDen(), DbType.DateTime);
                return "pom_zal WHERE datum = @datum AND ";
            }
            return "prac_pom WHERE ";
        }

        /// <summary>
        /// Hodnoty položek (sloupců) pracovního poměru. Chybějící hodnota je DBNull. Vrací počet
        /// nalezených řádků (0 nebo 1).
        /// </summary>
        public static int GetPolozky(decimal os_cislo, short cislo_pom, string[] polozky, out object[] hodnoty)
        {
            return GetPolozky(os_cislo, cislo_pom, polozky, null, out hodnoty, null);
        }

        public static int GetPolozky(decimal os_cislo, short cislo_pom, string[] polozky, DateTime? obdobi, out object[] hodnoty)
        {
            return GetPolozky(os_cislo, cislo_pom, polozky, obdobi, out hodnoty, null);
        }

        /// <summary>
        /// Hodnoty položek prvního pracovního poměru zaměstnance platného ke dni (období dne).
        /// </summary>
        public static int GetPolozky(decimal os_cislo, string[] polozky, DateTime den, out object[] hodnoty)
        {
            List<StrPracPom> pomery = GetPomery(os_cislo, den);
            if (pomery.Count == 0)
            {
                hodnoty = Enumerable.Repeat((object)DBNull.Value, polozky.Length).ToArray();
                return 0;
            }
            return GetPolozky(os_cislo, pomery[0].CisloPom, polozky, den.PrvniDen(), out hodnoty);
        }

        /// <param name="aktObdobi">První den aktuálního období; null = Globals.AktObdobi.</param>
        public static int GetPolozky(decimal os_cislo, short cislo_pom, string[] polozky, DateTime? obdobi, out object[] hodnoty, DateTime? aktObdobi)
        {
            hodnoty = Enumerable.Repeat((object)DBNull.Value, polozky.Length).ToArray();
            foreach (string p in polozky)
                _kontrolaSloupce(p);
            ParametryPrikazu par = new ParametryPrikazu();
            string sql = "SELECT " + string.Join(", ", polozky) + " FROM " + _zdroj(obdobi, aktObdobi, par) + "os_cislo = @os_cislo AND cislo_pom = @cislo_pom";
            par.Add("os_cislo", os_cislo);
            par.Add("cislo_pom", cislo_pom);
            using (IDataReader r = SqlPrikaz.ExecuteReader(sql, ref par))
            {
                if (!r.Read())
                    return 0;
                for (int i = 0; i < polozky.Length; i++)
                    hodnoty[i] = r.GetValue(i);
                return 1;
            }
        }

        /// <summary>
        /// Denní hodnoty (prac_pom_den, sloupce ppd_...) platné ke dni; bez denního záznamu
        /// hodnoty poměru (sloupec bez předpony ppd_).
        /// </summary>
        public static int GetPolozkyDen(decimal os_cislo, short cislo_pom, string[] polozky, DateTime den, out object[] hodnoty)
        {
            hodnoty = Enumerable.Repeat((object)DBNull.Value, polozky.Length).ToArray();
            foreach (string p in polozky)
                _kontrolaSloupce(p);
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo }, { "cislo_pom", cislo_pom }, { "den", den.Date, DbType.DateTime } };
            using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT " + string.Join(", ", polozky) + " FROM prac_pom_den WHERE os_cislo = @os_cislo " +
                "AND cislo_pom = @cislo_pom AND datum = @den", ref par))
            {
                if (r.Read())
                {
                    for (int i = 0; i < polozky.Length; i++)
                        hodnoty[i] = r.GetValue(i);
                    return 1;
                }
            }
            string[] sloupce = polozky.Select(p => p.StartsWith("ppd_") ? p.Substring(4) : p).ToArray();
            return GetPolozky(os_cislo, cislo_pom, sloupce, den, out hodnoty);
        }

        // Názvy položek se skládají do SQL, proto jen identifikátory.
        private static void _kontrolaSloupce(string sloupec)
        {
            if (string.IsNullOrEmpty(sloupec) || !sloupec.All(c => char.IsLetterOrDigit(c) || c == '_'))
                throw new ArgumentException("Neplatný název položky pracovního poměru: " + sloupec);
        }

        private static object _polozka(decimal os_cislo, short cislo_pom, string polozka, DateTime? obdobi)
        {
            object[] h;
            GetPolozky(os_cislo, cislo_pom, new[] { polozka }, obdobi, out h);
            return h[0];
        }

        private static string _text(object o)
        {
            return (o == null || o == DBNull.Value) ? null : Convert.ToString(o).Trim();
        }

        private static decimal _cislo(object o)
        {
            return (o == null || o == DBNull.Value) ? 0m : Convert.ToDecimal(o);
        }

        private static short? _short(object o)
        {
            return (o == null || o == DBNull.Value) ? (short?)null : Convert.ToInt16(o);
        }
        #endregion

        #region platnost poměrů
        // Poměry platné ke dni (nástup nejpozději ten den, bez ukončení nebo ukončení nejdříve ten den), podle čísla poměru.
        private static List<short> _platnePomery(decimal os_cislo, DateTime den)
        {
            List<short> list = new List<short>();
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo }, { "den", den.Date, DbType.DateTime } };
            using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT cislo_pom FROM prac_pom WHERE os_cislo = @os_cislo AND datum_nastupu <= @den " +
                "AND (datum_ukonc IS NULL OR datum_ukonc >= @den) ORDER BY cislo_pom", ref par))
            {
                while (r.Read())
                    list.Add(Convert.ToInt16(r.GetValue(0)));
            }
            return list;
        }

        /// <summary>
        /// Číslo poměru platného ke dni (první podle čísla); 0, když žádný neplatí.
        /// </summary>
        public static short Platny_Pomer(decimal os_cislo, DateTime den)
        {
            List<short> list = _platnePomery(os_cislo, den);
            return list.Count > 0 ? list[0] : (short)0;
        }

        /// <summary>
        /// Poměr platný ke dni i s jeho střediskem a druhem poměru; false, když žádný neplatí.
        /// </summary>
        public static bool Platny_Pomer(decimal os_cislo, DateTime den, out short cislo_pom, out string druh_pom, out string prac_str)
        {
            cislo_pom = Platny_Pomer(os_cislo, den);
            druh_pom = null;
            prac_str = null;
            if (cislo_pom == 0)
                return false;
            object[] h;
            GetPolozky(os_cislo, cislo_pom, new[] { "druh_pom", "prac_str" }, out h);
            druh_pom = _text(h[0]);
            prac_str = _text(h[1]);
            return true;
        }

        /// <summary>
        /// Zda má zaměstnanec ke dni platný poměr; jeho číslo vrací v cislo_pom.
        /// </summary>
        public static bool Platny_Pomer(decimal os_cislo, DateTime den, out short cislo_pom)
        {
            return Platny_Pomer_Den(os_cislo, den, out cislo_pom);
        }

        public static bool Platny_Pomer_Den(decimal os_cislo, DateTime den, out short cislo_pom)
        {
            cislo_pom = Platny_Pomer(os_cislo, den);
            return cislo_pom != 0;
        }

        /// <summary>
        /// Poslední poměr, který začal nejpozději ke dni (i ukončený); 0, když žádný není.
        /// </summary>
        public static short PosledniPlatnyPomer(decimal os_cislo, DateTime den)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo }, { "den", den.Date, DbType.DateTime } };
            object o = SqlPrikaz.ExecuteScalar("SELECT MAX(cislo_pom) FROM prac_pom WHERE os_cislo = @os_cislo AND datum_nastupu <= @den", ref par);
            return (o == null || o == DBNull.Value) ? (short)0 : Convert.ToInt16(o);
        }

        /// <summary>
        /// Zda poměr platí ke dni.
        /// </summary>
        public static bool PlanostPomeru(decimal os_cislo, short cislo_pom, DateTime den)
        {
            return _platnePomery(os_cislo, den).Contains(cislo_pom);
        }

        /// <summary>
        /// Zda poměr platí aspoň jeden den v měsíci daného období.
        /// </summary>
        public static bool PlanostPomeruObdobi(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            DateTime nastup;
            DateTime? ukonc;
            if (!Get_datum_nastupu_ukonc(os_cislo, cislo_pom, out nastup, out ukonc))
                return false;
            return nastup <= obdobi.PosledniDen() && (ukonc == null || ukonc.Value >= obdobi.PrvniDen());
        }

        /// <summary>
        /// Datum nástupu a ukončení poměru; false, když poměr není.
        /// </summary>
        public static bool Get_datum_nastupu_ukonc(decimal os_cislo, short cislo_pom, out DateTime datum_nastupu, out DateTime? datum_ukonc)
        {
            return Get_datum_nastupu_ukonc(os_cislo, cislo_pom, null, out datum_nastupu, out datum_ukonc);
        }

        public static bool Get_datum_nastupu_ukonc(decimal os_cislo, short cislo_pom, DateTime? obdobi, out DateTime datum_nastupu, out DateTime? datum_ukonc)
        {
            object[] h;
            int n = GetPolozky(os_cislo, cislo_pom, new[] { "datum_nastupu", "datum_ukonc" }, obdobi, out h);
            datum_nastupu = (h[0] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(h[0]);
            datum_ukonc = (h[1] == DBNull.Value) ? (DateTime?)null : Convert.ToDateTime(h[1]);
            return n > 0;
        }

        /// <summary>
        /// Poměry zaměstnance platné aspoň jeden den v intervalu.
        /// </summary>
        public static List<OSC_POMER> GetPomeryVObdobi(decimal os_cislo, DateTime od, DateTime @do)
        {
            List<OSC_POMER> list = new List<OSC_POMER>();
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo }, { "od", od.Date, DbType.DateTime }, { "do", @do.Date, DbType.DateTime } };
            using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT cislo_pom, datum_nastupu, datum_ukonc FROM prac_pom WHERE os_cislo = @os_cislo " +
                "AND datum_nastupu <= @do AND (datum_ukonc IS NULL OR datum_ukonc >= @od) ORDER BY cislo_pom", ref par))
            {
                while (r.Read())
                    list.Add(new OSC_POMER() { Os_cislo = os_cislo, Cislo_pom = Convert.ToInt16(r.GetValue(0)), DatumNastupu = Convert.ToDateTime(r.GetValue(1)),
                        DatumUkonc = r.IsDBNull(2) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(2)) });
            }
            return list;
        }
        #endregion

        #region seznamy poměrů
        /// <summary>
        /// Všechny poměry zaměstnance s druhem a pracovním místem.
        /// </summary>
        public static List<prac_pomer> GetPomery(decimal os_cislo)
        {
            List<prac_pomer> list = new List<prac_pomer>();
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo } };
            using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT p.cislo_pom, d.vyznam, m.naz_pracmist, p.datum_nastupu, p.datum_ukonc FROM prac_pom p " +
                "LEFT OUTER JOIN cis_druh_pom d ON p.druh_pom_j = d.uziv_druh LEFT OUTER JOIN prac_mist m ON p.id_pracmist = m.id_pracmist " +
                "WHERE p.os_cislo = @os_cislo ORDER BY p.cislo_pom", ref par))
            {
                while (r.Read())
                    list.Add(new prac_pomer() {
                        os_cislo = os_cislo,
                        cislo_pom = Convert.ToInt16(r.GetValue(0)),
                        druh_nazev = _text(r.GetValue(1)),
                        naz_mist = _text(r.GetValue(2)),
                        nastup = r.IsDBNull(3) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(3)),
                        vystup = r.IsDBNull(4) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(4))
                    });
            }
            return list;
        }

        /// <summary>
        /// Poměry zaměstnance platné ke dni.
        /// </summary>
        public static List<StrPracPom> GetPomery(decimal os_cislo, DateTime den)
        {
            return _strPracPom("p.os_cislo = @os_cislo", new ParametryPrikazu() { { "os_cislo", os_cislo } }, den);
        }

        /// <summary>
        /// Poměry na pracovním místě platné ke dni.
        /// </summary>
        public static List<StrPracPom> GetPomeryPodleMista(int id_pracmist, DateTime den)
        {
            return _strPracPom("p.id_pracmist = @id_pracmist", new ParametryPrikazu() { { "id_pracmist", id_pracmist } }, den)
                .Where(p => Get_id_mista_den(p.OsCislo, p.CisloPom, den) == id_pracmist).ToList();
        }

        private static List<StrPracPom> _strPracPom(string podminka, ParametryPrikazu par, DateTime den)
        {
            List<StrPracPom> list = new List<StrPracPom>();
            par.Add("den", den.Date, DbType.DateTime);
            using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT p.os_cislo, p.cislo_pom, p.id_pracmist, m.cis_pracmist, m.naz_pracmist, p.prac_str, s.nazev, " +
                "d.uziv_druh, d.sys_druh, d.vyznam FROM prac_pom p LEFT OUTER JOIN prac_mist m ON p.id_pracmist = m.id_pracmist " +
                "LEFT OUTER JOIN stred s ON p.prac_str = s.str LEFT OUTER JOIN cis_druh_pom d ON p.druh_pom_j = d.uziv_druh " +
                "WHERE " + podminka + " AND p.datum_nastupu <= @den AND (p.datum_ukonc IS NULL OR p.datum_ukonc >= @den) ORDER BY p.os_cislo, p.cislo_pom", ref par))
            {
                while (r.Read())
                    list.Add(new StrPracPom() {
                        OsCislo = Convert.ToDecimal(r.GetValue(0)),
                        CisloPom = Convert.ToInt16(r.GetValue(1)),
                        IdPracmista = r.IsDBNull(2) ? 0 : Convert.ToInt32(r.GetValue(2)),
                        CisPracmist = _text(r.GetValue(3)),
                        NazevPracmista = _text(r.GetValue(4)),
                        PracStr = _text(r.GetValue(5)),
                        NazPracStr = _text(r.GetValue(6)),
                        UzivDruh = _text(r.GetValue(7)),
                        SysDruh = _text(r.GetValue(8)),
                        VyznamDruh = _text(r.GetValue(9))
                    });
            }
            return list;
        }

        /// <summary>
        /// Poměry platné ke dni jako tabulka (sloupce prac_pom s aliasem a a pracovnici s aliasem b),
        /// s doplňující podmínkou; prava = jen zaměstnanci, ke kterým má uživatel řádková práva.
        /// </summary>
        public static DataTable GetPomery(string nazev, DateTime den, string podminka, bool prava, ParametryPrikazu parametry)
        {
            ParametryPrikazu par = parametry ?? new ParametryPrikazu();
            par.Add("den_pomery", den.Date, DbType.DateTime);
            string sql = "SELECT a.*, b.prijmeni, b.jmeno FROM prac_pom a, pracovnici b WHERE a.os_cislo = b.os_cislo AND a.datum_nastupu <= @den_pomery " +
                "AND (a.datum_ukonc IS NULL OR a.datum_ukonc >= @den_pomery)";
            if (!string.IsNullOrEmpty(podminka))
                sql += " AND (" + podminka + ")";
            sql += " ORDER BY a.os_cislo, a.cislo_pom";
            DataTable dt = new DataTable(nazev);
            using (IDataReader r = SqlPrikaz.ExecuteReader(sql, ref par))
                dt.Load(r);
            if (prava)
            {
                List<decimal> pristupna = Globals.RadkovePrava.GetPristupnaOsCislaList();
                foreach (DataRow row in dt.Select())
                    if (!pristupna.Contains(Convert.ToDecimal(row["os_cislo"])))
                        dt.Rows.Remove(row);
            }
            return dt;
        }
        #endregion

        #region jednotlivé údaje
        /// <summary>
        /// Pracovní místo poměru ke dni: podle prac_postup, jinak podle prac_pom; 0, když není.
        /// </summary>
        public static int Get_id_mista_den(decimal os_cislo, short cislo_pom, DateTime den)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "os_cislo", os_cislo }, { "cislo_pom", cislo_pom }, { "den", den.Date, DbType.DateTime } };
            object o = SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM prac_postup WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND platnost_od <= @den " +
                "AND (platnost_do IS NULL OR platnost_do >= @den) AND id_pracmist IS NOT NULL ORDER BY platnost_od DESC", ref par);
            if (o == null || o == DBNull.Value)
                o = _polozka(os_cislo, cislo_pom, "id_pracmist", null);
            return (o == null || o == DBNull.Value) ? 0 : Convert.ToInt32(o);
        }

        /// <summary>
        /// Pracovní místo poměru platného ke dni.
        /// </summary>
        public static int Get_id_mista_den(decimal os_cislo, DateTime den)
        {
            short cp = Platny_Pomer(os_cislo, den);
            return cp == 0 ? 0 : Get_id_mista_den(os_cislo, cp, den);
        }

        public static string Get_prac_str(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            return _text(_polozka(os_cislo, cislo_pom, "prac_str", obdobi));
        }

        public static string Get_druh_pom(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            return _text(_polozka(os_cislo, cislo_pom, "druh_pom", obdobi));
        }

        /// <summary>
        /// Uživatelský druh poměru (cis_druh_pom.uziv_druh).
        /// </summary>
        public static string Get_druh_pom_j(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            return _text(_polozka(os_cislo, cislo_pom, "druh_pom_j", obdobi));
        }

        /// <summary>
        /// Význam uživatelského druhu poměru z číselníku.
        /// </summary>
        public static string Get_druh_pom_j_text(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            string druh = Get_druh_pom_j(os_cislo, cislo_pom, obdobi);
            if (druh == null)
                return null;
            ParametryPrikazu par = new ParametryPrikazu() { { "druh", druh } };
            return SqlPrikaz.ExecuteScalarString("SELECT vyznam FROM cis_druh_pom WHERE uziv_druh = @druh", par, null);
        }

        /// <summary>
        /// Kód docházky podle druhu poměru (cis_druh_pom.kod); null, když není.
        /// </summary>
        public static int? GetKodPodleDruhPomJ(decimal os_cislo, short cislo_pom)
        {
            string druh = Get_druh_pom_j(os_cislo, cislo_pom);
            if (druh == null)
                return null;
            ParametryPrikazu par = new ParametryPrikazu() { { "druh", druh } };
            object o = SqlPrikaz.ExecuteScalar("SELECT kod FROM cis_druh_pom WHERE uziv_druh = @druh", ref par);
            return (o == null || o == DBNull.Value) ? (int?)null : Convert.ToInt32(o);
        }

        public static decimal Get_hod_uvazek(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            return _cislo(_polozka(os_cislo, cislo_pom, "hod_uvazek", obdobi));
        }

        public static decimal Get_zak_uvazek(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            return _cislo(_polozka(os_cislo, cislo_pom, "zak_uvazek", obdobi));
        }

        public static string Get_rez_zakazka(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            return _text(_polozka(os_cislo, cislo_pom, "rez_zakazka", obdobi));
        }

        public static void Get_projekt_ukol(decimal os_cislo, short cislo_pom, DateTime obdobi, ref string projekt, ref string ukol)
        {
            object[] h;
            if (GetPolozky(os_cislo, cislo_pom, new[] { "projekt", "ukol" }, obdobi, out h) > 0)
            {
                projekt = _text(h[0]);
                ukol = _text(h[1]);
            }
        }

        public static int? Get_prac_kateg(decimal os_cislo, short cislo_pom, DateTime? obdobi = null)
        {
            object o = _polozka(os_cislo, cislo_pom, "prac_kateg", obdobi);
            return (o == null || o == DBNull.Value) ? (int?)null : Convert.ToInt32(o);
        }

        public static string Get_skupina_pracujicich(decimal os_cislo, short cislo_pom, DateTime den)
        {
            return _text(_polozka(os_cislo, cislo_pom, "skup_prac", den));
        }

        /// <summary>
        /// Typ kalendáře poměru v období.
        /// </summary>
        public static void Get_kal(decimal os_cislo, short cislo_pom, DateTime obdobi, out short? typ_kal)
        {
            typ_kal = _short(_polozka(os_cislo, cislo_pom, "typ_kal", obdobi));
        }

        /// <summary>
        /// Typ kalendáře, směna a úvazky poměru v období.
        /// </summary>
        public static void Get_kal_smena_uvazky(decimal os_cislo, short cislo_pom, DateTime obdobi, out short? typ_kal, out short? smena,
            out decimal? hod_uvazek, out decimal? zak_uvazek)
        {
            object[] h;
            GetPolozky(os_cislo, cislo_pom, new[] { "typ_kal", "smena", "hod_uvazek", "zak_uvazek" }, obdobi, out h);
            typ_kal = _short(h[0]);
            smena = _short(h[1]);
            hod_uvazek = h[2] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(h[2]);
            zak_uvazek = h[3] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(h[3]);
        }

        /// <summary>
        /// Os. číslo zpracovatele personalistiky poměru; 0, když není.
        /// </summary>
        public static decimal Get_Zprac_Pers(decimal os_cislo, short? cislo_pom)
        {
            return cislo_pom == null ? 0m : _cislo(_polozka(os_cislo, cislo_pom.Value, "zprac_pers", null));
        }

        /// <summary>
        /// Os. číslo mzdového účetního poměru; 0, když není.
        /// </summary>
        public static decimal Get_Zprac_Mzdy(decimal os_cislo, short? cislo_pom)
        {
            return cislo_pom == null ? 0m : _cislo(_polozka(os_cislo, cislo_pom.Value, "zprac_mzdy", null));
        }
        #endregion
    }
}
