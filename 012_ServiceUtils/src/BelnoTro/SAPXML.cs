using System;
using System.IO;
using System.Data;
using System.Xml.Linq;
using System.Configuration;

using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;
using AlriDor.PracovniMista;
using ServiceUtils.ServiceSource.MIVARIX_CORE;

namespace BelnoTro
{
    public class SAPXML
    {
        #region Internal Attributes

        private string _cilReportu;   // Cesta a jmeno souboru reportu

        #endregion

        public SAPXML()
        {
        }

        #region Internal Methods
        /// <summary>
        /// Funkce pro vrácení elementu a prvky Zamestnanci.
        /// </summary>
        private XElement Zamestnanci(string aVarianta)
        {
            string zprava = "";
            DateTime now = DateTime.Today.Date;
            XElement zamestnanci = new XElement("Zamestnanci");
            Prac_pom cPompom = new Prac_pom();
            bool isAnonymization = true;  // jestli se jedná o anonymizaci

            this.ZapisReport("");
            this.ZapisReport("===== Zaměstnanci =====");
            this.ZapisReport("");

            DateTime refDate_StartPPVBefore;  // Datum
            DateTime refDate_EndPPVAfter;     // Datum
            string typePom = "";     // Vstupni nastaveni o jaky druh PPV se jedná. 

            // Zjistim nstaveni od jake doby jsou nacitany zacinajici PPV 
            refDate_StartPPVBefore = RefDate_StartPPVBefore(now, out zprava, out typePom);
            this.ZapisReport(zprava);

            // Zjistim nstaveni do jake doby jsou nacitany ukonceny PPV 
            refDate_EndPPVAfter = RefDate_EndPPVAfter(now, out zprava, out typePom);
            this.ZapisReport(zprava);

            // Zjistim jestli je nastaven filtr podle kmenových středisek
            string kmenStr = this.GetExportedCentres(out zprava);
            this.ZapisReport(zprava);

            long counter = 0;  // pocet zaznamu
            string filterKmenStr = "";
            string filterDatum = "";

            // Zjistim, jestli se nactou vsechny kontrakty nebo jenom primarni
            if (aVarianta == "cmsssap_primarycontracts")  // primarni
            {
                typePom = "primary";
                this.ZapisReport("- Exportují se primární kontrakty zaměstnance.");
            }
            else if (aVarianta == "cmsssap_activecontracts")  // Vesechny
            {
                typePom = "all";
                this.ZapisReport("- Exportují se všechny kontrakty zaměstnance.");
            }

            this.ZapisReport("");  // Radkovani

            // Start dates up to refDate_StartPPVBefore and end dates from refDate_EndPPVAfter
            // onwards are included, both bounds inclusive. A contract with no end date always
            // passes the end-date part of the filter.
            filterDatum = " AND prac_pom.datum_nastupu <= " + SqlPrikaz.DateTimeToString(refDate_StartPPVBefore)
                            + " AND (prac_pom.datum_ukonc >= " + SqlPrikaz.DateTimeToString(refDate_EndPPVAfter) + " OR prac_pom.datum_ukonc IS NULL)";

            // Pokud je nastavena kmenStr, filtruje se i podle ni.
            filterKmenStr = "";
            if (!string.IsNullOrEmpty(kmenStr))
            {
                // The configured centre list is inserted into the IN clause exactly as written, so
                // it must already be valid SQL list syntax, for example quoted values separated by
                // commas.
                filterKmenStr = " AND pracovnici.kmen_str IN (" + kmenStr + ")";
            }

            string psSql = "";   
            psSql = "SELECT pracovnici.os_cislo, pracovnici.jmeno, pracovnici.prijmeni, pracovnici.rodne_cislo, pracovnici.kmen_str, pracovnici.misto_narozeni, pracovnici.tr_ulice, pracovnici.tr_cislo, pracovnici.misto_trv, pracovnici.psc_trv, pracovnici.stat_adr, pracovnici.rodin_stav, pracovnici.st_prisl, pracovnici.druh_duchodu, pracovnici.datum_vystupu" +
                    ", prac_pom.cislo_pom, prac_pom.druh_pom, prac_pom.datum_nastupu, prac_pom.datum_ukonc, prac_pom.id_pracmist, prtl_users.login" +
                    " FROM pracovnici INNER JOIN prac_pom ON prac_pom.os_cislo = pracovnici.os_cislo LEFT OUTER JOIN prtl_users ON prtl_users.os_cislo = pracovnici.os_cislo" +
                    " WHERE 1 = 1" + filterDatum + filterKmenStr +
                    " ORDER BY pracovnici.os_cislo, prac_pom.cislo_pom";

            IDataReader readerSql = null;

            try
            {
                // 1. Vykonam vytvorenou zakladni SQL query a vstup zpracuji v cyklu a podle nej budu dalsi parametry doplnovat.
                readerSql = SqlPrikaz.ExecuteReader(psSql);
                while (readerSql.Read())
                {
                    object dbVal = null;
                    short cisloPomRaw;

                    // 1. Zkusim si zijska osCislo a cisloPom pro lepsi orientaci
                    decimal osCislo = (decimal)readerSql["os_cislo"];
                    // These casts unbox directly, so they hold only while the columns come back as
                    // decimal and short; any other provider type throws InvalidCastException here.
                    short cisloPom = (short)readerSql["cislo_pom"];

                    // 2. Urci se flag pro primarni kontrakt
                    string primarniKontrakt = "1";  // primarni

                    // 2.1. Pokud je datum ukonceni mensi nez dnesni datum, urci se platny pomer k datu ukonceni.
                    DateTime refDateKontrola = now;
                    DateTime? datumUkonc = GetNullOrData.GetDateTime(readerSql, "datum_ukonc");


                    if (datumUkonc != null)
                    {
                        if (datumUkonc < now)
                        {
                            refDateKontrola = (DateTime)datumUkonc;
                        }
                    }

                    // The contract valid on the check date decides whether the current row counts
                    // as primary. For a contract that has already ended, the check date is its end
                    // date, so the contract is compared with itself as it stood on its last day
                    // rather than with whatever is valid today.
                    Prac_pom.Platny_Pomer_Den(osCislo, refDateKontrola, out cisloPomRaw);

                    // In the "all" variant every row is exported and only flagged; in the
                    // "primary" variant rows that are not the valid contract are dropped. If
                    // aVarianta matches neither value, typePom keeps whatever RefDate_EndPPVAfter
                    // returned, which is never "all" or "primary", so every row is exported with
                    // PrimarniKontrakt = "1".
                    if (typePom == "all")  // pokud se nactaji vsechny kontrakty (vsechny ppv)
                    {
                        if (cisloPomRaw != cisloPom)  // pomer neni platnym pomerem k datu kontroly
                        {
                            primarniKontrakt = "0";  // neni primarni
                        }
                    }
                    else if (typePom == "primary")   // Pokud se nactaji pouze primarni kontrakty, pak musi byt aktualni cislo pomeru shodne s cislem pomeru z datasetu.
                    {
                        if (cisloPomRaw != cisloPom)   // pomer neni platnym pomerem k datu kontroly
                        {
                            continue;
                        }
                    }


                    // Druh duchodu
                    string duchodDruh = "";
                    dbVal = GetNullOrData.GetDbString(readerSql, "druh_duchodu");
                    if (dbVal != DBNull.Value)
                    {
                        duchodDruh = (string)dbVal;
                    }

                    // 1. Platnost od
                    dbVal = GetNullOrData.GetDbDateTime(readerSql, "datum_nastupu");
                    string datumNastupu = DBValueToString(osCislo, dbVal, "yyyyMMdd", "DatumNastupu");
                    // 2. Platnost do
                    dbVal = GetNullOrData.GetDbDateTime(readerSql, "datum_ukonc");
                    string datumUkonce = DBValueToString(osCislo, dbVal, "yyyyMMdd", "DatumUkonc");
                    // 3. Datum narození
                    dbVal = GetNullOrData.GetDbString(readerSql, "rodne_cislo");
                    // The birth date and the sex further down are both derived from this personal
                    // number. When it is empty, DatNar stays empty; what F_RodneCislo.Zena returns
                    // for an empty value decides the sex.
                    string rc_ = DBValueToString(osCislo, dbVal, "DatNar");
                    string datNar = "";
                    if (rc_ != "")
                    {
                        DateTime datumNarozeni = F_RodneCislo.DatumNarozeni(rc_);
                        datNar = datumNarozeni.ToString("yyyyMMdd");
                    }

                    // 4. persk
                    string persk = this.GetPersk(osCislo, cisloPom, duchodDruh);  // persk pro konkretni (ten hlavni) pomer

                    // 5. Kmenové stredisko
                    dbVal = GetNullOrData.GetDbString(readerSql, "kmen_str");
                    string stredisko = DBValueToString(osCislo, dbVal, "Stredisko");
                    // 6. Prac. misto + job ID

                    string pMistoPom = string.Empty;
                    string jobId = string.Empty;
                    // The workplace is looked up as of today, not as of the contract's end date,
                    // so an ended contract may report no workplace.
                    int idPracMist = Prac_pom.Get_id_mista_den(osCislo, cisloPom, now);
                    if (idPracMist > 0)
                    {
                        string cisloPracMist = PracMisto.CisloPM(idPracMist);
                        string nazevPracMist = PracMisto.NazevPM(idPracMist);
                        if (string.IsNullOrEmpty(cisloPracMist))
                            throw new Exception("Pracovní místo ID = " + idPracMist.ToString() + " nemá vyplněno číslo pracovního místa!");

                        pMistoPom = cisloPracMist.Trim() + " " + nazevPracMist.Trim();

                        // Only a workplace number with exactly one hyphen yields a job ID; zero
                        // hyphens or two or more fall through to the report message and leave
                        // JobID empty.
                        string[] arrFunc = cisloPracMist.Split('-');
                        if (arrFunc.Length == 2)
                        {
                            string jobId_prefix = arrFunc[0].Trim();
                            if (jobId_prefix.Length == 0)
                            {
                                ZapisReport(osCislo, "<JobID> - Délka řetězce pro určení JobID před pomlčkou je 0, nelze určit JobID. [" + cisloPracMist + "]. Hodnota elementu nebude vyplněna.");
                                jobId_prefix = string.Empty;
                            }
                            else
                            {
                                // The prefix is padded to four characters and then cut to two, so
                                // only its first two characters reach the job ID, and a
                                // one-character prefix gains a trailing zero. Example: "5-12"
                                // gives prefix "50", suffix "012" and job ID "81050012"; "123-4"
                                // gives "12" and "004", so "81012004".
                                jobId_prefix = jobId_prefix.PadRight(4, '0').Substring(0, 2);
                            }

                            string jobId_sufix = arrFunc[1].Trim();
                            // A suffix of up to three characters is left-padded with zeros to
                            // exactly three; a longer one is not cut, it blanks the whole job ID.
                            // A prefix of zero length or a suffix longer than three characters
                            // leaves JobID empty.
                            if (jobId_sufix.Length <= 3)
                            {
                                jobId_sufix = jobId_sufix.PadLeft(3, '0');
                            }
                            else
                            {
                                ZapisReport(osCislo, "<JobID> - Délka řetězce pro určení JobID za pomlčkou je > 3, nelze určit JobID. [" + cisloPracMist + "]. Hodnota elementu nebude vyplněna.");
                                jobId_sufix = string.Empty;
                            }

                            if (!(string.IsNullOrEmpty(jobId_prefix) || string.IsNullOrEmpty(jobId_sufix)))
                            {
                                jobId = "810" + jobId_prefix + jobId_sufix;
                            }
                        }
                        else
                        {
                            ZapisReport(osCislo, "<JobID> - Číslo pracovního místa není ve tvaru X-X. Hodnota elementu nebude vyplněna.");
                        }

                    }
                    else
                    {
                        ZapisReport(osCislo, "<JobID> - Pracovnímu poměru " + cisloPom.ToString() + " není přiřazeno pracovní místo. Hodnota elementu nebude vyplněna.");
                    }

                    // 7. Prijmeni
                    dbVal = GetNullOrData.GetDbString(readerSql, "prijmeni");
                    string prijmeni = DBValueToString(osCislo, dbVal, "Prijmeni");
                    // 8. Jmeno
                    dbVal = GetNullOrData.GetDbString(readerSql, "jmeno");
                    string jmeno = DBValueToString(osCislo, dbVal, "Jmeno");
                    // 9. Misto narozeni
                    dbVal = GetNullOrData.GetDbString(readerSql, "misto_narozeni");
                    string mistoNar = DBValueToString(osCislo, dbVal, "MistoNarozeni", isAnonymization);
                    // 10. Rodinny stav
                    dbVal = GetNullOrData.GetDbString(readerSql, "rodin_stav");
                    string rodinStav = DBValueToString(osCislo, dbVal, "RodinStav", isAnonymization);
                    // 11. Adresa bydliste
                    dbVal = GetNullOrData.GetDbString(readerSql, "tr_ulice");
                    string trUlice = DBValueToString(osCislo, dbVal, "TrUlice", isAnonymization);
                    dbVal = GetNullOrData.GetDbString(readerSql, "tr_cislo");
                    string trCislo = DBValueToString(osCislo, dbVal, "TrCislo", isAnonymization);
                    dbVal = GetNullOrData.GetDbString(readerSql, "misto_trv");
                    string trMisto = DBValueToString(osCislo, dbVal, "TrMisto", isAnonymization);
                    dbVal = GetNullOrData.GetDbString(readerSql, "psc_trv");
                    string trPsc = DBValueToString(osCislo, dbVal, "TrPSC", isAnonymization);
                    dbVal = GetNullOrData.GetDbString(readerSql, "stat_adr");
                    string trStat = DBValueToString(osCislo, dbVal, "TrStat");

                    // 12. Vzdelani
                    psSql = "SELECT max(stupen) FROM vzdelani WHERE os_cislo = " + osCislo.ToString();
                    dbVal = SqlPrikaz.ExecuteScalar(psSql);
                    string vzdelani = DBValueToString(osCislo, dbVal, "Vzdelani", isAnonymization);
                    // 13. Pohlavi
                    string pohlavi = "1";  // 1 - muž, 2 - žena
                    if (F_RodneCislo.Zena(rc_))
                    {
                        pohlavi = "2";
                    }
                    pohlavi = DBValueToString(osCislo, pohlavi, "Pohlavi", isAnonymization);
                    // 14. Statni prislusnost
                    dbVal = GetNullOrData.GetDbString(readerSql, "st_prisl");
                    string statPrisl = DBValueToString(osCislo, dbVal, "StatPrisl");
                    // Prevod na znakový kod
                    psSql = "SELECT kod_znakovy2 FROM cis_st_prisl WHERE kod_ciselny = '" + statPrisl.Replace("'", "''") + "'";
                    statPrisl = SqlPrikaz.ExecuteScalarString(psSql, "");
                    // 15. Zakladni tydenni uvazek a EMPCT
                    decimal ztu = 0;
                    decimal empct = 0;
                    this.ZakTydUvaz_empct(osCislo, cisloPom, ref ztu, ref empct);
                    // The weekly hours are blanked by anonymization, but Empct below is written
                    // unmasked.
                    string zakTydUvazek = DBValueToString(osCislo, ztu, "F2", "ZakTydUvazek", isAnonymization);
                    // 15. Active

                    short active = 1;

                    // 15.1. Datum vystupu a pokud je vyplnene pred dnesnim datem, hned je active == 3
                    dbVal = GetNullOrData.GetDbDateTime(readerSql, "datum_vystupu");
                    DateTime? datumVystupu = null;
                    if (dbVal != DBNull.Value)
                        datumVystupu = Convert.ToDateTime(dbVal);
                    // When datumVystupu is null, this comparison is false, so a person with no
                    // leave date goes on to the period check.
                    if (datumVystupu < DateTime.Today.Date)
                    {
                        active = 3;   // jiz je vyrazen
                    }
                    else
                    {
                        // Activity is checked for a single day only, the last day of the current
                        // processing period: here aOd and aDo are the same day.
                        DateTime now2 = Akt_obdobi.Get().PosledniDen();
                        active = this.Active(osCislo, now2, now2);
                    }


                    // 16. Rodne cislo
                    dbVal = GetNullOrData.GetDbString(readerSql, "rodne_cislo");
                    // The personal number is re-read only for its report line; the RodneCislo
                    // element is always written empty.
                    rc_ = DBValueToString(osCislo, dbVal, "RodneCislo");
                    // 17. Cislo Smlouvy (cislo pomeru)
                    string cisloKontraktu = DBValueToString(osCislo, cisloPom, "CisloKontraktu");
                    // 18. AccountUserName - login uzivatele
                    dbVal = GetNullOrData.GetDbString(readerSql, "login");
                    string accountUserName = DBValueToString(osCislo, dbVal, "AccountUserName");

                    ////////////////////////// Doplneni zaznamu /////////////////////////
                    counter++;
                    string osobniCislo = this.DBValueToString(osCislo, osCislo, "OsobniCislo");
                    XElement zamestnanec1 = new XElement("Zamestnanec");     // 1 xml zaznam
                    zamestnanec1.Add(new XElement("OsobniCislo", osobniCislo));
                    zamestnanec1.Add(new XElement("DatumNastupu", datumNastupu));
                    zamestnanec1.Add(new XElement("DatumUkonc", datumUkonce));
                    // Persg is a fixed value for every record.
                    zamestnanec1.Add(new XElement("Persg", "K"));    // Persg se dle sap zadani nyni vzdy posila "K"
                    zamestnanec1.Add(new XElement("Persk", persk));
                    zamestnanec1.Add(new XElement("Stredisko", stredisko));
                    zamestnanec1.Add(new XElement("PracMist", pMistoPom));
                    zamestnanec1.Add(new XElement("Prijmeni", prijmeni));
                    zamestnanec1.Add(new XElement("Jmeno", jmeno));
                    zamestnanec1.Add(new XElement("DatNar", datNar));
                    zamestnanec1.Add(new XElement("MistoNarozeni", mistoNar));
                    zamestnanec1.Add(new XElement("Pohlavi", pohlavi));
                    zamestnanec1.Add(new XElement("RodinStav", rodinStav));
                    zamestnanec1.Add(new XElement("StatPrisl", statPrisl));
                    zamestnanec1.Add(new XElement("TrUlice", trUlice));
                    zamestnanec1.Add(new XElement("TrCislo", trCislo));
                    zamestnanec1.Add(new XElement("TrMisto", trMisto));
                    zamestnanec1.Add(new XElement("TrPSC", trPsc));
                    zamestnanec1.Add(new XElement("TrStat", trStat));
                    // The decimal separator is forced to a dot whatever the current culture,
                    // because "F2" formatting follows the culture.
                    zamestnanec1.Add(new XElement("ZakTydUvazek", zakTydUvazek.Replace(',', '.')));
                    zamestnanec1.Add(new XElement("Empct", empct.ToString("F2").Replace(',', '.')));
                    zamestnanec1.Add(new XElement("L4000", ""));
                    zamestnanec1.Add(new XElement("Vzdelani", vzdelani));
                    zamestnanec1.Add(new XElement("Active", active));
                    zamestnanec1.Add(new XElement("RodneCislo", ""));
                    zamestnanec1.Add(new XElement("CisloKontraktu", cisloKontraktu));
                    zamestnanec1.Add(new XElement("PrimarniKontrakt", primarniKontrakt));
                    zamestnanec1.Add(new XElement("JobID", jobId));
                    zamestnanec1.Add(new XElement("AccountUserName", accountUserName));
                    zamestnanci.Add(zamestnanec1);

                }
            }
            finally
            {
                if (readerSql != null) { if (!readerSql.IsClosed) readerSql.Close(); readerSql.Dispose(); }
            }

            this.ZapisReport("Počet zpracovaných zaměstnanců: " + counter.ToString());
            return zamestnanci;
        }

