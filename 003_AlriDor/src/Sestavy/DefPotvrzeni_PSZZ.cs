/*
 * Builds the data for the PSZZ confirmation report, with one record for each employment relation
 * that has qualifying hours in a chosen year. PotvrzeniAllNb checks the year and the configured
 * wage codes, turns the employee selection into either "all" or a list of personal numbers, calls
 * PotvrzeniAll, and serializes the resulting table to a JSON string. PotvrzeniAll loads employer
 * and branch address data, picks one of three SQL statements by year, and reads the grouped rows
 * in order. It folds consecutive rows of the same os_cislo and cislo_pom into a single PSZZ record
 * with up to twelve period slots. NevalidniOsCisla then lists which requested numbers produced no
 * record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Stateless report helper: no fields, so each call works only from its arguments,
    /// configuration lookups and the database.
    /// </summary>
    public class DefPotvrzeni_PSZZ
    {
        // Potvrzení PSZZ - podpůrná metoda pro generování dat pro XLSX
        // Výběr všech zaměstnanců najednou
        [PBProxyMethod]
        public bool PotvrzeniAllNb(string aIn, decimal aOsCislo, out string aJsonPlan, out string aErr, string aRok)
        {
            // pVl ends up as one of three forms that PotvrzeniAll understands: the caller's single
            // personal number, a comma-separated list taken from aIn, or the literal "all".
            string pVl = "";
            aErr = "";
            aJsonPlan = "";
            int pwVybranyRok;
            string pwKodMzdy = "";

            // The year is parsed before any database access, so a bad value returns false with
            // only aErr set and aJsonPlan left empty.
            if (!int.TryParse(aRok, out pwVybranyRok))
            {
                aErr = "Není zadána položka Rok nebo je zadána ve špatném formátu.";
                return false;
            }

            //Načtení pojmu
            pwKodMzdy = F_PojemInseqSep.Get("Potvrzení PSZZ", ",", false);
            // pwKodMzdy is spliced directly into the SQL "py.kod in (...)" clauses, so an empty
            // result would make those statements invalid. That is why the method stops here with
            // an explanation instead of running the query.
            if (pwKodMzdy.IsNullOrEmpty())
            {
                aErr = "Není zadán pojem Potvrzení PSZZ nebo je zadán ve špatném formátu.";
                aErr += "Proveďte 'Doplnit pojmy' v 'Mzdy-Mzdové číselníky-Pojmy', včetně výběrů jednotlivých mzdových kódů.";
                return false;
            }

            // An empty aIn means "only the current employee", so aOsCislo is used. Any other text
            // that is not "all" in any letter case is passed on trimmed, so " all " also reaches
            // PotvrzeniAll as "all".
            if (aIn.Trim() == "")
            {
                pVl = aOsCislo.ToString();
            }
            else if (aIn.ToLower() != "all")
            {
                pVl = aIn.Trim();
            }
            else
            {
                //Filtr pro všechny zaměstnance
                pVl = "all";
            }

            // aErr is passed by ref but PotvrzeniAll overwrites it at its end with the
            // unprocessed-numbers message, which is empty when every number was found.
            DataTable p_dt = PotvrzeniAll(pVl, ref aErr, pwVybranyRok, pwKodMzdy);

            // The method returns true even when aErr now lists unprocessed personal numbers. That
            // text is informational, and the table is still serialized.
            aJsonPlan = F_DataWindow.SerializeTableToDwDataStyleWithStructure(p_dt, null);

            return true;
        }

        //Metoda pro získání informací o všech náročných profesích
        public DataTable PotvrzeniAll(string aIn, ref string aErr, int aRok, string aKody)
        {
            // pwValidniOsCisla collects, with a trailing comma after each, the personal numbers
            // that actually produced a record. NevalidniOsCisla compares the request against it at
            // the end.
            string pSql = "";
            string pVl = "";
            string pwValidniOsCisla = "";
            string pSqlFilter = "";
            List<PSZZ> pwList = new List<PSZZ>();

            //Listy pro data o zaměstnavatelích - pobočky a osoby
            DateTime pwDatumOd = new DateTime(aRok, 01, 01);
            // Year bounds used in every SQL branch both to limit pichacky rows to the year and to
            // keep only relations that overlap it (started by 31.12 and not ended before 1.1).
            DateTime pwDatumDo = new DateTime(aRok, 12, 31);
            // Employer rows come from osoby joined with osoby_typ of type 'vl' or 'sh'. The
            // aliases match the Zamel members that are read later, and id_podniku is the key the
            // reader loop matches each employee's id_podniku against.
            List<Zamel> pwZamelMzda = SqlPrikaz.ExecuteCommand("SELECT a.id_podniku, a.nazev as nazev, a.sam_ulice as ulice, a.cislo_domu as cp, a.misto as obec, a.psc as psc, a.ico as ico, b.c_pole1 as var_symbol, b.c_pole2 as kod_ossz, b.c_pole3 as nazev_ossz FROM osoby a, osoby_typ b WHERE b.typ IN('vl', 'sh') AND a.id_osoby = b.id_osoby ").ToList<Zamel>();
            List<Zamel> pwZamelKancelar = new List<Zamel>();

            // Evidence pobočky - Kancelář
            if (Parametr_cti.Get("evid_pobocky") == "a" && !Zakaznik.IsCurrent("KANCELAR_POSLANECKE_SNEMOVNY"))
            {
                // With branch records switched on, each branch address is keyed by its kmen_str,
                // the centre attached to that branch, so an employee's kmen_str can select a
                // branch address in place of the company one.
                DataTable pwZamelKancelar_dt = SqlPrikaz.ExecuteCommand("SELECT pobocky.nazev as nazev, ulice as ulice, cislo as cp, misto as obec, psc as psc, var_symb as var_symbol, kod_ossz as kod_ossz, nazev_ossz as nazev_ossz, stred.str as kmen_str FROM pobocky, stred WHERE stred.pobocka = pobocky.pobocka");
                // kod_ossz is copied into a new string column, then the original is dropped and
                // the copy renamed. This gives the column a string type whatever its database type
                // is, while null values stay DBNull because the copy is skipped for them.
                pwZamelKancelar_dt.Columns.Add("kod_ossz_temp", typeof(string));
                foreach (DataRow pwRadek in pwZamelKancelar_dt.Rows)
                {
                    if (pwRadek["kod_ossz"] != System.DBNull.Value)
                    {
                        pwRadek["kod_ossz_temp"] = pwRadek["kod_ossz"].ToString();
                    }
                }
                pwZamelKancelar_dt.Columns.Remove("kod_ossz");
                pwZamelKancelar_dt.Columns["kod_ossz_temp"].ColumnName = "kod_ossz";
                pwZamelKancelar = pwZamelKancelar_dt.ToList<Zamel>();
            }

            //Příprava filtru
            if (aIn == "all")
            {
                // With "all" the filter becomes "os_cislo > 0", so every positive personal number
                // is included.
                pSqlFilter = " > 0 ";
            }
            else
            {
                // Each comma-separated item is parsed as a decimal with the invariant culture and
                // written back the same way, so only numbers reach the SQL text and unparsable
                // items are dropped. For example, "12, x, 7" gives " in (12,7) ".
                List<string> pwOsCisla = new List<string>();
                foreach (string pwPolozka in aIn.Split(','))
                {
                    decimal pwOsCislo;
                    if (decimal.TryParse(pwPolozka.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out pwOsCislo))
                    {
                        pwOsCisla.Add(pwOsCislo.ToString(CultureInfo.InvariantCulture));
                    }
                }
                // If no item parsed, the filter becomes " in (NULL) ", which matches no row, so
                // the reader loop sees no data and the result table is empty.
                pSqlFilter = " in (" + (pwOsCisla.Count > 0 ? String.Join(",", pwOsCisla) : "NULL") + ") ";
            }


            //Některé verze i uživatelé stále vyžadují stejnou (původní) funkčnost.
            if (aRok <= 2022)
            {
                //Načtení hlavního SQL příkazu do proměnné pro rok 2022 a dříve
                pSql = "SELECT pp.os_cislo,pp.cislo_pom,py.datum," +
                    "pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str," +
                    "sum(py.hodiny) as hodiny " +
                    "FROM prac_pom pp " +
                    "JOIN pracovnici pr ON pr.os_cislo = pp.os_cislo " +
                    "JOIN pichacky py ON pp.os_cislo = py.os_cislo AND pp.cislo_pom = py.cislo_pom AND py.datum >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " AND py.datum <=" + SqlPrikaz.DateTimeToString(pwDatumDo) + " " +
                    "WHERE pp.os_cislo" + pSqlFilter +
                    "AND pp.datum_nastupu <= " + SqlPrikaz.DateTimeToString(pwDatumDo) + " AND (pp.datum_ukonc >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " OR pp.datum_ukonc is null) " +
                    "AND ( pp.naroc_prof_produch = 'a' OR pp.naroc_prof_produch = 'r' ) " +
                    "AND py.kod in (" + aKody + ") " +
                    "GROUP BY pp.os_cislo,pp.cislo_pom,py.datum," +
                    "pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str";
            }
            else if (aRok <= 2024)
            {
                //Načtení hlavního SQL příkazu do proměnné pro roky 2023 a 2024
                pSql = "SELECT pp.os_cislo,pp.cislo_pom,py.datum," +
                    "pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str,sum(py.hodiny) as hodiny " +
                    "FROM prac_pom pp " +
                    "JOIN pracovnici pr ON pr.os_cislo = pp.os_cislo " +
                    "JOIN pichacky py ON pp.os_cislo = py.os_cislo AND pp.cislo_pom = py.cislo_pom AND py.datum >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " AND py.datum <=" + SqlPrikaz.DateTimeToString(pwDatumDo) + " " +
                    "WHERE pp.os_cislo" + pSqlFilter +
                    "AND pp.datum_nastupu <= " + SqlPrikaz.DateTimeToString(pwDatumDo) + " AND (pp.datum_ukonc >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " OR pp.datum_ukonc is null) " +
                    "AND pp.naroc_prof_produch = 'r' " +
                    "AND py.kod in (" + aKody + ") " +
                    "GROUP BY pp.os_cislo,pp.cislo_pom,py.datum,pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str " +
                    "UNION " +
                    "SELECT pz.os_cislo,pz.cislo_pom,pz.datum," +
                    "pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str,sum(py.hodiny) as hodiny " +
                    "FROM pom_zal pz " +
                    "JOIN pracovnici pr ON pr.os_cislo = pz.os_cislo " +
                    "JOIN pichacky py ON pz.os_cislo = py.os_cislo AND pz.cislo_pom = py.cislo_pom AND pz.datum = py.datum AND py.datum >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " AND py.datum <=" + SqlPrikaz.DateTimeToString(pwDatumDo) + " " +
                    "WHERE pz.os_cislo" + pSqlFilter +
                    "AND pz.datum_nastupu <= " + SqlPrikaz.DateTimeToString(pwDatumDo) + " AND (pz.datum_ukonc >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " OR pz.datum_ukonc is null) " +
                    "AND pz.naroc_prof_produch = 'a' " +
                    "AND py.kod in (" + aKody + ") " +
                    "GROUP BY pz.os_cislo,pz.cislo_pom,pz.datum,pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str";
            }
            else
            {
                // od roku 2025 kódy 'a' i 'r'
                pSql = "SELECT pz.os_cislo,pz.cislo_pom,pz.datum," +
                "pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str,sum(py.hodiny) as hodiny " +
                "FROM pom_zal pz " +
                "JOIN pracovnici pr ON pr.os_cislo = pz.os_cislo " +
                "JOIN pichacky py ON pz.os_cislo = py.os_cislo AND pz.cislo_pom = py.cislo_pom AND pz.datum = py.datum AND py.datum >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " AND py.datum <=" + SqlPrikaz.DateTimeToString(pwDatumDo) + " " +
                "WHERE pz.os_cislo" + pSqlFilter +
                "AND pz.datum_nastupu <= " + SqlPrikaz.DateTimeToString(pwDatumDo) + " AND (pz.datum_ukonc >= " + SqlPrikaz.DateTimeToString(pwDatumOd) + " OR pz.datum_ukonc is null) " +
                "AND ( pz.naroc_prof_produch = 'a' OR pz.naroc_prof_produch = 'r' ) " +
                "AND py.kod in (" + aKody + ") " +
                "GROUP BY pz.os_cislo,pz.cislo_pom,pz.datum,pr.jmeno,pr.prijmeni,pr.titul,pr.rodne_cislo,pr.id_podniku,pr.kmen_str";

            }

            //Načtení záznamů pro PSZZ
            using (IDataReader DataReader = SqlPrikaz.ExecuteReader(pSql))
            {
                // Reader state: pwAktualni* hold the key of the row just read and pwPredchozi* the
                // key of the row before it. A change between them marks where one PSZZ record
                // ends. pwCisloMesice is the next period slot, from 1 to 12, in the current
                // record.
                bool pwNaplen = false;
                bool pwEmpty = false;
                int pwidPodniku = 0;
                int pwCisloMesice = 1;
                decimal pwAktualniOsCislo = 0;
                int? pwAktualniCisloPom = 0;
                decimal pwPredchoziOsCislo = 0;
                int? pwPredchoziCisloPom = 0;
                string pwKmenStr = "";
                pwNaplen = DataReader.Read();

                if (pwNaplen)
                {
                    // The first row's key is loaded before the loop. pwPredchoziCisloPom is set to
                    // null so the first pass registers a key change but skips the flush, since
                    // there is no earlier record to save yet.
                    pwAktualniOsCislo = (decimal)GetNullOrData.GetDecimal(DataReader, "os_cislo");
                    pwAktualniCisloPom = GetNullOrData.GetInt16(DataReader, "cislo_pom");
                    pwPredchoziOsCislo = 0;
                    pwPredchoziCisloPom = null;
                    pwidPodniku = (int)GetNullOrData.GetInt16(DataReader, "id_podniku");
                    pwKmenStr = GetNullOrData.GetString(DataReader, "kmen_str");
                }
                PSZZ pwPSZZ = new PSZZ();
                Zamel pwZamel;
                while (pwNaplen)
                {
                    // pwEmpty is set true for any row with a positive personal number. It is
                    // cleared again in the same pass only when a previous record is flushed below.
                    pwEmpty = pwAktualniOsCislo > 0 ? true : false;

                    //Kontrola pro více řádků ve výpočtu OSZČ a CP
                    if (pwAktualniOsCislo != pwPredchoziOsCislo || pwAktualniCisloPom != pwPredchoziCisloPom)
                    {
                        //Vložit zaměstnance do seznamu
                        if (pwPredchoziOsCislo != 0 && pwPredchoziCisloPom != null)
                        {
                            pwList.Add(pwPSZZ);
                            pwEmpty = false;
                            pwCisloMesice = 1;
                            pwValidniOsCisla += pwPSZZ.os_cislo + ",";
                            pwPSZZ = new PSZZ();
                        }
                    }

                    // Employer lookup is repeated for every row: first the company by id_podniku,
                    // then, if branches were loaded, a branch whose kmen_str equals this row's
                    // trimmed kmen_str.
                    pwidPodniku = (int)GetNullOrData.GetInt16(DataReader, "id_podniku");
                    pwKmenStr = GetNullOrData.GetString(DataReader, "kmen_str").Trim();

                    // dle id_podniku porovnávám záměl - zkušenosti přesto vedou k vyšší míře jistoty nalezení správného pracovníka
                    pwZamel = pwZamelMzda.FirstOrDefault(z => z.id_podniku == pwidPodniku);
                    if (pwZamelKancelar.Count > 0)
                    {
                        Zamel pwZamelTemp = pwZamelKancelar.FirstOrDefault(z => z.kmen_str == pwKmenStr);
                        // A branch match replaces the name, street, house number, town, postcode
                        // and variable symbol. The ICO and the OSSZ code and name still come from
                        // the company row.
                        if (!EqualityComparer<Zamel>.Default.Equals(pwZamelTemp, default(Zamel)))
                        {
                            pwZamel.nazev = pwZamelTemp.nazev;
                            pwZamel.ulice = pwZamelTemp.ulice;
                            pwZamel.cp = pwZamelTemp.cp;
                            pwZamel.obec = pwZamelTemp.obec;
                            pwZamel.psc = pwZamelTemp.psc;
                            pwZamel.var_symbol = pwZamelTemp.var_symbol;
                        }
                    }

                    // Identity, employer and employee fields are rewritten on every row of a
                    // group. Rows of one group share os_cislo and cislo_pom, so the record keeps
                    // the values from its last row.
                    pwPSZZ.os_cislo = pwAktualniOsCislo;
                    pwPSZZ.cislo_pom = pwAktualniCisloPom;
                    // nazev_ossz joins the OSSZ code and name with a space. A missing part becomes
                    // an empty string, so two missing parts give a single space.
                    pwPSZZ.nazev_ossz = (pwZamel.kod_ossz != null ? pwZamel.kod_ossz.Trim() : "") + " " + (pwZamel.nazev_ossz != null ? pwZamel.nazev_ossz.Trim() : "");
                    pwPSZZ.rok = aRok.ToString();

                    //Údaje o zaměstnavateli
                    pwPSZZ.zamel_nazev = pwZamel.nazev != null ? pwZamel.nazev.Trim() : "";
                    pwPSZZ.zamel_ic = pwZamel.ico != null ? pwZamel.ico.Trim() : "";
                    pwPSZZ.zamel_vs = pwZamel.var_symbol != null ? pwZamel.var_symbol.Trim() : "";
                    pwPSZZ.zamel_ulice = pwZamel.ulice != null ? pwZamel.ulice.Trim() : "";
                    pwPSZZ.zamel_cp = pwZamel.cp != null ? pwZamel.cp.Trim() : "";
                    pwPSZZ.zamel_obec = pwZamel.obec != null ? pwZamel.obec.Trim() : "";
                    pwPSZZ.zamel_psc = pwZamel.psc != null ? pwZamel.psc.Trim() : "";
                    pwPSZZ.zamel_stat = pwZamel.stat != null ? pwZamel.stat.Trim() : "";
                    pwPSZZ.zamel_email = pwZamel.email != null ? pwZamel.email.Trim() : "";
                    pwPSZZ.zamel_telefon = pwZamel.telefon != null ? pwZamel.telefon.Trim() : "";
                    pwPSZZ.zamel_idds = pwZamel.id_ds != null ? pwZamel.id_ds.Trim() : "";

                    //Údaje o zaměstnanci
                    pwPSZZ.zamec_jmeno = GetNullOrData.GetString(DataReader, "jmeno");
                    pwPSZZ.zamec_prijmeni = GetNullOrData.GetString(DataReader, "prijmeni");
                    pwPSZZ.zamec_titul = GetNullOrData.GetString(DataReader, "titul");
                    // Birth date is derived from the rodne_cislo value by
                    // F_RodneCislo.DatumNarozeni and formatted as dd.MM.yyyy. The raw number is
                    // stored alongside it in zamec_rc.
                    pwPSZZ.zamec_dn = F_RodneCislo.DatumNarozeni(GetNullOrData.GetString(DataReader, "rodne_cislo")).ToString("dd.MM.yyyy");
                    pwPSZZ.zamec_rc = GetNullOrData.GetString(DataReader, "rodne_cislo");


                    //Vyplnit řádek období
                    DateTime pwDatumZaznamu = (DateTime)GetNullOrData.GetDateTime(DataReader, "datum");
                    // Each reader row is one grouped date for the relation, with hodiny being the
                    // sum of its pichacky hours for the listed wage codes.
                    decimal pwHodiny = (decimal)GetNullOrData.GetDecimal(DataReader, "hodiny");

                    // Hours are turned into a count of eight-hour shifts, rounding up twice. For
                    // example, 20.5 hours becomes 21 after the first ceiling, 21 / 8 = 2.625, and
                    // that rounds up to "3".
                    string p_sPocHodP = ((int)System.Math.Ceiling(System.Math.Ceiling(pwHodiny) / 8)).ToString();
                    string p_sDatmOd = pwDatumZaznamu.ToString("dd.MM.yyyy").Trim();
                    // A period runs from the row's date to the date PosledniDen returns for it.
                    // Both are formatted dd.MM.yyyy.
                    string p_sDatmDo = pwDatumZaznamu.PosledniDen().ToString("dd.MM.yyyy").Trim();

                    // Rows fill the twelve period slots in the order the reader returns them. A
                    // thirteenth or later row in the same group matches no case, so its data is
                    // not stored.
                    switch (pwCisloMesice)
                    {
                        case 1:
                            pwPSZZ.obdOd1 = p_sDatmOd;
                            pwPSZZ.obdDo1 = p_sDatmDo;
                            pwPSZZ.obdPocet1 = p_sPocHodP;
                            break;
                        case 2:
                            pwPSZZ.obdOd2 = p_sDatmOd;
                            pwPSZZ.obdDo2 = p_sDatmDo;
                            pwPSZZ.obdPocet2 = p_sPocHodP;
                            break;
                        case 3:
                            pwPSZZ.obdOd3 = p_sDatmOd;
                            pwPSZZ.obdDo3 = p_sDatmDo;
                            pwPSZZ.obdPocet3 = p_sPocHodP; ;
                            break;
                        case 4:
                            pwPSZZ.obdOd4 = p_sDatmOd;
                            pwPSZZ.obdDo4 = p_sDatmDo;
                            pwPSZZ.obdPocet4 = p_sPocHodP;
                            break;
                        case 5:
                            pwPSZZ.obdOd5 = p_sDatmOd;
                            pwPSZZ.obdDo5 = p_sDatmDo;
                            pwPSZZ.obdPocet5 = p_sPocHodP;
                            break;
                        case 6:
                            pwPSZZ.obdOd6 = p_sDatmOd;
                            pwPSZZ.obdDo6 = p_sDatmDo;
                            pwPSZZ.obdPocet6 = p_sPocHodP;
                            break;
                        case 7:
                            pwPSZZ.obdOd7 = p_sDatmOd;
                            pwPSZZ.obdDo7 = p_sDatmDo;
                            pwPSZZ.obdPocet7 = p_sPocHodP;
                            break;
                        case 8:
                            pwPSZZ.obdOd8 = p_sDatmOd;
                            pwPSZZ.obdDo8 = p_sDatmDo;
                            pwPSZZ.obdPocet8 = p_sPocHodP;
                            break;
                        case 9:
                            pwPSZZ.obdOd9 = p_sDatmOd;
                            pwPSZZ.obdDo9 = p_sDatmDo;
                            pwPSZZ.obdPocet9 = p_sPocHodP;
                            break;
                        case 10:
                            pwPSZZ.obdOd10 = p_sDatmOd;
                            pwPSZZ.obdDo10 = p_sDatmDo;
                            pwPSZZ.obdPocet10 = p_sPocHodP;
                            break;
                        case 11:
                            pwPSZZ.obdOd11 = p_sDatmOd;
                            pwPSZZ.obdDo11 = p_sDatmDo;
                            pwPSZZ.obdPocet11 = p_sPocHodP;
                            break;
                        case 12:
                            pwPSZZ.obdOd12 = p_sDatmOd;
                            pwPSZZ.obdDo12 = p_sDatmDo;
                            pwPSZZ.obdPocet12 = p_sPocHodP;
                            break;
                    }
                    // The counter only grows within a record. It is reset to 1 only when a flush
                    // at a key change starts the next record.
                    pwCisloMesice++;

                    //získání dat pro porovnávání více pracovních poměrů
                    pwPredchoziOsCislo = pwAktualniOsCislo;
                    pwPredchoziCisloPom = pwAktualniCisloPom;
                    // The previous key is saved before advancing, so the next pass compares the
                    // new row with the one just processed. When Read returns false the loop ends
                    // and the current key values are left as they were.
                    pwNaplen = DataReader.Read();

                    if (pwNaplen)
                    {
                        pwAktualniOsCislo = (decimal)GetNullOrData.GetDecimal(DataReader, "os_cislo");
                        pwAktualniCisloPom = GetNullOrData.GetInt16(DataReader, "cislo_pom");
                    }
                }

                DataReader.Close();

                //Dodatečný přídavek do listu pokud není prázdný nebo pokud celý list nebyl pro jednoho zaměstnance - nemají být přidány záznamy s prázdnými daty
                if (pwEmpty)
                {
                    // After the loop, the record still being built is added only if pwEmpty is
                    // true. pwEmpty keeps the value left by the last pass: true from the
                    // personal-number check, or false if that pass had just flushed a previous
                    // record.
                    pwList.Add(pwPSZZ);
                    pwValidniOsCisla += pwPSZZ.os_cislo + ",";
                }
            }



            //Převod formátu
            DataTable pwFinal = pwList.ToDataTable();

            // Zjištění nezpracovaných osobních čísel
            pVl = NevalidniOsCisla(aIn, pwValidniOsCisla);


            // A non-empty list of skipped numbers is reformatted with ", " separators and prefixed
            // with the explanation that these employees are not marked as a demanding profession
            // or had no worked shifts. With "all", pVl already holds the fixed notice from
            // NevalidniOsCisla and gets this prefix too.
            if (pVl != "")
            {
                pVl = pVl.Replace(",", ", ");
                pVl = "Následující osobní čísla nebyla zpracována (dle dat zaměstnanci nebyli či nejsou označeni jako \"náročná profese\") nebo v žádném měsíci nebyly zjištěny odpracované směny: " + pVl;
            }

            // aErr is replaced, not appended to, so the caller sees only this message or an empty
            // string.
            aErr = pVl;

            return pwFinal;
        }
        /// <summary>
        /// Returns the requested personal numbers that do not appear among the processed ones,
        /// joined by commas. For "all" it returns a fixed notice instead of a list.
        /// </summary>
        public string NevalidniOsCisla(string aPozadovanaOsCisla, string aValidniOsCisla)
        {
            string pwVystup = "";

            //Všechny
            if (aPozadovanaOsCisla == "all")
            {
                pwVystup = "Při volbě všech os. čísel nejsou vypisována nezpracovaná osobní čísla.";
            }
            else
            {
                // Both inputs are split on commas without trimming or parsing, so the comparison
                // is plain string equality. For example, requested "5,9" against processed "5,"
                // leaves "9". The trailing comma of the processed list only adds an empty entry.
                string[] pwPozadovana = aPozadovanaOsCisla.Split(',');
                string[] pwValidni = aValidniOsCisla.Split(',');
                // Except also removes duplicate requested numbers, so each skipped number is
                // reported once.
                string[] pwVynechana = pwPozadovana.Except(pwValidni).ToArray();
                pwVystup = String.Join(",", pwVynechana);
            }

            return pwVystup;
        }
    }

    // Potvrzení PSZZ - data sestavy
    public class PSZZ
    {
        /// <summary>
        /// One report record for each employment relation: os_cislo and cislo_pom are the key that
        /// PotvrzeniAll groups reader rows by.
        /// </summary>
        public decimal os_cislo { get; set; }
        public int? cislo_pom { get; set; }
        /// <summary>
        /// Holds the OSSZ code and name joined by a space, taken from the company row even when
        /// branch address fields are used.
        /// </summary>
        public string nazev_ossz { get; set; }
        /// <summary>
        /// Report year as text, copied from the year argument of PotvrzeniAll.
        /// </summary>
        public string rok { get; set; }
        /// <summary>
        /// zamel_* members describe the employer. They are trimmed copies of the company row, or of
        /// the matched branch row where it supplies a value, and empty strings when a source value
        /// is null.
        /// </summary>
        public string zamel_nazev { get; set; }
        public string zamel_ic { get; set; }
        public string zamel_vs { get; set; }
        public string zamel_ulice { get; set; }
        public string zamel_cp { get; set; }
        public string zamel_obec { get; set; }
        public string zamel_psc { get; set; }
        /// <summary>
        /// zamel_stat, zamel_email, zamel_telefon and zamel_idds are read from Zamel members that
        /// neither employer query selects by name, so their content depends on how ToList fills
        /// Zamel.
        /// </summary>
        public string zamel_stat { get; set; }
        public string zamel_email { get; set; }
        public string zamel_telefon { get; set; }
        public string zamel_idds { get; set; }
        /// <summary>
        /// zamec_* members describe the employee and are read directly from the reader, except
        /// zamec_dn, which is derived from the rodne_cislo value.
        /// </summary>
        public string zamec_jmeno { get; set; }
        public string zamec_prijmeni { get; set; }
        public string zamec_titul { get; set; }
        public string zamec_dn { get; set; }
        public string zamec_rc { get; set; }
        /// <summary>
        /// Twelve numbered period slots, each with a start date, an end date and a shift count, all
        /// stored as preformatted strings. Slots beyond the number of rows for the relation stay
        /// null.
        /// </summary>
        public string obdOd1 { get; set; }
        public string obdDo1 { get; set; }
        public string obdPocet1 { get; set; }
        public string obdOd2 { get; set; }
        public string obdDo2 { get; set; }
        public string obdPocet2 { get; set; }
        public string obdOd3 { get; set; }
        public string obdDo3 { get; set; }
        public string obdPocet3 { get; set; }
        public string obdOd4 { get; set; }
        public string obdDo4 { get; set; }
        public string obdPocet4 { get; set; }
        public string obdOd5 { get; set; }
        public string obdDo5 { get; set; }
        public string obdPocet5 { get; set; }
        public string obdOd6 { get; set; }
        public string obdDo6 { get; set; }
        public string obdPocet6 { get; set; }
        public string obdOd7 { get; set; }
        public string obdDo7 { get; set; }
        public string obdPocet7 { get; set; }
        public string obdOd8 { get; set; }
        public string obdDo8 { get; set; }
        public string obdPocet8 { get; set; }
        public string obdOd9 { get; set; }
        public string obdDo9 { get; set; }
        public string obdPocet9 { get; set; }
        public string obdOd10 { get; set; }
        public string obdDo10 { get; set; }
        public string obdPocet10 { get; set; }
        public string obdOd11 { get; set; }
        public string obdDo11 { get; set; }
        public string obdPocet11 { get; set; }
        public string obdOd12 { get; set; }
        public string obdDo12 { get; set; }
        public string obdPocet12 { get; set; }
    }
}
