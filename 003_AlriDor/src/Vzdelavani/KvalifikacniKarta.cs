/*
 * Assembles an employee's qualification card as DataTables or as lists of KvalifKartaItem. The
 * card holds the highest education, the education and practice required by current work positions,
 * the required certificates and the certificates actually obtained. The employee number is fixed
 * at construction and scopes the queries. Three per-instance tables (certificate records,
 * superior-certificate links and exception rows) are loaded on first access and then reused.
 * PozadovanaOsvedceni and the table-returning ZiskanaOsvedceni both rely on the private
 * ZiskanaOsvedceni overload, which evaluates one certificate code against those cached tables.
 * ZiskanePozadavky is the top-level merge: it converts both tables to items, pairs each required
 * code with its obtained records, appends the unmatched records and sorts the result.
 */
using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace AlriDor.Vzdelavani
{
    /// <summary>
    /// Get data for Kvalifikační karta of account/employee
    /// </summary>
    public class KvalifikacniKarta
    {
        #region private variables
        /// <summary>
        /// Backing cache for db_sko_sezn; null means it has not been loaded yet.
        /// </summary>
        DataTable _sko_sezn;
        /// <summary>
        /// All sko_sezn rows of the employee, fetched on the first read and kept for the lifetime
        /// of the instance. Records changed after that first access are not seen by this instance.
        /// The private ZiskanaOsvedceni reads it once for each certificate code it evaluates.
        /// </summary>
        DataTable db_sko_sezn
        {
            get
            {
                if (_sko_sezn == null)
                {
                    ParametryPrikazu ps_param = new ParametryPrikazu();
                    // The employee number goes in as a decimal command parameter instead of being
                    // concatenated into the SQL text.
                    ps_param.Add(new VelmeZo("os_cislo", _osCislo, DbType.Decimal));

                    // Column definitions for datum and plati_do as DateTime, passed to
                    // ExecuteCommand with the query; the LINQ filters below read these two columns
                    // as dates.
                    DataColumn[] takeDateTime = {
                        new DataColumn("datum", typeof(DateTime)),
                        new DataColumn("plati_do", typeof(DateTime))
                    };

                    _sko_sezn = SqlPrikaz.ExecuteCommand(
                        "SELECT * FROM sko_sezn WHERE os_cislo = @os_cislo",
                        takeDateTime, true, ref ps_param);
                }

                return _sko_sezn;
            }
        }

        /// <summary>
        /// Backing cache for db_sko_nadraz; null until first read.
        /// </summary>
        DataTable _sko_nadraz;
        /// <summary>
        /// Links from the employee's certificate records to superior certificates: each
        /// sko_nadraz_osve row whose nadraz_osve matches a cis_osve in the employee's sko_sezn,
        /// joined to sko_cisl for the superior's name. doba_nahrazeni decides how the private
        /// ZiskanaOsvedceni derives the end date. Loaded once per instance, like db_sko_sezn.
        /// </summary>
        DataTable db_sko_nadraz
        {
            get
            {
                if (_sko_nadraz == null)
                {
                    ParametryPrikazu ps_param = new ParametryPrikazu();
                    ps_param.Add(new VelmeZo("os_cislo", _osCislo, DbType.Decimal));

                    DataColumn[] takeDateTime = {
                        new DataColumn("datum", typeof(DateTime)),
                        new DataColumn("plati_do", typeof(DateTime))
                    };
                    string cmdText = "SELECT nadraz_osve, text_osve, datum," +
                        " plati_do, doba_nahrazeni FROM sko_nadraz_osve n" +
                        " INNER JOIN sko_sezn s ON n.nadraz_osve = s.cis_osve" +
                        " INNER JOIN sko_cisl c ON n.nadraz_osve = c.cislo" +
                        " WHERE os_cislo = @os_cislo";
                    _sko_nadraz = SqlPrikaz.ExecuteCommand(
                        cmdText,
                        takeDateTime, true, ref ps_param);
                }

                return _sko_nadraz;
            }
        }

        DataTable _vyjimky;
        /// <summary>
        /// Exception rows of the employee with id_tabul 3, each holding a validity range and a
        /// certificate code in pro_co. They are consulted only when neither an own record nor a
        /// superior certificate covers a code. Cached after the first load.
        /// </summary>
        DataTable db_vyjimky
        {
            get
            {
                if (_vyjimky == null)
                {
                    ParametryPrikazu ps_param = new ParametryPrikazu();
                    ps_param.Add(new VelmeZo("os_cislo", _osCislo, DbType.Decimal));

                    DataColumn[] takeDateTime = {
                        new DataColumn("datum_od", typeof(DateTime)),
                        new DataColumn("datum_do", typeof(DateTime))
                    };
                    // id_tabul 3 limits this cache to the rows matched by certificate code;
                    // PozadVzdelAPraxe reads id_tabul 1 rows with its own query instead.
                    string cmdText = "SELECT datum_od, datum_do, pro_co FROM vyjimky WHERE id_tabul = 3" +
                        " AND os_cislo = @os_cislo";
                    _vyjimky = SqlPrikaz.ExecuteCommand(
                        cmdText,
                        takeDateTime, true, ref ps_param);
                }

                return _vyjimky;
            }
        }

        /// <summary>
        /// Employee number set by the constructors and not changed afterwards; every cached table
        /// is loaded for this value, so one instance serves one employee.
        /// </summary>
        decimal _osCislo;

        #endregion

        /// <summary>
        /// Vytvoření instance pro aktuálně přihlášeneho zaměstnance
        /// </summary>
        public KvalifikacniKarta()
        {
            // Takes the number of the logged-in user at construction time; a later change in
            // Globals does not affect this instance.
            _osCislo = Globals.OsCislo;
        }

        /// <summary>
        /// Vytvoření instance pro zaměstnance s daným os. číslem
        /// </summary>
        /// <param name="os_cislo">Os. číslo zaměstnance</param>
        public KvalifikacniKarta(decimal os_cislo)
        {
            // The number is stored as given, with no check here that such an employee exists.
            _osCislo = os_cislo;
        }

        /// <summary>
        /// Maximalni vzdelani zamestnance
        /// </summary>
        public DataTable MaxVzdelani()
        {
            // Selects the employee's rows at the highest stupen, newest rok_ukonc first. Only the
            // first row is read below, so when several records share the top level, the one
            // finished most recently wins. The number is concatenated into the SQL text in its
            // ToString form.
            string cmt = "SELECT stupen, obor, druh_zkousky," +
                " rok_ukonc, skola FROM vzdelani WHERE os_cislo = " + _osCislo.ToString() +
                " AND stupen = (SELECT max(stupen) FROM vzdelani WHERE os_cislo = " + _osCislo.ToString() +
                ") ORDER BY rok_ukonc DESC";
            // The result holds at most one row; with no education records it is returned empty but
            // with its columns defined.
            DataTable dt = new DataTable("max_vzdelani");
            dt.Columns.Add("stupen", typeof(string));
            dt.Columns.Add("obor", typeof(string));
            dt.Columns.Add("druh_zkousky", typeof(string));
            dt.Columns.Add("rok_ukonc", typeof(Int16));
            dt.Columns.Add("skola", typeof(string));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(cmt))
            {
                if (dr.Read())
                {
                    DataRow newrow = dt.NewRow();
                    // stupen and obor are read as codes and replaced by the texts CisVzdelani
                    // returns for them; the other fields are copied as read.
                    newrow["stupen"] = CisVzdelani.Stupen(dr["stupen"].ToString());
                    newrow["obor"] = CisVzdelani.Obor(dr["obor"].ToString());
                    newrow["druh_zkousky"] = dr["druh_zkousky"];
                    newrow["rok_ukonc"] = dr["rok_ukonc"];
                    newrow["skola"] = dr["skola"];
                    dt.Rows.Add(newrow);
                }

                dr.Close();
            }

            return dt;
        }

        /// <summary>
        /// Pozadovane vzdelani a praxe na aktualnim pracovnim miste
        /// </summary>
        public DataTable PozadVzdelAPraxe()
        {
            // Employment relations active today: started on or before today and either not ended
            // or ending today or later. DateTime.Now.Date drops the time of day, so a relation
            // ending today still counts.
            string cmt = "SELECT cislo_pom, id_pracmist FROM prac_pom WHERE os_cislo = " +
                SqlPrikaz.ValueToString(_osCislo) + " AND datum_nastupu <= " + SqlPrikaz.ValueToString(DateTime.Now.Date) +
                " AND ( datum_ukonc >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR datum_ukonc IS NULL )";

            // One row per visible active relation that has a work position; the three vyjimka
            // columns are filled in a second pass below.
            DataTable dt = new DataTable();
            dt.Columns.Add("stupen", typeof(string));
            dt.Columns.Add("obor", typeof(string));
            dt.Columns.Add("skupina_oboru", typeof(string));
            dt.Columns.Add("praxe", typeof(string));
            dt.Columns.Add("vyjimka_od", typeof(DateTime));
            dt.Columns.Add("vyjimka_do", typeof(DateTime));
            dt.Columns.Add("vyjimka_povolil", typeof(string));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(cmt))
            {
                while (dr.Read())
                {
                    Int16 cislo_pom = GetNullOrData.GetInt16(dr, 0, 0);
                    int id_pracmist = GetNullOrData.GetInt32(dr, 1, 0);
                    // Relations the current user has no row rights for are skipped, and so are
                    // those whose id_pracmist is not above 0.
                    if (Globals.RadkovePrava.OsCislo(_osCislo, cislo_pom))
                    {
                        if (id_pracmist > 0)
                        {
                            PracMisto pracMisto = new PracMisto(id_pracmist);
                            DataRow newRow = dt.NewRow();
                            // Attribute numbers map to columns here: 15 to stupen, 17 to obor and
                            // 31 to skupina_oboru through AtributZCis, while 16 fills praxe
                            // through HodnotaAtributu.
                            newRow["stupen"] = pracMisto.AtributZCis(15);
                            newRow["obor"] = pracMisto.AtributZCis(17);
                            newRow["skupina_oboru"] = pracMisto.AtributZCis(31);
                            newRow["praxe"] = pracMisto.HodnotaAtributu(16);
                            dt.Rows.Add(newRow);
                        }
                    }
                }
                dr.Close();
            }


            // The second pass starts only after the first reader is closed. The exception query
            // does not depend on the row, so every row gets the same first id_tabul 1 exception
            // valid today, or stays empty when there is none.
            foreach (DataRow dr in dt.Rows)
            {
                string cmd = "select datum_od, datum_do, povolil from vyjimky where id_tabul = 1 and os_cislo = " +
                    _osCislo.ToString() +
                    " and (datum_od is null or datum_od <= " + SqlPrikaz.DateTimeToString(DateTime.Today) +
                    ") and (datum_do is null or datum_do >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + ")";

                using (IDataReader dr_sql = SqlPrikaz.ExecuteReader(cmd))
                {
                    if (dr_sql.Read())
                    {
                        dr["vyjimka_od"] = dr_sql["datum_od"];
                        dr["vyjimka_do"] = dr_sql["datum_do"];
                        // A povolil of 0 leaves vyjimka_povolil empty; a positive number is turned
                        // into the approver's full name.
                        decimal povolil = GetNullOrData.GetDecimal(dr_sql, "povolil", 0);
                        if (povolil > 0)
                        {
                            dr["vyjimka_povolil"] = Pracovnik.CeleJmeno(povolil);
                        }

                    }
                }

            }

            return dt;
        }

        /// <summary>
        /// Vrati seznam pozadovanych osvedceni
        /// </summary>
        public DataTable PozadovanaOsvedceni()
        {
            // Collects required certificates from two sources: personal requirements in
            // pozadav_funk and certificate attributes of the employee's work positions.
            // zdroj_cislo keeps the source kind. vyjimka_od, vyjimka_do and vyjimka_povolil are
            // never filled by this method. The column names must match what pozadavkyToList reads
            // back.
            DataTable dt = new DataTable("pozad_osved");
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("perioda", typeof(int));
            dt.Columns.Add("zdroj", typeof(string));
            dt.Columns.Add("zdroj_cislo", typeof(short));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum_do", typeof(DateTime));
            dt.Columns.Add("vyjimka_od", typeof(DateTime));
            dt.Columns.Add("vyjimka_do", typeof(DateTime));
            dt.Columns.Add("vyjimka_povolil", typeof(string));
            dt.Columns.Add("vyjimka_duvod", typeof(string));

            // Requirements valid today, where a null datum_od or datum_do counts as an open end,
            // joined to sko_cisl for the name and the period.
            string cmd = "select s.cislo, s.text_osve, p.druh, s.perioda from pozadav_funk p, sko_cisl s where p.os_cislo = " +
                _osCislo.ToString() + " and p.c_skol = s.cislo and (p.datum_od <= " + TDate.Today.ToDbString() +
                " or p.datum_od is null) and (p.datum_do >= " + TDate.Today.ToDbString() +
                " or p.datum_do is null)";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(cmd))
            {
                while (dr.Read())
                {
                    DataRow dr_osv = dt.NewRow();
                    dr_osv["cislo"] = GetNullOrData.GetDbString(dr, 0);
                    dr_osv["nazev"] = GetNullOrData.GetDbStringPreklad(dr, 1);
                    Int16 zdroj_cislo = GetNullOrData.GetInt16(dr, 2, 0);
                    dr_osv["zdroj_cislo"] = zdroj_cislo;
                    // The requirement kind picks a localized source label: 7, 8 or 9, and 10 each
                    // have their own text, and every other value gets the personal-requirement
                    // text.
                    switch (zdroj_cislo)
                    {
                        case 7:
                            dr_osv["zdroj"] = ReadGlobalResource.ZmenaTextu("[%Adaptační plán%]");
                            break;
                        case 8:
                        case 9:
                            dr_osv["zdroj"] = ReadGlobalResource.ZmenaTextu("[%Hodnocení%]");
                            break;
                        case 10:
                            dr_osv["zdroj"] = ReadGlobalResource.ZmenaTextu("[%Kariéra%]");
                            break;
                        default:
                            dr_osv["zdroj"] = ReadGlobalResource.ZmenaTextu("[%Osobní požadavek%]");
                            break;
                    }
                    dr_osv["perioda"] = GetNullOrData.GetDbInt32(dr, 3);
                    dt.Rows.Add(dr_osv);
                }
                dr.Close();
            }

            // pozadavky pracovni pozice
            List<int> idPracMist = PracovniMista.PracMista.ZamPM(_osCislo).ToList();
            foreach (int idPm in idPracMist)
            {
                // Positions are read with their state as of today.
                PracMisto pm = new PracMisto(idPm, DateTime.Today);
                DataRow[] attrs = pm.Atributy().Select("ciselnik LIKE 'dddw_osved%' AND hodnota IS NOT NULL");
                foreach (DataRow attr in attrs)
                {
                    // hodnota holds the certificate code, used both as cislo and for the period
                    // lookup.
                    string cisOsveCislo = GetNullOrData.GetString(attr["hodnota"], true);
                    DataRow dr_osv = dt.NewRow();
                    dr_osv["cislo"] = cisOsveCislo;
                    string nazev = GetNullOrData.GetString(attr["hodnota_text"], true);
                    // The display text is cut after the first " - ". For "K1 - Welding", IndexOf
                    // gives 2, index becomes 5, and Substring keeps "Welding". A text without the
                    // separator is kept whole.
                    int index = nazev.IndexOf(" - ");
                    if (index > -1)
                    {
                        index += 3;
                        nazev = nazev.Substring(index, nazev.Length - index);
                    }
                    // The shortened name is translated with GetStringPreklad before it is stored.
                    dr_osv["nazev"] = GetNullOrData.GetStringPreklad(nazev);
                    ParametryPrikazu per_param = new ParametryPrikazu();
                    per_param.Add(new VelmeZo("cislo", cisOsveCislo, DbType.String));
                    // The period comes from sko_cisl by code through a parameterized query and
                    // stays 0 when the code is not found.
                    int perioda = 0;
                    using (IDataReader dr_per = SqlPrikaz.ExecuteReader(
                        "SELECT perioda from sko_cisl where cislo = @cislo", per_param))
                    {
                        if (dr_per.Read())
                        {
                            perioda = GetNullOrData.GetInt32(dr_per, 0, 0);
                        }
                        dr_per.Close();
                    }
                    dr_osv["perioda"] = perioda;
                    // The source text joins the localized label with the position name, so rows
                    // from different positions stay distinguishable.
                    dr_osv["zdroj"] = ReadGlobalResource.ZmenaTextu("[%Pracovní místo%]") + ": " + pm.Nazev;
                    // -1 marks a work-position requirement. pozadavkyToList sorts ascending by
                    // this column, so within one code such rows come before rows with a higher
                    // zdroj_cislo and survive the duplicate filter in ZiskanePozadavky.
                    dr_osv["zdroj_cislo"] = -1;
                    dt.Rows.Add(dr_osv);
                }

            }


            // Third pass over all rows of both sources. For each row with a non-empty code, the
            // trimmed code and its period go to the private ZiskanaOsvedceni. That method works
            // from the cached tables, so each of them is loaded at most once across all rows.
            foreach (DataRow dr_p in dt.Rows)
            {
                string cis_osve = dr_p["cislo"].ToString();
                // The period is read back from the row, with 0 as the default for an empty value.
                int perioda = GetNullOrData.GetInt32(dr_p["perioda"], 0);
                if (!String.IsNullOrEmpty(cis_osve))
                {
                    cis_osve = cis_osve.Trim();
                    StrDatOsv dat = ZiskanaOsvedceni(cis_osve, perioda);

                    // The date columns are DateTime typed, so a missing date is stored as
                    // DBNull.Value and a present one as its DateTime.
                    if (dat.datumOd == null)
                    {
                        dr_p["datum_od"] = DBNull.Value;
                    } else
                    {
                        dr_p["datum_od"] = dat.datumOd;
                    }
                    if (dat.datumDo == null)
                    {
                        dr_p["datum_do"] = DBNull.Value;
                    } else
                    {
                        dr_p["datum_do"] = dat.datumDo;
                    }
                    dr_p["vyjimka_duvod"] = dat.vyjimkaDuvod;
                }
            }

            return dt;
        }

        /// <summary>
        /// Obtained certificate records of the employee, newest datum first. Each is joined with
        /// its catalogue entry, its kind description, its type meaning from univ_cisel list 31 and
        /// its accreditation data. With vazbaNaIndPlan, only records dated within the individual
        /// plan that covers today are returned.
        /// </summary>
        public DataTable ZiskanaOsvedceni(bool vazbaNaIndPlan)
        {
            string cmd;

            if (vazbaNaIndPlan)
            {
                // Both bounds default to DateTime.MinValue. When no plan covers today they stay
                // there, and the datum filter shrinks to that single value. When several plans
                // cover today, only the first row read is used.
                DateTime dt_od = DateTime.MinValue;
                DateTime dt_do = DateTime.MinValue;
                using (IDataReader dr = SqlPrikaz.ExecuteReader(
                    "SELECT p.obdobi_od, p.obdobi_do FROM sko_ind_plan p WHERE p.os_cislo = " +
                    _osCislo.ToString() + " AND p.obdobi_od <= " + SqlPrikaz.DateTimeToString(DateTime.Today) +
                    " AND p.obdobi_do >= " + SqlPrikaz.DateTimeToString(DateTime.Today)))
                {
                    if (dr.Read())
                    {
                        dt_od = GetNullOrData.GetDateTime(dr, 0, DateTime.MinValue);
                        dt_do = GetNullOrData.GetDateTime(dr, 1, DateTime.MinValue);
                    }

                    dr.Close();
                }
                cmd = "SELECT s.p_cislo, s.cis_osve, c.text_osve, s.datum, s.plati_do, s.typ, u.vyznam, s.skoleni," +
                " s.celkem_dnu, s.sekundarni, a.akreditace_cislo, a.typ_akreditace, s.suma_hodin," +
                " c.druh_osv, c.perioda, d.popis FROM sko_sezn s LEFT OUTER JOIN sko_cisl c ON" +
                " c.cislo = s.cis_osve LEFT OUTER JOIN sko_druhy d ON d.druh = c.druh_osv LEFT OUTER JOIN" +
                " univ_cisel u ON u.id = 31 AND u.cislo = s.typ LEFT OUTER JOIN akce_zahl a ON" +
                " a.p_cislo = s.p_cislo WHERE s.os_cislo = " + _osCislo.ToString() +
                " AND s.datum >= " + SqlPrikaz.DateTimeToString(dt_od) +
                " AND s.datum <= " + SqlPrikaz.DateTimeToString(dt_do) +
                " ORDER BY s.datum desc";
            } else
            {
                cmd = "SELECT s.p_cislo, s.cis_osve, c.text_osve, s.datum, s.plati_do, s.typ, u.vyznam, s.skoleni," +
                " s.celkem_dnu, s.sekundarni, a.akreditace_cislo, a.typ_akreditace, s.suma_hodin," +
                " c.druh_osv, c.perioda, d.popis FROM sko_sezn s LEFT OUTER JOIN sko_cisl c ON" +
                " c.cislo = s.cis_osve LEFT OUTER JOIN sko_druhy d ON d.druh = c.druh_osv LEFT OUTER JOIN" +
                " univ_cisel u ON u.id = 31 AND u.cislo = s.typ LEFT OUTER JOIN akce_zahl a ON" +
                " a.p_cislo = s.p_cislo WHERE s.os_cislo = " + _osCislo.ToString() +
                " ORDER BY s.datum desc";
            }

            // The column set matches what ziskanaToList reads back by name; renaming a column here
            // needs the same change there.
            DataTable dt_osv = new DataTable("ziskana_osvedc");
            dt_osv.Columns.Add("p_cislo", typeof(int));
            dt_osv.Columns.Add("cislo", typeof(string));
            dt_osv.Columns.Add("nazev", typeof(string));
            dt_osv.Columns.Add("datum_od", typeof(DateTime));
            dt_osv.Columns.Add("datum_do", typeof(DateTime));
            dt_osv.Columns.Add("typ", typeof(string));
            dt_osv.Columns.Add("typ_cislo", typeof(string));
            dt_osv.Columns.Add("druh", typeof(string));
            dt_osv.Columns.Add("druh_cislo", typeof(string));
            dt_osv.Columns.Add("nazev_akce", typeof(string));
            dt_osv.Columns.Add("dnu", typeof(decimal));
            dt_osv.Columns.Add("akreditace_cislo", typeof(string));
            dt_osv.Columns.Add("typ_akreditace", typeof(string));
            dt_osv.Columns.Add("sekundarni", typeof(int));
            dt_osv.Columns.Add("hodin", typeof(decimal));
            dt_osv.Columns.Add("vyjimka_duvod", typeof(string));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(cmd))
            {
                while (dr.Read())
                {
                    // The private overload is evaluated for every record only to get vyjimkaDuvod;
                    // the row's dates come straight from the record itself.
                    string cis_osv = GetNullOrData.GetString(dr, "cis_osve", true);
                    int perioda = GetNullOrData.GetInt32(dr, "perioda", 0);
                    StrDatOsv dat = ZiskanaOsvedceni(cis_osv, perioda);
                    DataRow dr_osv = dt_osv.NewRow();
                    dr_osv["p_cislo"] = GetNullOrData.GetDbInt32(dr, "p_cislo");
                    dr_osv["cislo"] = GetNullOrData.GetDbString(dr, "cis_osve", true);
                    dr_osv["nazev"] = GetNullOrData.GetDbStringPreklad(dr, "text_osve", true);
                    dr_osv["datum_od"] = GetNullOrData.GetDbDateTime(dr, "datum");
                    dr_osv["datum_do"] = GetNullOrData.GetDbDateTime(dr, "plati_do");
                    dr_osv["vyjimka_duvod"] = dat.vyjimkaDuvod;
                    dr_osv["typ_cislo"] = GetNullOrData.GetDbString(dr, "typ", true);
                    dr_osv["typ"] = GetNullOrData.GetDbStringPreklad(dr, "vyznam", true);
                    dr_osv["druh_cislo"] = GetNullOrData.GetDbString(dr, "druh_osv", true);
                    dr_osv["druh"] = GetNullOrData.GetDbStringPreklad(dr, "popis", true);
                    dr_osv["nazev_akce"] = GetNullOrData.GetDbStringPreklad(dr, "skoleni");
                    // Missing day and hour totals and a missing sekundarni become 0 instead of
                    // DBNull.
                    dr_osv["dnu"] = GetNullOrData.GetDecimal(dr, "celkem_dnu", 0);
                    dr_osv["akreditace_cislo"] = GetNullOrData.GetDbString(dr, "akreditace_cislo", true);
                    dr_osv["typ_akreditace"] = GetNullOrData.GetDbString(dr, "typ_akreditace", true);
                    dr_osv["sekundarni"] = GetNullOrData.GetInt32(dr, "sekundarni", 0);
                    dr_osv["hodin"] = GetNullOrData.GetDecimal(dr, "suma_hodin", 0);
                    dt_osv.Rows.Add(dr_osv);

                }

                dr.Close();
            }

            return dt_osv;
        }

        /// <summary>
        /// Vrati seznam statnich osvedceni
        /// </summary>
        public DataTable ZiskanaOsvedceni()
        {
            // Unrestricted variant: all records of the employee, with no individual-plan limit.
            return ZiskanaOsvedceni(false);
        }

        /// <summary>
        /// Result of evaluating one certificate code: the date range that satisfies it, and a text
        /// reason when it is met through a superior certificate or an exception. vyjimkaOd and
        /// vyjimkaDo are not assigned by ZiskanaOsvedceni and stay null.
        /// </summary>
        struct StrDatOsv
        {
            public DateTime? datumOd;
            public DateTime? datumDo;
            public DateTime? vyjimkaOd;
            public DateTime? vyjimkaDo;
            public string vyjimkaDuvod;
        }

        /// <summary>
        /// Vrati datum od a do pro hodnotu ciselniku osvedceni
        /// </summary>
        /// <param name="cisOsv">Cislo ciselniku sko_cisl</param>
        /// <param name="perioda">Perioda platnosti osvedceni</param>
        StrDatOsv ZiskanaOsvedceni(string cisOsv, int perioda)
        {
            // Reference moment including the time of day; every validity check below compares
            // against it.
            DateTime _Datum = DateTime.Now;

            StrDatOsv strDat = new StrDatOsv();

            // Finds the latest start date among this code's own records that are valid now: datum
            // at or before now, and plati_do open or not yet passed. A null datum fails the lifted
            // comparison and drops the row. With no match, FirstOrDefault returns
            // DateTime.MinValue, which serves as the not-found marker.
            DateTime ldtDatumOd = db_sko_sezn.AsEnumerable()
                .Where(sko_sezn => (GetNullOrData.GetString(sko_sezn["cis_osve"]) == cisOsv)
                    && (GetNullOrData.GetDateTime(sko_sezn["datum"]) <= _Datum)
                    && (GetNullOrData.GetDateTime(sko_sezn["plati_do"]) == null || GetNullOrData.GetDateTime(sko_sezn["plati_do"]) >= _Datum))
                .OrderByDescending(sko_sezn => GetNullOrData.GetDateTime(sko_sezn["datum"], DateTime.MinValue))
                .Select(sko_sezn => GetNullOrData.GetDateTime(sko_sezn["datum"], DateTime.MinValue))
                .FirstOrDefault();

            // MinValue means no valid own record, so datumOd stays null.
            if (ldtDatumOd > DateTime.MinValue)
            {
                strDat.datumOd = ldtDatumOd;
            }

            DateTime ldtDatumDo, ldtDat1, ldtDat2;

            bool nadrazSplneno = false;
            if (ldtDatumOd > DateTime.MinValue)
            {
                // The end date comes from the first cached record whose datum equals the found
                // start; the match is on the date alone, not on the code. An empty plati_do yields
                // MinValue and leaves datumDo null, meaning open-ended.
                ldtDatumDo = db_sko_sezn.AsEnumerable()
                    .Where(sko_sezn => GetNullOrData.GetDateTime(sko_sezn["datum"]) == ldtDatumOd)
                    .Select(sko_sezn => GetNullOrData.GetDateTime(sko_sezn["plati_do"], DateTime.MinValue))
                    .FirstOrDefault();

                if (ldtDatumDo > DateTime.MinValue)
                {
                    strDat.datumDo = ldtDatumDo;
                }
            } else
            {
                // No own valid record exists, so superior certificates are tried next. The cached
                // links are projected to an anonymous shape and turned back into a DataTable
                // through F_List_Extension.ToDataTable.
                var query = db_sko_nadraz.AsEnumerable()
                .Where(row => GetNullOrData.GetDateTime(row["datum"]) == _Datum && (GetNullOrData.GetString(row["cis_osve"]) == cisOsv))
                .Select(row => new
                {
                    nadraz_osve = GetNullOrData.GetString(row["nadraz_osve"]),
                    cis_osve = GetNullOrData.GetString(row["cis_osve"]),
                    text_osve = GetNullOrData.GetStringPreklad(row["text_osve"]),
                    datum = GetNullOrData.GetDateTime(row["datum"]),
                    plati_do = GetNullOrData.GetDateTime(row["plati_do"]),
                    doba_nahrazeni = GetNullOrData.GetInt32(row["doba_nahrazeni"]),
                });

                // Each projected row is read back by its column name.
                foreach (DataRow sko_nadraz in F_List_Extension.ToDataTable(query).Rows)
                {
                    string cislo = GetNullOrData.GetString(sko_nadraz["nadraz_osve"]);
                    int? dobaNahrazeni = GetNullOrData.GetInt32(sko_nadraz["doba_nahrazeni"]);
                    ldtDat1 = GetNullOrData.GetDateTime(sko_nadraz["datum"], DateTime.MinValue);
                    ldtDat2 = GetNullOrData.GetDateTime(sko_nadraz["plati_do"], DateTime.MinValue);
                    // A doba_nahrazeni equal to 0 derives the end from the superior record's start
                    // plus the code's period in months; with perioda 24 the end falls 24 months
                    // after datum. A null doba_nahrazeni is not equal to 0 and keeps plati_do.
                    if (dobaNahrazeni == 0)
                    {
                        ldtDat2 = ldtDat1.AddMonths(perioda);
                    }
                    // In this branch ldtDatumOd is DateTime.MinValue, so the test holds for every
                    // row. Each row overwrites the result, so the last row processed is what
                    // strDat keeps.
                    if (ldtDat2 >= ldtDatumOd)
                    {
                        if (ldtDat1 > DateTime.MinValue)
                        {
                            strDat.datumOd = ldtDat1;
                        }
                        if (ldtDat2 > DateTime.MinValue)
                        {
                            strDat.datumDo = ldtDat2;
                        }
                        strDat.vyjimkaDuvod = "Splněno nadř. vzd. aktiv.: " + cislo.ToString();
                        nadrazSplneno = true;
                    }
                }

                // Exceptions are consulted only when no superior certificate applied.
                if (!nadrazSplneno)
                {
                    // Exceptions for this code whose range covers now, with an open datum_do
                    // allowed; a null datum_od fails the comparison.
                    var querVyjimky = db_vyjimky.AsEnumerable()
                        .Where(row => (GetNullOrData.GetString(row["pro_co"]) == cisOsv) && (GetNullOrData.GetDateTime(row["datum_od"]) <= _Datum) &&
                                     (GetNullOrData.GetDateTime(row["datum_do"]) >= _Datum || GetNullOrData.GetDateTime(row["datum_do"]) == null))
                        .Select(row => new
                        {
                            datum_od = GetNullOrData.GetDateTime(row["datum_od"]),
                            datum_do = GetNullOrData.GetDateTime(row["datum_do"])
                        });
                    foreach (DataRow dataRow in F_List_Extension.ToDataTable(querVyjimky).Rows)
                    {
                        ldtDat1 = GetNullOrData.GetDateTime(dataRow["datum_od"], DateTime.MinValue);
                        ldtDat2 = GetNullOrData.GetDateTime(dataRow["datum_do"], DateTime.MinValue);
                        if (ldtDat1 > DateTime.MinValue)
                        {
                            // The reason text holds only the range. In .NET custom formats, '/' is
                            // replaced by the current culture's date separator. With several
                            // matching exceptions the last one overwrites the text, and the dates
                            // in strDat are not touched here.
                            strDat.vyjimkaDuvod = "Vyjímka od: " + ldtDat1.ToString("dd/MM/yyyy");
                            if (ldtDat2 > DateTime.MinValue)
                            {
                                strDat.vyjimkaDuvod += " do: " + ldtDat2.ToString("dd/MM/yyyy");
                            }
                        }
                    }
                }
            }

            return strDat;
        }

        #region public class KvalifKartaItem
        /// <summary>
        /// Row shape shared by required certificates, obtained certificates and their merged form
        /// in ZiskanePozadavky; the read-only flags are derived from the stored values on each
        /// read.
        /// </summary>
        public class KvalifKartaItem
        {
            /// <summary>
            /// Positive ids come from obtained records (1..n in ziskanaToList) and negative ids
            /// from requirements (-1, -2, ... in pozadavkyToList). ZiskanePozadavky relies on the
            /// positive ids to remove matched records.
            /// </summary>
            public int id { set; get; }
            public int? p_cislo { get; set; }
            string p_cis_osve;
            public string cis_osve
            {
                set { p_cis_osve = value; }
                get { return p_cis_osve; }
            }
            public string text_osve { get; set; }
            public string nazev_akce { get; set; }
            public bool je_akce
            {
                get { return !(string.IsNullOrEmpty(nazev_akce)); }
            }
            /// <summary>
            /// True for items built from requirements and for merged items, which copy zdroj from
            /// the requirement; ziskanaToList never sets zdroj.
            /// </summary>
            public bool je_pozadavek
            {
                get { return zdroj != null; }
            }
            short? p_zdroj;
            public short? zdroj
            {
                get { return p_zdroj; }
                set { p_zdroj = value; }
            }
            public string zdroj_text { get; set; }
            public decimal? dnu { get; set; }
            /// <summary>
            /// Days count only when an accreditation type is present; otherwise the result is null,
            /// not 0.
            /// </summary>
            public decimal? dnu_akreditovanych
            {
                get
                {
                    if (typ_akreditace != null)
                    {
                        return dnu;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            public decimal? hodin { get; set; }
            public string typ { get; set; }
            public string typ_nazev { get; set; }
            public string druh { get; set; }
            public string druh_nazev { get; set; }
            /// <summary>
            /// Valid means a start is known and has arrived, and the end is open or not yet passed;
            /// a null platne_od gives false. DateTime.Now is read on each access, so the value can
            /// change between calls.
            /// </summary>
            public bool platne
            {
                get
                {
                    if (platne_od != null &&
                        (platne_od <= DateTime.Now) &&
                        (platne_do >= DateTime.Now || platne_do == null)
                        )
                    {
                        return true;
                    }
                    return false;
                }
            }
            public DateTime? platne_od { get; set; }
            public DateTime? platne_do { get; set; }
            public string akreditace { get; set; }
            public string typ_akreditace { get; set; }
            public int? sekundarni { get; set; }

            /// <summary>
            /// Same rule as platne, applied to the exception range.
            /// </summary>
            public bool vyjimka
            {
                get
                {
                    if (vyjimka_od != null &&
                        (vyjimka_od <= DateTime.Now) &&
                        (vyjimka_do >= DateTime.Now || vyjimka_do == null)
                        )
                    {
                        return true;
                    }

                    return false;
                }
            }

            public DateTime? vyjimka_od { get; set; }
            public DateTime? vyjimka_do { get; set; }
            public string vyjimka_povolil { get; set; }
            public string vyjimka_duvod { get; set; }

            /// <summary>
            /// Copies every settable property from item; the computed flags follow from the copied
            /// values.
            /// </summary>
            public void CopyFrom(KvalifKartaItem item)
            {
                this.id = item.id;
                this.p_cislo = item.p_cislo;
                this.cis_osve = item.cis_osve;
                this.text_osve = item.text_osve;
                this.nazev_akce = item.nazev_akce;
                this.zdroj = item.zdroj;
                this.zdroj_text = item.zdroj_text;
                this.dnu = item.dnu;
                this.hodin = item.hodin;
                this.typ = item.typ;
                this.typ_nazev = item.typ_nazev;
                this.druh = item.druh;
                this.druh_nazev = item.druh_nazev;
                this.platne_od = item.platne_od;
                this.platne_do = item.platne_do;
                this.akreditace = item.akreditace;
                this.typ_akreditace = item.typ_akreditace;
                this.sekundarni = item.sekundarni;
                this.vyjimka_od = item.vyjimka_od;
                this.vyjimka_do = item.vyjimka_do;
                this.vyjimka_povolil = item.vyjimka_povolil;
                this.vyjimka_duvod = item.vyjimka_duvod;
            }
        }
        #endregion

        /// <summary>
        /// Turns the obtained-certificate table into items numbered 1..n in table order, which
        /// keeps their ids unique and positive. zdroj stays null, so je_pozadavek is false for
        /// these items.
        /// </summary>
        List<KvalifKartaItem> ziskanaToList(DataTable table)
        {
            List<KvalifKartaItem> pl = new List<KvalifKartaItem>();
            int i = 1;

            foreach (DataRow dr in table.Rows)
            {
                KvalifKartaItem p = new KvalifKartaItem();
                p.p_cislo = GetNullOrData.GetInt32(dr["p_cislo"]);
                p.cis_osve = GetNullOrData.GetString(dr["cislo"], true);
                p.text_osve = GetNullOrData.GetString(dr["nazev"], true);
                // Non-empty names go through Slovnik.GetPreklad; empty ones are left as read.
                if (!string.IsNullOrEmpty(p.text_osve))
                {
                    p.text_osve = Slovnik.GetPreklad(p.text_osve);
                }
                p.nazev_akce = GetNullOrData.GetString(dr["nazev_akce"], true);
                p.dnu = GetNullOrData.GetDecimal(dr["dnu"]);
                p.hodin = GetNullOrData.GetDecimal(dr["hodin"]);
                // typ holds the type code and typ_nazev its meaning; druh and druh_nazev pair the
                // same way.
                p.typ = GetNullOrData.GetString(dr["typ_cislo"], true);
                p.typ_nazev = GetNullOrData.GetString(dr["typ"], true);
                p.druh = GetNullOrData.GetString(dr["druh_cislo"], true);
                p.druh_nazev = GetNullOrData.GetString(dr["druh"], true);
                p.platne_od = GetNullOrData.GetDateTime(dr["datum_od"]);
                p.platne_do = GetNullOrData.GetDateTime(dr["datum_do"]);
                p.akreditace = GetNullOrData.GetString(dr["akreditace_cislo"], true);
                p.typ_akreditace = GetNullOrData.GetString(dr["typ_akreditace"], true);
                p.sekundarni = GetNullOrData.GetInt32(dr["sekundarni"]);

                p.id = i;

                pl.Add(p);
                i++;
            }

            return pl;
        }

        /// <summary>
        /// Převede datovou tabulku na List<KvalifikacniKarta.KvalifKartaItem>
        /// </summary>
        public static List<KvalifKartaItem> pozadavkyToList(DataTable table)
        {
            List<KvalifKartaItem> pl = new List<KvalifKartaItem>();

            // CopyToDataTable throws on an empty row set, so the sort by code, then zdroj_cislo,
            // runs only when rows exist; an empty table just yields an empty list. The sorted copy
            // replaces only the local reference, and the caller's table keeps its order.
            if (table.Rows.Count > 0)
            {
                table = table.Select("1 = 1", "cislo,zdroj_cislo").CopyToDataTable();
            }

            int i = 1;

            foreach (DataRow dr in table.Rows)
            {
                KvalifKartaItem p = new KvalifKartaItem();
                p.cis_osve = GetNullOrData.GetString(dr["cislo"], true);
                p.text_osve = GetNullOrData.GetString(dr["nazev"], true);
                p.zdroj_text = GetNullOrData.GetString(dr["zdroj"], true);
                p.zdroj = GetNullOrData.GetInt16(dr["zdroj_cislo"]);
                p.platne_od = GetNullOrData.GetDateTime(dr["datum_od"]);
                p.platne_do = GetNullOrData.GetDateTime(dr["datum_do"]);
                p.vyjimka_od = GetNullOrData.GetDateTime(dr["vyjimka_od"]);
                p.vyjimka_do = GetNullOrData.GetDateTime(dr["vyjimka_do"]);
                p.vyjimka_povolil = GetNullOrData.GetString(dr["vyjimka_povolil"], true);
                p.vyjimka_duvod = GetNullOrData.GetString(dr["vyjimka_duvod"], true);

                // Negative ids (-1, -2, ...) keep requirement items apart from the positive ids of
                // obtained items.
                p.id = -i;

                pl.Add(p);
                i++;                
            }

            return pl;
        }

        /// <summary>
        /// Spojí vsechny pozadavky a ziskana statni osvedceni
        /// </summary>
        public List<KvalifKartaItem> ZiskanePozadavky(bool vazbaNaIndPlan)
        {
            // pozadavkyToList returns requirements ordered by code and then zdroj_cislo, and the
            // duplicate filter below depends on that order.
            List<KvalifKartaItem> pozadavkyList = pozadavkyToList(PozadovanaOsvedceni());
            List<KvalifKartaItem> ziskanaList = ziskanaToList(ZiskanaOsvedceni(vazbaNaIndPlan));

            #region list bez duplicit
            // Keeps the first item of each run of equal codes; because of the sort, the kept one
            // has the lowest zdroj_cislo. Example: code K1 with zdroj_cislo 7 and -1 is ordered
            // -1, 7, so only the work-position item stays.
            string _cis_osve = "";
            List<KvalifKartaItem> _pozadList = new List<KvalifKartaItem>();
            foreach (KvalifKartaItem p in pozadavkyList)
            {
                if (_cis_osve != p.cis_osve)
                {
                    _pozadList.Add(p);
                }
                _cis_osve = p.cis_osve;
            }
            pozadavkyList = _pozadList;
            #endregion

            _pozadList = new List<KvalifKartaItem>();
            // _zizsk refers to the same list as ziskanaList. FindAll returns a new list, so
            // removing from ziskanaList inside the loop does not disturb the iteration over _zOsv.
            List<KvalifKartaItem> _zizsk = ziskanaList;

            foreach (KvalifKartaItem poz in pozadavkyList)
            {
                KvalifKartaItem _pOsv = poz;
                List<KvalifKartaItem> _zOsv = _zizsk.FindAll(delegate (KvalifKartaItem x)
                {
                    return (x.cis_osve == poz.cis_osve);
                });
                foreach (KvalifKartaItem zosv in _zOsv)
                {
                    // One merged item per obtained record of the required code. It takes the
                    // requirement's code, name, source and exception fields, plus the record's id,
                    // dates and event data. The requirement's own datum_od and datum_do are
                    // replaced by the record's dates.
                    KvalifKartaItem p = new KvalifKartaItem();
                    #region copy from pozadavky
                    p.cis_osve = _pOsv.cis_osve;
                    p.text_osve = _pOsv.text_osve;
                    p.zdroj = _pOsv.zdroj;
                    p.zdroj_text = _pOsv.zdroj_text;
                    p.vyjimka_od = _pOsv.vyjimka_od;
                    p.vyjimka_do = _pOsv.vyjimka_do;
                    p.vyjimka_povolil = _pOsv.vyjimka_povolil;
                    p.vyjimka_duvod = _pOsv.vyjimka_duvod;
                    #endregion

                    #region copy from ziskana
                    p.p_cislo = zosv.p_cislo;
                    p.nazev_akce = zosv.nazev_akce;
                    p.dnu = zosv.dnu;
                    p.hodin = zosv.hodin;
                    p.typ = zosv.typ;
                    p.typ_nazev = zosv.typ_nazev;
                    p.druh = zosv.druh;
                    p.druh_nazev = zosv.druh_nazev;
                    p.platne_od = zosv.platne_od;
                    p.platne_do = zosv.platne_do;
                    p.id = zosv.id;
                    p.sekundarni = zosv.sekundarni;
                    p.akreditace = zosv.akreditace;
                    p.typ_akreditace = zosv.typ_akreditace;
                    #endregion

                    _pozadList.Add(p);

                    // Removing by id keeps a matched record from being appended again as a
                    // standalone item below.
                    ziskanaList.RemoveAll(x => x.id == zosv.id);
                }

                // A requirement with no obtained record is kept alone, with its negative id and
                // the dates from PozadovanaOsvedceni.
                if (_zOsv.Count == 0)
                {
                    _pozadList.Add(_pOsv);
                }
            }

            // Obtained records whose code no requirement asked for are appended unchanged.
            foreach (KvalifKartaItem z in ziskanaList)
            {
                _pozadList.Add(z);
            }
            // Final order: by code, then valid items before invalid ones, then later platne_od
            // first. Example: of two valid K1 items, the one with the later start comes first.
            _pozadList.Sort(delegate (KvalifKartaItem x, KvalifKartaItem y)
            {
                if (x.cis_osve.CompareTo(y.cis_osve) != 0)
                {
                    return x.cis_osve.CompareTo(y.cis_osve);
                }

                if (x.platne != y.platne)
                {
                    if (!x.platne)
                    {
                        return 1;
                    } else
                    {
                        return -1;
                    }
                }

                if (x.platne_od != y.platne_od)
                {
                    if (x.platne_od > y.platne_od)
                    {
                        return -1;
                    } else
                    {
                        return 1;
                    }
                }

                // Items equal on all three keys have no defined relative order, since List.Sort is
                // not stable.
                return 0;
            });

            return _pozadList;
        }
    }
}