        /// <summary>
        /// Funkce pro vrácení elementu a prvky Vedoucí.
        /// </summary>
        private XElement Vedouci()
        {
            this.ZapisReport("");
            this.ZapisReport("===== Vedoucí =====");
            this.ZapisReport("");
            XElement vedouci = new XElement("Vedouci");     // korenovy prvek
            string now = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            long counter = 0;  // pocet vedoucich

            string zprava = "";
            string kmenStrFilter = "";
            string kmenStr = this.GetExportedCentres(out zprava);
            this.ZapisReport(zprava);

            // Pokud je nastavena kmenStr, pouze tehdy se filtruje dle ni
            if (!string.IsNullOrEmpty(kmenStr))
            {
                kmenStrFilter = " AND c.hodnota IN (" + kmenStr +")";
            }
            ZapisReport("");

            string sql = "SELECT a.id_pracmist, c.hodnota FROM systemizace a, systemiz_podnik b, prac_mist_atrib c WHERE a.id_systemizace = b.id_systemizace AND b.navrh = 0 AND a.typ_polozky = 1 AND a.id_pracmist = c.id_pracmist AND c.cis_atributu = 1 AND ((b.datum_od <= " + now + " or b.datum_od is null) AND (b.datum_do >= " + now + " or b.datum_do is null))" + kmenStrFilter + " ORDER BY c.hodnota";
            string stredisko = "";
            IDataReader readerSql = null;

            try
            {
                // 1. Vykonam vytvorenou zakladni SQL query a vstup zpracuji v cyklu a podle nej budu dalsi parametry doplnovat.
                readerSql = SqlPrikaz.ExecuteReader(sql);
                while (readerSql.Read())
                {
                    int idPracmist = (int)readerSql["id_pracmist"];
                    // The centre is re-read through PracMisto as of today instead of using
                    // c.hodnota from the query, so the two values may differ.
                    string stPm = PracMisto.AtributPM(idPracmist, 1, DateTime.Today.Date);
                    if (string.IsNullOrEmpty(stPm))
                    {
                        PracMisto pMisto = new PracMisto(idPracmist);
                        this.ZapisReport("- K pracovnímu místu <" + pMisto.Cislo + "> není přiřazeno středisko!");
                        continue;
                    }
                    else
                    {
                        stPm = stPm.Trim();
                        // Rows are sorted by centre, so skipping a centre equal to the previous
                        // one handles each centre only once; this relies on the ORDER BY
                        // c.hodnota. A centre with no manager still counts as handled.
                        if (stredisko == stPm)
                            continue;  // pokud uz lidi od daneho strediska zpracovany, dal se necheme
                        else
                            stredisko = stPm;
                       
                    }

                    string osCisloVed = "";
                    string idPracMistVed = "";
                    StructPracPom vedPom ;  // struktura pro pracovni pomer vedouciho

                    vedPom = new StructPracPom();

                    Systemizace syst = new Systemizace();
                    bool jeVedouci = syst.VedouciZamestnanec(stPm, null, ref vedPom);
                    if (jeVedouci)
                    {
                        osCisloVed = (vedPom.OsCislo == 0) ? "NULL" : vedPom.OsCislo.ToString();
                        idPracMistVed = (vedPom.IdPracMist == 0) ? "NULL" : vedPom.IdPracMist.ToString();

                        // A manager with no workplace or no person number is reported and left out
                        // of the XML and the counter.
                        if (vedPom.IdPracMist == 0 || vedPom.OsCislo == 0)
                        {
                            this.ZapisReport("Středisko: " + stPm + "\t - nebyly nalezeny všechny informace o vedoucím. Osobní číslo = " + osCisloVed +
                                ", idPracMist = " + idPracMistVed + ".");
                            continue;
                        }

                        var datumNastupu = vedPom.DatumNastupu;
                        // Any DatumNastupu value in the structure is formatted here, including
                        // DateTime.MinValue if it was never set.
                        string dtNast = datumNastupu.ToString("yyyyMMdd");

                        XElement vedoucizam = new XElement("VedZam");   // 1 xml zaznam
                        vedoucizam.Add(new XElement("OsobniCislo", vedPom.OsCislo));
                        vedoucizam.Add(new XElement("Stredisko", stPm));
                        vedoucizam.Add(new XElement("DatumNastupu", dtNast));
                        vedoucizam.Add(new XElement("CisloKontraktu", vedPom.CisloPom));
                        vedouci.Add(vedoucizam);
                        counter++;
                    }


                } // konec while
            }
            finally
            {
                if (readerSql != null) { if (!readerSql.IsClosed) readerSql.Close(); readerSql.Dispose(); }
            }
            this.ZapisReport("Počet zpracovaných vedoucích středisek: " + counter.ToString());

            return vedouci;
        }

