/*
 * Writes an XML archive of employee and manager data from the "mzdy" database, plus a plain-text
 * report beside the output file. ExportAll opens the connection into Globals.Db and calls
 * InitReport, which creates the report and sets _cilReportu. It then builds a header and a Data
 * element from Zamestnanci and Vedouci. Zamestnanci reads every pracovnici row and runs helper
 * queries per employee for the relationship number, category, job place, workload and activity.
 * Values missing in the database become empty strings and are logged through DBValueToString and
 * ZapisReport. InitReport must run before any ZapisReport call, because those calls append to the
 * path it stores.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.IO;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using System.Data;
using AlriDor.Extensions;

namespace BelnoTro
{
    //---- !!! Tento export se nepoužívá pro exporty dat do DBS
    //----     verze XML z této třídy je pouze archivní soubor pro uložení informací
    //----     o zaměsnancích.
    public class SAPXML_Original
    {
        /// <summary>Exportuje zádané údaje z DB do XML souborů.</summary>
        public void ExportAll(string aCil)
        {
            // Vytvoř v databázi nové spojení
            Globals.Db = AlriDor.Data.DatabasePodleParam.Create("mzdy");

            // The sortable "s" pattern gives text such as yyyy-MM-ddTHH:mm:ss, which is used in
            // both the report header and the DatCas element so they match.
            string datCas = System.DateTime.Now.ToString("s");

            // Připrav záznam o průběhu exportu
            InitReport(aCil, datCas);

            // InitReport runs outside this try, so an error while creating the report propagates
            // without a report entry. Errors inside the try are logged and then rethrown.
            try
            {
                // Vytvoř soubor
                XElement root = new XElement("DalbeRex");
                XElement zahlavi = new XElement("Zahlavi");
                XElement podnik = new XElement("Podnik", "MIVARIX");
                XElement datCa = new XElement("DatCas", datCas);
                zahlavi.Add(podnik);
                zahlavi.Add(datCa);
                XElement data = new XElement("Data");
                data.Add(Zamestnanci());
                data.Add(Vedouci());
                root.Add(zahlavi);
                root.Add(data);
                // The tree is saved only after all queries finish, so an exception in Zamestnanci
                // or Vedouci means this call writes no XML file.
                root.Save(aCil);

                // Zapiš konec reportu
                ZapisReport("");
                ZapisReport("--- Konec ---");
            }
            catch (Exception ex)
            {
                ZapisReport("");
                ZapisReport("!!! CHYBA !!! " + ex.Message + " " + ex.StackTrace);
                // A bare throw keeps the original stack trace for the caller after the report
                // entry is written.
                throw;
            }
        }

        private XElement Zamestnanci()
        {
            XElement zamestnanci = new XElement("Zamestnanci");

            // RepClause holds the follow-up queries issued for each employee inside the loop
            // below.
            string RepClause = "";
            string SelClause = "SELECT os_cislo, jmeno, prijmeni, rodne_cislo, datum_nastupu, datum_vystupu, kmen_str, misto_narozeni, " +
                                      "tr_ulice, tr_cislo, misto_trv, psc_trv, stat_adr, pr_ulice, pr_cislo, misto_prech, psc_prech, " +
                                      "prech_stat_adr, rodin_stav, st_prisl, druh_duchodu " +
                                      "FROM pracovnici ORDER BY os_cislo";

            using (IDataReader reader = SqlPrikaz.ExecuteReader(SelClause))
            {
                while (reader.Read())
                {
                    // Vytvoř podelement
                    object TmpObj = null;

                    // An unboxing cast: the column must arrive as a decimal, otherwise
                    // InvalidCastException is thrown.
                    decimal os_cislo = (decimal)reader["os_cislo"];
                    string druh_duchodu = "";
                    TmpObj = GetNullOrData.GetDbString(reader, "druh_duchodu");
                    if (TmpObj != DBNull.Value)
                        druh_duchodu = (String)TmpObj;

                    // Získej a uložej hodnotu cislo_pom
                    short cisloPom = GetCisloPomeru(os_cislo);

                    // Získej hodnoty aktuálních položek v záznamech pracovníka
                    TmpObj = GetNullOrData.GetDbString(reader, "rodne_cislo");
                    // The birth number is logged under the element name "DatNar" because the
                    // exported value is the birth date derived from it.
                    string rodne_cislo = DBValueToString(os_cislo, TmpObj, "DatNar");
                    string datumNar = "";
                    // DatumNarozeni is called only for a non-empty birth number, so a missing one
                    // leaves DatNar as "".
                    if (rodne_cislo != "")
                    {
                        datumNar = F_RodneCislo.DatumNarozeni(rodne_cislo).ToString("yyyyMMdd");
                    }

                    TmpObj = GetNullOrData.GetDbDateTime(reader, "datum_nastupu");
                    // The format overload turns a date into eight digits (yyyyMMdd). A NULL column
                    // is logged and exported as "".
                    string datum_nastupu = DBValueToString(os_cislo, TmpObj, "yyyyMMdd", "DatumNastupu");

                    TmpObj = GetNullOrData.GetDbDateTime(reader, "datum_vystupu");
                    string datum_vystupu = DBValueToString(os_cislo, TmpObj, "yyyyMMdd", "DatumVystupu");

                    // If GetCisloPomeru returned -1, GetPersk's query matches no row and the
                    // default "01" is exported.
                    string persk = GetPersk(os_cislo, cisloPom, druh_duchodu);

                    TmpObj = GetNullOrData.GetDbString(reader, "kmen_str");
                    string stredisko = DBValueToString(os_cislo, TmpObj, "Stredisko");

                    string pracMist = PracovniMistoCelyNazev(os_cislo, cisloPom);
                    // Null means no prac_mist row joined for this relationship. The gap is logged
                    // and PracMist is exported empty.
                    if (pracMist == null)
                    {
                        pracMist = "";
                        ZapisReport(os_cislo, "<PracMist> - V databázi není vyplněna položka.");
                    }

                    TmpObj = GetNullOrData.GetDbString(reader, "prijmeni");
                    string prijmeni = DBValueToString(os_cislo, TmpObj, "Prijmeni");

                    TmpObj = GetNullOrData.GetDbString(reader, "jmeno");
                    string jmeno = DBValueToString(os_cislo, TmpObj, "Jmeno");

                    TmpObj = GetNullOrData.GetDbString(reader, "misto_narozeni");
                    string mistoNarozeni = DBValueToString(os_cislo, TmpObj, "MistoNarozeni");

                    TmpObj = GetNullOrData.GetDbString(reader, "rodin_stav");
                    string rodinny_stav = DBValueToString(os_cislo, TmpObj, "RodinStav");

                    TmpObj = GetNullOrData.GetDbString(reader, "tr_ulice");
                    string trUlice = DBValueToString(os_cislo, TmpObj, "TrUlice");

                    TmpObj = GetNullOrData.GetDbString(reader, "tr_cislo");
                    string trCislo = DBValueToString(os_cislo, TmpObj, "TrCislo");

                    TmpObj = GetNullOrData.GetDbString(reader, "misto_trv");
                    string trMisto = DBValueToString(os_cislo, TmpObj, "TrMisto");

                    TmpObj = GetNullOrData.GetDbString(reader, "psc_trv");
                    string trPSC = DBValueToString(os_cislo, TmpObj, "TrPSC");

                    TmpObj = GetNullOrData.GetDbString(reader, "stat_adr");
                    string trStat = DBValueToString(os_cislo, TmpObj, "TrStat");
                    // The pracovnici_po fallback runs only when stat_adr produced an empty string,
                    // either NULL or blank after trimming.
                    if (trStat == "")
                    {
                        // Kromě standardního trvalého pobytu se také kontroluje,
                        // zda je v doplňkových informacích uložena hodnota trvalého bydliště
                        RepClause = "SELECT hodnota FROM pracovnici_po WHERE os_cislo = " + os_cislo.ToString() +
                                    " AND polozka = 'reg_cssz_stat_adr'";

                        TmpObj = SqlPrikaz.ExecuteScalar(RepClause);
                        trStat = DBValueToString(os_cislo, TmpObj, "TrStat");
                    }

                    TmpObj = GetNullOrData.GetDbString(reader, "pr_ulice");
                    string prUlice = DBValueToString(os_cislo, TmpObj, "PrUlice");

                    TmpObj = GetNullOrData.GetDbString(reader, "pr_cislo");
                    string prCislo = DBValueToString(os_cislo, TmpObj, "PrCislo");

                    TmpObj = GetNullOrData.GetDbString(reader, "misto_prech");
                    string prMisto = DBValueToString(os_cislo, TmpObj, "PrMisto");

                    TmpObj = GetNullOrData.GetDbString(reader, "psc_prech");
                    string prPsc = DBValueToString(os_cislo, TmpObj, "PrPsc");

                    TmpObj = GetNullOrData.GetDbString(reader, "prech_stat_adr");
                    string prStat = DBValueToString(os_cislo, TmpObj, "PrStat");

                    // max(stupen) over an employee with no vzdelani rows yields SQL NULL.
                    RepClause = "SELECT max(stupen) FROM vzdelani WHERE os_cislo = " + os_cislo.ToString();
                    TmpObj = SqlPrikaz.ExecuteScalar(RepClause);
                    string vzdelani = DBValueToString(os_cislo, TmpObj, "Vzdelani");

                    // Získej a ulož pohlaví zaměstnance
                    string pohlavi = "1";
                    // Pohlavi stays "1" unless F_RodneCislo.Zena returns true for the birth
                    // number.
                    if (F_RodneCislo.Zena(rodne_cislo) == true) { pohlavi = "2"; }

                    // Získej statní příslušnost
                    TmpObj = GetNullOrData.GetDbString(reader, "st_prisl");
                    string statPrisl = DBValueToString(os_cislo, TmpObj, "StatPrisl");
                    // Single quotes are doubled so the code stays inside the SQL string literal.
                    // The result of this lookup replaces the raw st_prisl code.
                    RepClause = "SELECT kod_znakovy2 FROM cis_st_prisl WHERE kod_ciselny = '" + statPrisl.Replace("'", "''") + "'";
                    statPrisl = SqlPrikaz.ExecuteScalarString(RepClause, "");

                    // Získej hodnoty Zaktydenní pracovní doba a EMPCT
                    decimal ztu = 0;
                    decimal empct = 0;
                    // ztu and empct keep 0 when ZakTydUvaz_empct finds no row or hits a NULL.
                    ZakTydUvaz_empct(os_cislo, cisloPom, ref ztu, ref empct);

                    // Získej data o aktivitě zaměstnance
                    short active = 1;
                    TmpObj = GetNullOrData.GetDbDateTime(reader, "datum_vystupu");
                    DateTime? dat_vystup = null;
                    if (TmpObj != DBNull.Value)
                    {
                        dat_vystup = Convert.ToDateTime(TmpObj);
                    }
                    // Comparing a null DateTime? with a date is false, so employees without an
                    // exit date go to the else branch. A past exit date gives 3 without further
                    // queries.
                    if (dat_vystup < DateTime.Today.Date)
                    {
                        active = 3;
                    }
                    else
                    {
                        // The last day of the current period is passed as both bounds, so Active
                        // evaluates a single day.
                        DateTime aktDen = Akt_obdobi.Get().PosledniDen();
                        active = Active(os_cislo, aktDen, aktDen);
                    }

                    // Zapiš data o zaměstnanci do souboru
                    XElement zamestnanec = new XElement("Zamestnanec");
                    zamestnanec.Add(new XElement("OsobniCislo", os_cislo.ToString()));
                    zamestnanec.Add(new XElement("DatumNastupu", datum_nastupu));
                    zamestnanec.Add(new XElement("DatumVystupu", datum_vystupu));
                    zamestnanec.Add(new XElement("Persg", "K"));
                    zamestnanec.Add(new XElement("Persk", persk));
                    zamestnanec.Add(new XElement("Stredisko", stredisko));
                    zamestnanec.Add(new XElement("PracMist", pracMist));
                    zamestnanec.Add(new XElement("Prijmeni", prijmeni));
                    zamestnanec.Add(new XElement("Jmeno", jmeno));
                    zamestnanec.Add(new XElement("DatNar", datumNar));
                    zamestnanec.Add(new XElement("MistoNarozeni", mistoNarozeni));
                    zamestnanec.Add(new XElement("Pohlavi", pohlavi));
                    zamestnanec.Add(new XElement("RodinStav", rodinny_stav));
                    zamestnanec.Add(new XElement("StatPrisl", statPrisl));
                    zamestnanec.Add(new XElement("TrUlice", trUlice));
                    zamestnanec.Add(new XElement("TrCislo", trCislo));
                    zamestnanec.Add(new XElement("TrMisto", trMisto));
                    zamestnanec.Add(new XElement("TrPSC", trPSC));
                    zamestnanec.Add(new XElement("TrStat", trStat));
                    zamestnanec.Add(new XElement("PrUlice", prUlice));
                    zamestnanec.Add(new XElement("PrCislo", prCislo));
                    zamestnanec.Add(new XElement("PrMisto", prMisto));
                    zamestnanec.Add(new XElement("PrPSC", prPsc));
                    zamestnanec.Add(new XElement("PrStat", prStat));
                    // F2 output is culture-dependent. Replacing ',' with '.' makes the separator a
                    // period, e.g. "37,50" becomes "37.50".
                    zamestnanec.Add(new XElement("ZakTydUvazek", ztu.ToString("F2").Replace(',', '.')));
                    zamestnanec.Add(new XElement("Empct", empct.ToString("F2").Replace(',', '.')));
                    // L4000 is always exported as an empty element.
                    zamestnanec.Add(new XElement("L4000", ""));
                    zamestnanec.Add(new XElement("Vzdelani", vzdelani));
                    zamestnanec.Add(new XElement("Active", active));

                    zamestnanci.Add(zamestnanec);
                }
            }

            return zamestnanci;
        }

        private XElement Vedouci()
        {
            XElement vedouci = new XElement("Vedouci");

            // Today's date is formatted once and used as both the lower and upper validity bound
            // in the query.
            string datV = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string selClause = "SELECT a.id_pracmist, c.hodnota " +
                "FROM systemizace a, systemiz_podnik b, prac_mist_atrib c " +
                "WHERE a.id_systemizace = b.id_systemizace AND b.navrh = 0 AND a.typ_polozky = 1 AND " +
                "a.id_pracmist = c.id_pracmist AND c.cis_atributu = 1 AND " +
                "((b.datum_od <= " + datV + " or b.datum_od is null) AND (b.datum_do >= " + datV +
                  " or b.datum_do is null)) " +
                "ORDER BY c.hodnota";

            string rovinaMista = "";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(selClause))
            {
                while (reader.Read())
                {
                    // The attribute written to the output comes from PracMisto.AtributPM for
                    // attribute 1 as of today, not directly from c.hodnota.
                    string atrib = PracMisto.AtributPM((int)reader["id_pracmist"], 1, DateTime.Today.Date);

                    // A manager lookup happens only when atrib differs from the previous row's
                    // value. Rows are sorted by c.hodnota, so equal values arrive together.
                    if (rovinaMista != atrib)
                    {
                        rovinaMista = atrib;
                        Systemizace sys = new Systemizace();
                        // A null result, meaning no manager found, adds no VedZam element for that
                        // attribute.
                        int? os_cislo = (int?)sys.VedouciZamestnanec(atrib, null, null);
                        if (os_cislo != null)
                        {
                            XElement vedZam = new XElement("VedZam");
                            vedZam.Add(new XElement("OsobniCislo", os_cislo));
                            vedZam.Add(new XElement("Stredisko", atrib));

                            vedouci.Add(vedZam);
                        }
                    }
                }
            }

            return vedouci;
        }

        private short GetCisloPomeru(decimal aOsCislo)
        {
            // -1 is returned when the employee has no prac_pom row.
            short cisloPom = -1;

            string repClause = "SELECT cislo_pom, druh_pom FROM prac_pom " +
                                      "WHERE os_cislo = " + aOsCislo.ToString() + " ORDER BY druh_pom";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(repClause))
            {
                // Only the first row is read, which is the one with the lowest druh_pom after the
                // ORDER BY.
                if (reader.Read() == true)
                {
                    cisloPom = Convert.ToInt16(reader["cislo_pom"]);
                }
            }

            // Vrať hlavní zaměstnání
            return cisloPom;
        }

        private string GetPersk(decimal aOsCislo, short aCisloPom, string aDruh_duchodu)
        {
            // V případě, kdy zaměstnanec nemá vyplněny a nastaveny
            // důvod nástupu a typ mzdy, se předpokládá,
            // že se jedná o hlavního zaměstnance (vracíme "01")

            string persk = "01";
            // One row is expected per employee and relationship number. If none is found, persk
            // stays "01".
            string repClause = "SELECT duvod_nast, typ_mzdy, id_pracmist FROM prac_pom " +
                                      "WHERE os_cislo = " + aOsCislo.ToString() + " AND cislo_pom = " +
                                      aCisloPom.ToString();

            using (IDataReader reader = SqlPrikaz.ExecuteReader(repClause))
            {
                if (reader.Read() == true)
                {
                    object TmpObj = null;
                    TmpObj = GetNullOrData.GetDbString(reader, "duvod_nast");
                    // Trimming lets padded codes such as "7 " match the comparisons below.
                    string duvod_nast = (TmpObj == DBNull.Value ? "" : Convert.ToString(TmpObj).Trim());

                    int typ_mzdy = Convert.ToInt32(GetNullOrData.GetDbInt32(reader, "typ_mzdy"));
                    int idPracMist = Convert.ToInt32(GetNullOrData.GetDbInt32(reader, "id_pracmist"));

                    // V případě, že důvod nástupu je uzavření PPÚ a typ je činnost,
                    // tak pravděpodobně pójde o externího zaměstnance. (persk = "02")
                    if ((duvod_nast == "1" || duvod_nast == "2") && typ_mzdy == 0) { persk = "01"; }
                    // The rules run in order and later matches override earlier ones. For example,
                    // duvod_nast "7" with aDruh_duchodu "113" ends as "13", and a JeVedouciMisto
                    // match gives "03" whatever came before.
                    if ((duvod_nast == "4" || duvod_nast == "5") && typ_mzdy == 1) { persk = "02"; }

                    // Vedlejší zaměstnání pro účely důchodového zabezpečení
                    if (aDruh_duchodu == "113") { persk = "07"; }

                    if (duvod_nast == "7") { persk = "13"; }

                    // Přednostně je zde kontrola zda se nejedná o vedoucího
                    // Persk = "03"
                    if (ZdrojZprac.JeVedouciMisto(idPracMist)) { persk = "03"; }
                }
            }

            return persk;
        }

        private string PracovniMistoCelyNazev(decimal aOsCislo, short aCisloPom)
        {
            string pracMistoCele = null;

            string repClause = "SELECT a.cis_pracmist, naz_pracmist " +
                                      "FROM prac_mist a, prac_pom b " +
                                      "WHERE b.os_cislo = " + aOsCislo.ToString() + " AND b.cislo_pom = " +
                                      aCisloPom.ToString() + " AND a.id_pracmist = b.id_pracmist";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(repClause))
            {
                if (reader.Read() == true)
                {
                    // Both columns are trimmed and joined with one space, e.g. "A1" and "Name"
                    // give "A1 Name".
                    pracMistoCele = reader.GetString(0).Trim() + " " + reader.GetString(1).Trim();
                }
            }

            return pracMistoCele;
        }

        private void ZakTydUvaz_empct(decimal aOsCislo, short aCisloPom, ref decimal ztu, ref decimal empct)
        {
            string repClause = "SELECT zak_uvazek, hod_uvazek FROM prac_pom " +
                                      "WHERE os_cislo = " + aOsCislo.ToString() + " AND cislo_pom = " +
                                      aCisloPom.ToString();
            using (IDataReader reader = SqlPrikaz.ExecuteReader(repClause))
            {
                if (reader.Read() == true)
                {
                    // Zákonný týdenní úvazek
                    object TmpObj = GetNullOrData.GetDbDecimal(reader, "zak_uvazek");
                    // On NULL the method returns early and leaves ztu and empct as the caller set
                    // them. DBValueToString is called only for its report entry.
                    if (TmpObj == DBNull.Value)
                    {
                        // Nemůže být vypočten, pravděpodobně
                        // byla nalezena hodnota NULL v databázi
                        string msg = DBValueToString(aOsCislo, TmpObj, "ZakTydUvazek");

                        // Návrat funkce
                        return;
                    }
                    decimal dZakUvazek = Convert.ToDecimal(TmpObj);

                    // Sjednaný pracovní úvazek
                    TmpObj = GetNullOrData.GetDecimal(reader, "hod_uvazek").Value;
                    // This branch logs under "Empct" and returns before either output is assigned.
                    if (TmpObj == DBNull.Value)
                    {
                        // Nemůže být vypočten, pravděpodobně
                        // byla nalezena hodnota NULL v databázi
                        string msg = DBValueToString(aOsCislo, TmpObj, "Empct");

                        // Návrat funkce
                        return;
                    }
                    else
                    {
                        // Proveď dílčí výpočty
                        decimal dHodUvazek = Convert.ToDecimal(TmpObj);
                        // Multiplies the weekly value by 5, e.g. zak_uvazek 8 gives ztu 40.
                        ztu = dZakUvazek * 5; // uvazek je mnozstvi prac.tydnu, takze musi jit o dny
                        // Percentage of the agreed workload against the statutory one, rounded to
                        // two places. For example, hod_uvazek 6 and zak_uvazek 8 give 75.00. A
                        // zak_uvazek of 0 throws DivideByZeroException.
                        empct = Math.Round((dHodUvazek / dZakUvazek) * 100, 2);
                    }
                }
            }
        }

        public short Active(decimal aOsCislo, DateTime aOd, DateTime aDo)
        {
            // Returns 1 for active and 3 for inactive; 3 is returned as soon as any test below
            // decides it.
            short aActive = 1;
            DateTime? mimo_stav_od = null;
            DateTime? mimo_stav_do = null;
            long delkaDnu = 0;
            string repClause = "";
            // Both code lists are spliced into the IN clause of the absence query.
            string kody = "511,811,812,833,836";
            string kodyOP = "506";

            repClause = "SELECT count(os_cislo) FROM prac_pom " +
                               "WHERE os_cislo = " + aOsCislo.ToString() +
                               " AND datum_nastupu <= " + SqlPrikaz.DateTimeToString(aDo) +
                               " AND (datum_ukonc IS NULL OR datum_ukonc >= " + SqlPrikaz.DateTimeToString(aOd) + ")";

            // No relationship overlapping the range aOd to aDo means the employee is inactive.
            if (Convert.ToUInt16(SqlPrikaz.ExecuteScalar(repClause)) == 0)
            {
                aActive = 3;
                return aActive;
            }

            // MimoStav fills the out-of-staff period. A missing end is treated as aDo. If that
            // period is at least as long as the checked range, the result is 3.
            ZdrojZprac.MimoStav(aOsCislo, aOd, aDo, ref mimo_stav_od, ref mimo_stav_do);
            if (mimo_stav_od != null || mimo_stav_do != null)
            {
                if (mimo_stav_do == null) { mimo_stav_do = aDo; }
                if (F_DateTime.DaysAfter(mimo_stav_od.Value, (DateTime)mimo_stav_do) >=
                    F_DateTime.DaysAfter(aOd, aDo))
                {
                    aActive = 3;
                    return aActive;
                }
            }

            // Akt. den zpětně uberu měsíc
            aOd = new DateTime(aDo.Year, aDo.Month, 1);

            // aOd has just been moved to the first day of aDo's month, so absences are counted
            // from the start of that month up to aDo. Rows with zpet_propl 's' are excluded.
            repClause = "SELECT os_cislo, cislo_pom, dat_od, dat_do FROM absence " +
                        "WHERE os_cislo = " + Convert.ToString(aOsCislo) +
                        " AND kod IN (" + kody + "," + kodyOP + ") " +
                        " AND (absence.zpet_propl <> 's' OR absence.zpet_propl IS NULL) " +
                        " AND absence.dat_od <= " + SqlPrikaz.DateTimeToString(aDo) +
                        " AND (absence.dat_do IS NULL OR absence.dat_do >= " + SqlPrikaz.DateTimeToString(aOd) + ")" +
                        " ORDER by os_cislo, cislo_pom, dat_od, dat_do";


            using (IDataReader reader = SqlPrikaz.ExecuteReader(repClause))
            {
                DateTime? lastDatOd = null;

                // mezera is the length of the window. The employee becomes inactive once the
                // summed absence days exceed it.
                long mezera = F_DateTime.DaysAfter(aOd, aDo);
                while (reader.Read())
                {
                    DateTime? datOd = GetNullOrData.GetDateTime(reader, "dat_od");
                    DateTime? datDo = GetNullOrData.GetDateTime(reader, "dat_do");

                    // An absence with no end date is counted up to aDo.
                    if (datDo == null) { datDo = aDo; }
                    // A row adds its days only if it is the first row or starts the day after the
                    // previous row ended. For example, 1–10 then 11–20 both count, but 15–20 after
                    // 1–10 does not.
                    if (lastDatOd == null || lastDatOd == datOd)
                    {
                        delkaDnu += F_DateTime.DaysAfter(datOd.Value, datDo.Value);
                    }

                    // Checked after every row, so the method returns as soon as the running total
                    // passes mezera.
                    if (delkaDnu > mezera)
                    {
                        aActive = 3;
                        return aActive;
                    }

                    // Ulož nejmladší datum absence
                    lastDatOd = datDo.Value.AddDays(1);
                }
            }

            return aActive;
        }

        /// <summary>Pomocná metoda pro zápis do logovacího souboru.
        /// Parametry: zpráva</summary>
        private void ZapisReport(string aZprava)
        {
            // Each call opens the report in Append mode and closes it again, so earlier entries
            // are on disk even if the export fails later.
            StreamWriter sw = new StreamWriter(new FileStream(_cilReportu,
                System.IO.FileMode.Append,
                System.IO.FileAccess.Write));
            sw.WriteLine(aZprava);

            sw.Close();
        }

        /// <summary>Pomocná metoda pro zápis do logovacího souboru.
        /// Parametry: o. záznam pracovníka a zpráva</summary>
        private void ZapisReport(decimal aOsCislo, string aZprava)
        {
            string pom_pomld = "";
            StreamWriter sw = new StreamWriter(new FileStream(_cilReportu,
                System.IO.FileMode.Append,
                System.IO.FileAccess.Write));

            // _pom_osCislo starts at -1, so an employee's first message prints the heading.
            // Following messages for the same number are only indented.
            if (aOsCislo != _pom_osCislo)
            {
                // Záznam na jméno pracovníka zapiš pouze jednou,
                // v případě dalšího záznamu pouze odsadím bez zápisu jména pracovníka
                pom_pomld = "Osobní číslo: " + Convert.ToString(aOsCislo);

                _pom_osCislo = aOsCislo;

                sw.WriteLine(pom_pomld);
            }

            sw.WriteLine("\t" + aZprava);
            sw.Close();
        }

        private string DBValueToString(decimal aOs_cislo, object aObj, string aNazevElementu)
        {
            return DBValueToString(aOs_cislo, aObj, "", aNazevElementu);
        }

        private string DBValueToString(decimal aOs_cislo, object aObj, string aFormat, string aNazevElementu)
        {
            string id = Convert.ToString(aOs_cislo);
            string value = "";

            // NULL values are logged with the element name and returned as "".
            if (aObj == DBNull.Value)
            {
                string msg = "<" + aNazevElementu + "> - V databázi není vyplněna položka.";
                ZapisReport(aOs_cislo, msg);
            }

            if (aObj != DBNull.Value)
            {
                // With no format, any value is converted and trimmed. With a format, only DateTime
                // and decimal are formatted; any other type yields "".
                if (aFormat == "")
                    value = Convert.ToString(aObj).Trim();
                else if (aObj is System.DateTime)
                    value = ((System.DateTime)aObj).ToString(aFormat);
                else if (aObj is decimal)
                    value = ((decimal)aObj).ToString(aFormat);
            }

            return value;
        }

        /// <summary>Metoda pro přípravu záznamu o porběhu exportu - přidá informace o
        /// exportu, exportovaném souboru, času exportu apod. do prvního řádku reportu</summary>
        /// <param name="aCilExportu">Cesta k exportovanému souboru</param>
        /// <param name="aDatCas">Čas exportu</param>
        private void InitReport(string aCilExportu, string aDatCas)
        {
            string fileName = Path.GetFileNameWithoutExtension(aCilExportu);
            // The report sits beside the export with "_report.txt" appended to its name, e.g.
            // data.xml gives data_report.txt in the same directory.
            _cilReportu = Path.GetDirectoryName(aCilExportu) +
                          @"\" + fileName + "_report.txt";

            // FileMode.Create overwrites an existing report of the same name, so each export
            // starts a fresh report.
            StreamWriter sw = new StreamWriter(new FileStream(_cilReportu,
                System.IO.FileMode.Create,
                System.IO.FileAccess.Write));

            sw.WriteLine("Zpráva o exportu XML souboru");
            sw.WriteLine("----------------------------");
            sw.WriteLine("");
            sw.WriteLine("Exportovaný soubor: " + Path.GetFileName(aCilExportu));
            sw.WriteLine("Čas exportu: " + aDatCas);
            sw.WriteLine("");

            sw.Close();
        }

        /// <summary>
        /// Holds the employee number of the last ZapisReport heading. It starts at -1 so the first
        /// employee always gets a heading.
        /// </summary>
        private decimal _pom_osCislo = -1;
        private string _cilReportu;
    }
}