        /// <summary>
        /// Najde cislo pomeru s nejnizsim druhem pomeru.
        /// </summary>
        private short GetCisloPomeru(decimal aOsCislo)
        {
            short cislo_pomeru = -1;

            // The lowest druh_pom comes first, so the first row read is the result; a person with
            // no contracts gets -1.
            string sql = "SELECT cislo_pom, druh_pom FROM prac_pom WHERE os_cislo = " + aOsCislo.ToString() + " ORDER BY druh_pom";
            IDataReader readerSql = null;
            try
            {
                readerSql = SqlPrikaz.ExecuteReader(sql);
                if (readerSql.Read())
                {
                    cislo_pomeru = Convert.ToInt16(readerSql["cislo_pom"]);
                }                
            }
            finally
            {
                if (readerSql != null)
                { 
                    if (!readerSql.IsClosed) 
                        readerSql.Close(); 
                    readerSql.Dispose(); 
                }
            }

            return cislo_pomeru;
        }

        /// <summary>
        /// Funkce pro ziskani kodu "PERSK" sap. Parametr aOsCislo je osobni cislo dotyceneho zamestnance.
        /// </summary>
        private string GetPersk(decimal aOsCislo, short aCisloPom, string aDruh_duchodu)
        {
            string persk = "01";  // hodnota persk kod pro NORMALNI zaměstnance

            string sql = "SELECT duvod_nast, typ_mzdy, id_pracmist FROM prac_pom WHERE os_cislo = " + aOsCislo.ToString() + " AND cislo_pom = " + aCisloPom.ToString();
            IDataReader readerSql = null;
            try
            {
                readerSql = SqlPrikaz.ExecuteReader(sql);
                if (readerSql.Read())
                {
                    // duvod nastupu
                    object dbValue = GetNullOrData.GetDbString(readerSql, "duvod_nast");
                    string duvod_nast = (dbValue == DBNull.Value) ? "" : Convert.ToString(dbValue).Trim();
                    // typ mzdy
                    int typ_mzdy = Convert.ToInt32(GetNullOrData.GetDbInt32(readerSql, "typ_mzdy"));
                    // pracovni misto
                    int id_pracmist = Convert.ToInt32(GetNullOrData.GetDbInt32(readerSql, "id_pracmist"));

                    // A. NORMALNI ZAMESTNANEC (01), B. MANAGER (02)
                    if ((duvod_nast == "1" || duvod_nast == "2") && typ_mzdy == 0)
                    {
                        persk = "01";  // hodnota persk kod pro NORMALNI zaměstnance
                    }
                    else if ((duvod_nast == "4" || duvod_nast == "5") && typ_mzdy == 1) // mesicni mzda
                    {
                        persk = "02";  // hodnota persk kod pro MANAGER
                    }

                    // C. TEST NA DUCHODCE
                    if (aDruh_duchodu == "113")    // 113 je kod Počátek starobního důchodu z cis_duvod_prepusteni
                    {
                        persk = "07";      // kod pro duchodce
                    }
                    if (duvod_nast == "7")     // 7 kod pro DPČ
                    {
                        persk = "13";      // kod pro DPČ
                    }
                    
                    // D. TEST NA VEDOUCI STREDISEK
                    if (ZdrojZprac.JeVedouciMisto(id_pracmist))
                    {
                        persk = "03";      // kod pro VEDOUCI STREDISKA
                    }

                }
            }
            finally
            {
                if (readerSql != null) { if (!readerSql.IsClosed) readerSql.Close(); readerSql.Dispose(); }
            }
            return persk;
        }

        /// <summary>
        /// Funkce pro ziskani zakladniho tydenniho uvazku a Empct.
        /// </summary>
        private void ZakTydUvaz_empct(decimal aOsCislo, short aCisloPom, ref decimal ztu, ref decimal empct)
        {
            string ztuString = "";
            string empctString = "";

            string sql = "SELECT zak_uvazek, hod_uvazek FROM prac_pom WHERE os_cislo = " + aOsCislo.ToString() + " AND cislo_pom = " + aCisloPom.ToString();
            IDataReader readerSql = null;
            try
            {
                readerSql = SqlPrikaz.ExecuteReader(sql);
                if (readerSql.Read())
                {
                    object dbValue = GetNullOrData.GetDbDecimal(readerSql, "zak_uvazek");
                    // Without a base or hourly workload, the method returns early and ztu and
                    // empct keep the values the caller passed in, 0 in Zamestnanci. The string
                    // variables are only used to write the report line.
                    if (dbValue == DBNull.Value)
                    {
                        ztuString = this.DBValueToString(aOsCislo, dbValue, "ZakTydUvazek") ;
                        return;
                    }
                    decimal zak_uvazek = Convert.ToDecimal(dbValue);

                    dbValue = GetNullOrData.GetDbDecimal(readerSql, "hod_uvazek");
                    if (dbValue == DBNull.Value)
                    {
                        empctString = this.DBValueToString(aOsCislo, dbValue, "Empct");
                        return;
                    }
                    decimal hod_uvazek = Convert.ToDecimal(dbValue);

                    // vypocty
                    ztu = zak_uvazek * 5;
                    // A base workload of zero throws DivideByZeroException, which aborts the
                    // export. Results of zero or below, or over 100, are clamped to 100.
                    empct = Math.Round((hod_uvazek / zak_uvazek) * 100, 2);
                    if (empct <= 0 ||empct > 100)
                        empct = 100;

                }
            }
            finally
            {
                if (readerSql != null) { if (!readerSql.IsClosed) readerSql.Close(); readerSql.Dispose(); }
            }
        }

        /// <summary>
        /// Zapis do reportu textovou zpravu
        /// </summary>
        private void ZapisReport(string aZprava)
        {
            // The file is reopened in append mode for every message; InitReport must run first so
            // _cilReportu is set and the file is new.
            StreamWriter Zapisovac = new StreamWriter(new FileStream(this._cilReportu, System.IO.FileMode.Append, FileAccess.Write));
            Zapisovac.WriteLine(aZprava);
            Zapisovac.Close();
        }

        /// <summary>
        /// Zapsani informace o konkretnim zaměstnanci.
        /// </summary>
        private void ZapisReport(decimal aOsCislo, string aZprava)
        {            
            string zprava = "";
            zprava = "Osobní číslo: " + aOsCislo.ToString() + "\t\t" + aZprava;
            this.ZapisReport(zprava);
        }

        /// <summary>
        /// Prevede hodnotu z databaze na retezec pro vystup bez formatu.
        /// </summary>
        /// <param name="aObj">Hodnota nactena z Readeru v databazi (je v nadrazene funkci)</param>
        private string DBValueToString(decimal aOs_cislo, object aObj, string aNazevElementu, bool aIsAnonymization = false)
        {
            return DBValueToString(aOs_cislo, aObj, "", aNazevElementu, aIsAnonymization);
        }

        /// <summary>
        /// Prevede hodnotu z databaze na retezec pro vystup: pro DBNull vraci prazdny retezec a zapise informaci do reportu,
        /// DateTime a decimal se formatuji zadanym formatem (napr. "yyyyMMdd", "F2"), bez formatu se hodnota orizne.
        /// Pri anonymizaci se udaj nevraci (krome nahradnich hodnot pro TrMisto a TrPSC).
        /// </summary>
        /// <param name="aObj">Hodnota nactena z Readeru v databazi (je v nadrazene funkci)</param>
        private string DBValueToString(decimal aOs_cislo, object aObj, string aFormat, string aNazevElementu, bool aIsAnonymization = false)
        {
            string osCislo = Convert.ToString(aOs_cislo);
            string rtv = string.Empty;
            // Anonymization is checked before the DBNull check, so a blanked field never logs "not
            // filled". Only TrMisto and TrPSC get placeholders; every other field becomes empty.
            if (aIsAnonymization)
            {
                string outInfo = "<" + aNazevElementu + "> - Údaj zneplatněn pro GDPR.";
                this.ZapisReport(aOs_cislo, outInfo);
                if (aNazevElementu == "TrMisto")
                {
                    rtv = "DUMMY";
                }
                else if (aNazevElementu == "TrPSC")
                {
                    rtv = "000 00";
                }
                return rtv;
            }

            // vypis 
            if (aObj == DBNull.Value)
            {
                string outInfo = "<" + aNazevElementu + "> - V databázi není vyplněna položka.";
                this.ZapisReport(aOs_cislo, outInfo);
            }

            if (aObj != DBNull.Value)
            {
                // Without a format, any value is converted to a string and trimmed. With a format,
                // only DateTime and decimal are handled; a value of any other type with a format
                // returns an empty string.
                if (aFormat == "")
                {
                    rtv = Convert.ToString(aObj).Trim();
                }
                else if (aObj is DateTime)
                {
                    rtv = ((DateTime)aObj).ToString(aFormat);
                }
                else if (aObj is decimal)
                {
                    rtv = ((decimal)aObj).ToString(aFormat);
                }
            }

            return rtv;
        }

        /// <summary>
        /// Inicializuje report a zapise do nej hlavicku.
        /// </summary>
        private void InitReport(string aCilExportu, string aDatCas)
        {
            string nazev = Path.GetFileNameWithoutExtension(aCilExportu);
            // The report lies beside the export file: "C:\out\hr.xml" gives
            // "C:\out\hr_report.txt". FileMode.Create overwrites a report from an earlier run.
            this._cilReportu = Path.GetDirectoryName(aCilExportu) + "\\" + nazev + "_report" + ".txt";

            StreamWriter Zapisovac_main = new StreamWriter(new FileStream(this._cilReportu, System.IO.FileMode.Create, FileAccess.Write));
            Zapisovac_main.WriteLine("Zpráva o exportu XML souboru");
            Zapisovac_main.WriteLine("============================");
            Zapisovac_main.WriteLine("");
            Zapisovac_main.WriteLine("Exportovaný soubor: " + Path.GetFileName(aCilExportu));
            Zapisovac_main.WriteLine("Čas exportu: " + aDatCas);
            Zapisovac_main.WriteLine("");
            Zapisovac_main.Close();


        }

        /// <summary>
        /// Funkce pro ziskani rozhodneho data z konfigurace. Kratka hodnota je pocet mesicu zpet od zadaneho data,
        /// jinak se hodnota bere jako datum.
        /// </summary>
        /// <param name="aInf">Do parametru se zapisuji informace nastaveneho chovani.</param>
        private DateTime GetRefDate(DateTime aDate, out string aInf, out string aVarianta)
        {
            DateTime oldDate = new DateTime(1900, 1, 1);   // iniciace na stare datum

            // Zjistim hodnotu, pokud se jedna o cislo (pocet mesicu), pak se zjisti datum, od kdy se bude nacitat. 
            string param = ConfigurationManager.AppSettings["SapHR_RefDate"];
            aInf = param;
            // Values shorter than 8 characters are parsed as a number of months; anything longer
            // is parsed as a date using the current culture.
            if (param.Length < 8)   // neni to datum
            {
                // pocet mesicu
                short mesice = Convert.ToInt16(param);
                DateTime outDate = aDate.AddMonths(mesice * -1);
                oldDate = outDate;
                aInf = "Počet měsíců, za které jsou načítány ukončené kontrakty od jejich ukončení: " + mesice.ToString();
                aVarianta = "mesic";
            }
            else
            {
                oldDate = Convert.ToDateTime(param);
                aInf = "Rozhodné datum, od kterého jsou načítány kontrakty: " + oldDate.Date.ToString("dd.MM.yyyy");
                aVarianta = "datum";
            }

            return oldDate;
        }

        /// <summary>
        /// Datum ukonce PPV.
        /// Funkce pro ziskani data, od ktereho jsou nacitany ukoncene kontrakty. Hodnota konfigurace je "m" + pocet mesicu,
        /// "d" + pocet dnu zpet, nebo datum. Neni-li nastavena, vraci zadane datum.
        /// </summary>
        /// <param name="aInf">Do parametru se zapisuji informace nastaveneho chovani.</param>
        private DateTime RefDate_EndPPVAfter(DateTime aDate, out string aInf, out string aVarianta)
        {
            DateTime oldDate = aDate;   // aktualni datum
            string znak = "";             
            
            // Zjistim hodnotu, spravnost a doplnim informaci
            string param = ConfigurationManager.AppSettings["SapHR_EndPPVAfter"];
            aVarianta = "";
            aInf = "- Hodnota parametru <SapHR_EndPPVAfter>: " + param;
            if (string.IsNullOrEmpty(param))
            {
                return oldDate;
            }

            // A short value whose first letter is neither "m" nor "d" keeps today's date and
            // leaves aVarianta empty. The number is subtracted: "m3" goes back three months, "d10"
            // goes back ten days.
            if (param.Length < 8)   // neni to datum
            {
                // pocet mesicu nebo dnu (1. pismeno je m nebo d)
                znak = param.Substring(0, 1);
                if (znak == "m")
                {
                    short mesic = Convert.ToInt16(param.Substring(1));
                    oldDate = aDate.AddMonths(mesic * -1);
                    aVarianta = "mesic";
                    aInf += ". Do exportu budou zahrnuty i ukončené kontrakty, které byly ukončeny v průběhu těchto měsíců: " + mesic.ToString();
                }
                else if (znak == "d")
                {
                    short den = Convert.ToInt16(param.Substring(1));
                    oldDate = aDate.AddDays((double)(den * -1));
                    aVarianta = "den";
                    aInf += ". Do exportu budou zahrnuty i ukončené kontrakty, které byly ukončeny v průběhu těchto dnů: " + den.ToString();
                }              
            }
            else
            {
                oldDate = Convert.ToDateTime(param);
                aVarianta = "datum";
                aInf += ". Do exportu budou zahrnuty kontrakty s datem ukončení po datu a včetně: " + oldDate.Date.ToString("dd.MM.yyyy");
            }

            return oldDate;
        }

        /// <summary>
        /// Datum vzniku PPV.
        /// Funkce pro ziskani data, do ktereho jsou nacitany zacinajici kontrakty. Hodnota konfigurace je "d" + pocet dnu,
        /// "m" + pocet mesicu dopredu, nebo datum. Neni-li nastavena, vraci zadane datum.
        /// </summary>
        /// <param name="aInf">Do parametru se zapisuji informace nastaveneho chovani.</param>
        private DateTime RefDate_StartPPVBefore(DateTime aDate, out string aInf, out string aVarianta)
        {
            DateTime oldDate = aDate;   // aktualni datum
            string znak = "";            

            // Zjistim hodnotu, spravnost a doplnim informaci
            string param = ConfigurationManager.AppSettings["SapHR_StartPPVBefore"];
            aVarianta = "";
            aInf = "- Hodnota parametru <SapHR_StartPPVBefore>: " + param;
            if (string.IsNullOrEmpty(param))
            {
                return oldDate;
            }

            // Here the offset goes forward: "d10" includes contracts starting within the next ten
            // days. A value of 8 or more characters is read as a date in the current culture.
            if (param.Length < 8)   // neni to datum
            {
                znak = param.Substring(0, 1);
                if (znak == "d")   // je to cislo dnu
                {
                    short den = Convert.ToInt16(param.Substring(1));
                    oldDate = aDate.AddDays(den);
                    aVarianta = "den";
                    aInf += ". Do exportu budou zahrnuty i budoucí kontrakty, které začnou platit v průběhu těchto dnů: " + den.ToString();

                }
                else if (znak == "m")   // je to cislo mesicu
                {
                    short mesic = Convert.ToInt16(param.Substring(1));
                    oldDate = aDate.AddMonths((int)mesic);
                    aVarianta = "mesic";
                    aInf += ". Do exportu budou zahrnuty i budoucí kontrakty, které začnou platit v průběhu těchto měsíců: " + mesic.ToString();
                }                
            }
            else
            {
                oldDate = Convert.ToDateTime(param);
                aVarianta = "datum";
                aInf += ". Do exportu budou zahrnuty kontrakty s datem nástupu před datem a včetně: " + oldDate.Date.ToString("dd.MM.yyyy");
            }

            return oldDate;
        }


        /// <summary>
        /// Funkce, ktera z konfiguracniho souboru zjisti, jestli jsou nastavena kmenova strediska pro filtr.
        /// Do parametru se zapisuji rozlicne informace podle toho, jestli se filtruje nebo ne.
        /// </summary>
        private string GetExportedCentres(out string aInf)
        {
            string kmenStr = "";
            aInf = "- Exportují se údaje pro všechna kmenová střediska.";
            // Vybrane strediska v konfiguracnim souboru v klici "SapHR_ExportedCentres"
            string kings = ConfigurationManager.AppSettings["SapHR_ExportedCentres"];
            if (!string.IsNullOrEmpty(kings))
            {
                aInf = "- Exportují se údaje pro vybraná kmenová střediska: " + kings;
                kmenStr = kings;
            }

            return kmenStr;
        }


        #endregion

        #region Public Methods


        /// <summary>
        /// Export zamestnancu a vedoucich do zadane cesty.
        /// </summary>
        /// <param name="aCil">Cesta a jmeno souboru exportu.</param>
        /// <param name="aVarianta">Varianta exportu (primarni nebo vsechny kontrakty).</param>
        public void ExportAll(string aCil, string aVarianta)
        {
            // Nacteni db
            AlriDor.Globals.Db = DatabasePodleParam.Create("mzdy");

            string datCas = DateTime.Now.ToString("s");    // datum, cas
            string zprava = "";
            string infSD = "";  //Informace o rozhodnem datu u PPV zacinajicich v budoucnu
            string infED = "";  //Informace o rozhodnem datu u ukoncenych PPV v minulosti

            try
            {
                // Zacatek exportu: init
                this.InitReport(aCil, datCas);

                // Informace o nastaveni rozhodnych dat pro zacinajici a ukoncene PPV
                RefDate_StartPPVBefore(DateTime.Today.Date, out infSD, out zprava);
                RefDate_EndPPVAfter(DateTime.Today.Date, out infED, out zprava);

                XElement out1 = new XElement("DalbeRex"     // korenovy prvek
                        ,
                        new XElement("Zahlavi"     // podrizena informace
                            ,
                            new XElement("Podnik", "MIVARIX")
                            ,
                            new XElement("DatCas", datCas)     // Datum a cas exportu
                            ,
                            new XElement("Export", aVarianta)     // All nebo primarni uvazek export
                            ,
                            new XElement("StartPPVBefore", infSD)     // Od kdy jsou nacitany budouci PPV
                            ,
                            new XElement("EndPPVAfter", infED)     // Od kdy jsou nacitany ukoncene PPV
                        )
                        ,
                            new XElement("Data"     // podrizena informace
                            ,
                            Zamestnanci(aVarianta)  // elementy se zamestnanci
                            ,
                            Vedouci()               // elementy s vedoucimi
                            )
                );

                // The XML is saved only after both sections are built, so a failure partway
                // through never writes a partial export file.
                out1.Save(aCil);

                // Konec exportu
                this.ZapisReport("");
                this.ZapisReport("=== Konec ===");
            }
            catch (Exception ex)
            {
                this.ZapisReport("");
                this.ZapisReport("!!! CHYBA !!! " + ex.Message + " " + ex.StackTrace);
                // After logging, the exception is rethrown so the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Urci stav aktivity zamestnance v zadanem obdobi: 3 = zamestnanec nema v obdobi platny pomer, je po celou dobu
        /// v mimostavu, nebo ma v mesici absence (SBC, stacionar) delsi nez obdobi; jinak 1.
        /// </summary>
        public short Active(decimal aOsCislo, DateTime aOd, DateTime aDo)
        {
            short platPPV = 1;
            DateTime? zacSmlouvy = null;
            DateTime? konSmlouvy = null;
            long pocetDni = 0;
            string sql = "";
            string duvody = "511,811,812,833,836";  // pobyt v SBC
            string stac = "506";    // stacionar

            // 0. PPV v zadanem obdobi
            sql = "SELECT count(os_cislo) FROM prac_pom WHERE os_cislo = " + aOsCislo.ToString() + " AND datum_nastupu <= " + SqlPrikaz.DateTimeToString(aDo) + " AND (datum_ukonc IS NULL OR datum_ukonc >= " + SqlPrikaz.DateTimeToString(aOd) + ")";
            // Any contract that overlaps [aOd, aDo] at all, with both ends inclusive, counts as
            // valid.
            if (Convert.ToUInt16(SqlPrikaz.ExecuteScalar(sql)) == 0)
            {
                platPPV = 3;
                return platPPV;      // nemá PPV v zadaném období
            }

            // 1. Mimostav po celou dobu obdobi
            ZdrojZprac.MimoStav(aOsCislo, aOd, aDo, ref zacSmlouvy, ref konSmlouvy);
            // An open-ended period of absence from work is treated as lasting up to aDo. It makes
            // the person inactive when it lasts at least as long as the whole period.
            if (zacSmlouvy != null || konSmlouvy != null)
            {
                if (konSmlouvy == null)
                    konSmlouvy = aDo;

                if (F_DateTime.DaysAfter(zacSmlouvy.Value, konSmlouvy.Value) >= F_DateTime.DaysAfter(aOd, aDo))
                {
                    platPPV = 3;
                    return platPPV;
                }
            }

            // 2. Absence v SBC nebo stacionari v mesici data aDo
            aOd = new DateTime(aDo.Year, aDo.Month, 1);
            sql = "SELECT os_cislo, cislo_pom, dat_od, dat_do FROM absence WHERE os_cislo = " + Convert.ToString(aOsCislo) + " AND kod IN (" + duvody + "," + stac + ") AND (absence.zpet_propl <> 's' OR absence.zpet_propl IS NULL) AND absence.dat_od <= " + SqlPrikaz.DateTimeToString(aDo) + " AND (absence.dat_do IS NULL OR absence.dat_do >= " + SqlPrikaz.DateTimeToString(aOd) + ") ORDER by os_cislo, cislo_pom, dat_od, dat_do";
            IDataReader readerSql = null;
            try
            {
                readerSql = SqlPrikaz.ExecuteReader(sql);
                DateTime? dalsiDen = null;
                long pocetDniObdobi = F_DateTime.DaysAfter(aOd, aDo);
                while (readerSql.Read())
                {
                    DateTime? datOd = GetNullOrData.GetDateTime(readerSql, "dat_od");
                    DateTime? datDo = GetNullOrData.GetDateTime(readerSql, "dat_do");
                    // An absence with no end date is counted as running up to aDo.
                    if (datDo == null)
                        datDo = aDo;

                    // zapocitava se prvni absence a absence navazujici na predchozi
                    if (dalsiDen == null || dalsiDen == datOd)
                    {
                        pocetDni += F_DateTime.DaysAfter(datOd.Value, datDo.Value);
                    }

                    if (pocetDni > pocetDniObdobi)
                    {
                        platPPV = 3;
                        return platPPV;
                    }
                    dalsiDen = datDo.Value.AddDays(1);
                }
            }
            finally
            {
                if (readerSql != null) { if (!readerSql.IsClosed) readerSql.Close(); readerSql.Dispose(); }
            }

            return platPPV;
        }

        #endregion

    }
}
