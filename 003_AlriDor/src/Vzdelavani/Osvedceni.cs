/*
 * Reads certificate records from the database and shapes them into DataTables for display. Two
 * static lookups turn a certificate code and a type code into their text, and they run once per
 * row inside the listing methods. PlatnaPrehl lists valid records for many employees, filters them
 * through row-level rights and keeps the latest record per employee and certificate.
 * ZiskanaOsvedceniZam lists the current user's records. OsvedZamestnance can also add failed
 * attempts, and it widens a certificate filter to include the superior certificates that Nadrazene
 * and NadrazeneWhereIn find.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.ComponentModel;
using AlriDor.Data;
using System.Collections.Generic;
using AlriDor.Prava;

namespace AlriDor.Vzdelavani
{
    /// <summary>
    /// Has no instance state, so the instance methods work the same on a new object each call; the
    /// DataObject attribute lets data-source controls find the Select method below.
    /// </summary>
    [AuthorAttribute("MD", "2009-01-12")]
    [DataObject]
    public class Osvedceni
    {
        /// <summary>
        /// Returns the trimmed text for a certificate code from sko_cisl. A null or empty code
        /// returns an empty string without querying. Apostrophes are doubled so that the code stays
        /// inside the SQL string literal.
        /// </summary>
        public static string Nazev(string cislo)
        {
            string Name = string.Empty;
            if (!string.IsNullOrEmpty(cislo))
            {
                cislo = cislo.Trim();
                Name = SqlPrikaz.ExecuteScalarStringPreklad("select text_osve from sko_cisl where cislo = '" + cislo.Replace("'", "''") + "'", "");
                Name = Name.Trim();
            }
            return Name;
        }

        /// <summary>
        /// Same lookup pattern as Nazev, but it reads univ_cisel rows whose id is 31. A null or
        /// empty code gives an empty string.
        /// </summary>
        public static string NazevTypu(string cislo)
        {
            string Name = string.Empty;
            if (!string.IsNullOrEmpty(cislo))
            {
                cislo = cislo.Trim();
                Name = SqlPrikaz.ExecuteScalarStringPreklad("select vyznam from univ_cisel where id = 31 and cislo = '" + cislo.Replace("'", "''") + "'", "");
                Name = Name.Trim();
            }
            return Name;
        }
        
        
        /// <summary>
        /// Builds the list of certificates valid on keDni for employees who had not left by that
        /// day. It can be limited to home centres given as a comma-separated list in stred. The
        /// result keeps one row per employee and certificate code, plus every distinct record
        /// without an end date, sorted by employee number and code.
        /// </summary>
        public DataTable PlatnaPrehl(DateTime keDni, string stred)
        {
            DataTable tb = new DataTable();
            tb.Columns.Add("os_cislo", typeof(decimal));
            tb.Columns.Add("prijmeni", typeof(string));
            tb.Columns.Add("jmeno", typeof(string));
            tb.Columns.Add("kmen_str", typeof(string));
            tb.Columns.Add("cislo", typeof(string));
            tb.Columns.Add("nazev", typeof(string));
            tb.Columns.Add("typ", typeof(string));
            tb.Columns.Add("plati_od", typeof(DateTime));
            tb.Columns.Add("plati_do", typeof(DateTime));
            tb.Columns.Add("naklady", typeof(decimal));
            tb.Columns.Add("skoleni", typeof(string));
            tb.Columns.Add("poznamka", typeof(string));
            string text = "SELECT o.os_cislo, z.prijmeni, z.jmeno, o.cis_osve, o.typ, o.datum, o.plati_do, o.naklady, o.skoleni, o.poznamka, z.kmen_str, s.nazev FROM sko_sezn o INNER JOIN pracovnici z ON z.os_cislo = o.os_cislo LEFT OUTER JOIN stred s ON s.str = z.kmen_str WHERE (o.datum <= @kedni OR o.datum IS NULL) AND (o.plati_do >= @kedni OR o.plati_do IS NULL) AND (z.datum_vystupu >= @kedni OR z.datum_vystupu IS NULL)";
            // The centre filter is added only for a non-empty stred, so null or empty lists every
            // centre.
            if (!string.IsNullOrEmpty(stred))
                text += " AND z.kmen_str IN (@stred)";
            text += " ORDER BY o.os_cislo";
            // The stred value has apostrophes removed and is split on commas into an array before
            // it is bound. How that array expands inside IN (@stred) depends on the parameter
            // class.
            ParametryPrikazu parPrikazu = new ParametryPrikazu
            {
                new VelmeZo("kedni", DbType.DateTime, keDni),
                new VelmeZo("stred", DbType.String, stred?.Replace("'", "").Split(','))
            };
            // Rows are checked one by one against row-level rights, so the SQL reads records the
            // user may not see and drops them here.
            RadkovePrava RadPrava = Globals.RadkovePrava;

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(text, ref parPrikazu))
            {
                while (rdr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(rdr, 0, 0m);
                    if (RadPrava.OsCislo(os_cislo))
                    {
                        DataRow rw = tb.Rows.Add();
                        rw["os_cislo"] = os_cislo;
                        rw["prijmeni"] = GetNullOrData.GetDbString(rdr, 1);
                        rw["jmeno"] = GetNullOrData.GetDbString(rdr, 2);
                        // Joins the centre code and its name with a hyphen. With no matching row
                        // in stred the name part is empty, so centre 120 gives "120-".
                        rw["kmen_str"] = GetNullOrData.GetString(rdr, 10, "", true) + "-" + GetNullOrData.GetString(rdr, 11, "", true);
                        string cislo = GetNullOrData.GetString(rdr, 3, string.Empty).Trim();
                        rw["cislo"] = cislo;
                        // nazev stays DBNull when the record has no certificate code; typ is
                        // always looked up, and an empty type gives an empty string.
                        if (!string.IsNullOrEmpty(cislo))
                        {
                            rw["nazev"] = Nazev(cislo);
                        }
                        string typ = GetNullOrData.GetString(rdr, 4, string.Empty).Trim();
                        rw["typ"] = NazevTypu(typ);
                        rw["plati_od"] = GetNullOrData.GetDbDateTime(rdr, 5);
                        rw["plati_do"] = GetNullOrData.GetDbDateTime(rdr, 6);
                        rw["naklady"] = GetNullOrData.GetDbDecimal(rdr, 7);
                        rw["skoleni"] = GetNullOrData.GetDbString(rdr, 8);
                        rw["poznamka"] = GetNullOrData.GetDbString(rdr, 9);
                    }
                }
                rdr.Close();
            }

            // Records with an end date are sorted by that date, newest first, and then grouped by
            // employee and code. GroupBy keeps the source order inside each group, so g.First() is
            // the record that lasts longest. Example: employee 12 with two records of code A
            // ending in different years keeps only the later one. Records without an end date skip
            // the grouping and are joined by Union. Union compares the anonymous objects by value,
            // so identical rows appear only once. The final sort is by employee number, then code.
            tb = tb.AsEnumerable().Where(r => (GetNullOrData.GetDateTime(r["plati_do"]).HasValue))
                    .OrderByDescending(r => GetNullOrData.GetDateTime(r["plati_do"]))
                    .GroupBy(r => new { os_cislo = GetNullOrData.GetDecimal(r["os_cislo"]), cislo = GetNullOrData.GetString(r["cislo"]) })
                    .OrderBy(g => g.Key.os_cislo)
                    .Select(g => new { os_cislo = g.Key.os_cislo, prijmeni = GetNullOrData.GetString(g.First()["prijmeni"]), jmeno = GetNullOrData.GetString(g.First()["jmeno"]), kmen_str = GetNullOrData.GetString(g.First()["kmen_str"]), cislo = g.Key.cislo, nazev = GetNullOrData.GetString(g.First()["nazev"]), typ = GetNullOrData.GetString(g.First()["typ"]), plati_od = GetNullOrData.GetDateTime(g.First()["plati_od"]), plati_do = GetNullOrData.GetDateTime(g.First()["plati_do"]), naklady = GetNullOrData.GetDecimal(g.First()["naklady"]), skoleni = GetNullOrData.GetString(g.First()["skoleni"]), poznamka = GetNullOrData.GetString(g.First()["poznamka"]) })
                    .Union(tb.AsEnumerable().Where(r => !(GetNullOrData.GetDateTime(r["plati_do"]).HasValue)).Select(r => new { os_cislo = GetNullOrData.GetDecimal(r["os_cislo"]), prijmeni = GetNullOrData.GetString(r["prijmeni"]), jmeno = GetNullOrData.GetString(r["jmeno"]), kmen_str = GetNullOrData.GetString(r["kmen_str"]), cislo = GetNullOrData.GetString(r["cislo"]), nazev = GetNullOrData.GetString(r["nazev"]), typ = GetNullOrData.GetString(r["typ"]), plati_od = GetNullOrData.GetDateTime(r["plati_od"]), plati_do = GetNullOrData.GetDateTime(r["plati_do"]), naklady = GetNullOrData.GetDecimal(r["naklady"]), skoleni = GetNullOrData.GetString(r["skoleni"]), poznamka = GetNullOrData.GetString(r["poznamka"]) }))
                    .OrderBy(x => x.os_cislo)
                    .ThenBy(x => x.cislo)
                    .ToDataTable();

            return tb;
        }

        /// <summary>
        /// Lists the certificates of the employee in Globals.OsCislo. With historie false only
        /// records valid today are returned; with true every record is returned, in the order the
        /// database gives them.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable ZiskanaOsvedceniZam(bool historie)
        {
            DateTime today = DateTime.Today;
            DataTable tb = new DataTable();
            tb.Columns.Add("cislo", typeof(string));
            tb.Columns.Add("nazev", typeof(string));
            tb.Columns.Add("typ", typeof(string));
            tb.Columns.Add("plati_od", typeof(DateTime));
            tb.Columns.Add("plati_do", typeof(DateTime));

            string text = "select cis_osve, typ, datum, plati_do from sko_sezn where os_cislo = " + Globals.OsCislo.ToString();
            if (!historie)
            {
                // Valid today means a start date not after today and an end date not before it,
                // with a missing date on either side counting as open.
                text += " and (datum <= " + SqlPrikaz.DateTimeToString(today) + " or datum is null) and (plati_do >= " + SqlPrikaz.DateTimeToString(today) + " or plati_do is null)";
            }

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(text, null))
            {
                while (rdr.Read())
                {
                    DataRow rw = tb.Rows.Add();
                    string cislo = GetNullOrData.GetString(rdr, 0, string.Empty).Trim();
                    rw["cislo"] = cislo;
                    if (!string.IsNullOrEmpty(cislo))
                    {
                        // As in PlatnaPrehl, the name and the type text come from one extra query
                        // per row.
                        rw["nazev"] = Nazev(cislo);
                    }
                    string typ = GetNullOrData.GetString(rdr, 1, string.Empty).Trim();
                    rw["typ"] = NazevTypu(typ);
                    rw["plati_od"] = GetNullOrData.GetDbDateTime(rdr, 2);
                    rw["plati_do"] = GetNullOrData.GetDbDateTime(rdr, 3);
                }
                rdr.Close();
            }
            return tb;
        }

        /// <summary>
        /// Shortcut for one employee: no action number, and failed attempts are left out.
        /// </summary>
        public static DataTable OsvedZamestnance(decimal OsCislo, string CisOsve, DateTime? PlatnaKeDni, DateTime? DatumOd, DateTime? DatumDo)
        { return OsvedZamestnance(null, CisOsve, OsCislo, PlatnaKeDni, DatumOd, DatumDo, false); }

        /// <summary>
        /// Returns certificate records that match the filters given, each marked as obtained with
        /// "splnil". When VcetneNesplnenych is true, failed attempts from sko_nespl are added,
        /// marked as not obtained with a reason text, and all rows are sorted again by date, newest
        /// first. Any filter that is null is skipped.
        /// </summary>
        public static DataTable OsvedZamestnance(int? p_cislo, string CisOsve, decimal? OsCislo, DateTime? PlatnaKeDni, DateTime? DatumOd, DateTime? DatumDo, bool VcetneNesplnenych)
        {
            // The certificate code is turned into a quoted IN list that also holds its superior
            // codes. Filtering on a code therefore also returns records of the certificates listed
            // as its superiors. An empty code gives an empty list, and then no certificate filter
            // is added.
            CisOsve = (CisOsve != null) ? NadrazeneWhereIn(CisOsve.Trim()) : null;
            DataTable tb = new DataTable();
            tb.Columns.Add("p_cislo", typeof(int));
            tb.Columns.Add("os_cislo", typeof(decimal));
            tb.Columns.Add("cis_osve", typeof(string));
            tb.Columns.Add("text_osve", typeof(string));
            tb.Columns.Add("nazev_akce", typeof(string));
            tb.Columns.Add("datum", typeof(DateTime));
            tb.Columns.Add("plati_do", typeof(DateTime));
            tb.Columns.Add("lektor", typeof(int));
            tb.Columns.Add("naklady", typeof(decimal));
            tb.Columns.Add("ziskano", typeof(bool));
            tb.Columns.Add("duvod", typeof(string));
            tb.Columns.Add("skoleni", typeof(string));

            // The comma join with the WHERE clause needs a matching sko_cisl row, while the action
            // name comes from a left join and may be missing.
            string text = "SELECT s.p_cislo, s.os_cislo, s.cis_osve, c.text_osve, a.nazev, s.datum, s.plati_do, s.naklady, s.lektor, s.skoleni FROM sko_cisl c, sko_sezn s LEFT OUTER JOIN akce_zahl a ON s.p_cislo = a.p_cislo WHERE s.cis_osve = c.cislo";
            if (OsCislo.HasValue)
                text += " AND s.os_cislo = " + OsCislo;
            if (CisOsve != null && CisOsve != string.Empty)
                text += " AND s.cis_osve IN ( " + CisOsve + " )";
            if (p_cislo.HasValue)
                text += " AND s.p_cislo = " + p_cislo;

            // Valid on PlatnaKeDni uses the same open-ended rule as the other methods; DatumOd and
            // DatumDo bound only the start date, and a record without a start date passes both.
            if (PlatnaKeDni.HasValue)
                text += " AND (s.datum <= " + SqlPrikaz.DateTimeToString(PlatnaKeDni) + " OR s.datum is NULL) AND (s.plati_do >= " + SqlPrikaz.DateTimeToString(PlatnaKeDni) + " OR s.plati_do is NULL)";
            if (DatumOd.HasValue)
                text += " AND (s.datum >= " + SqlPrikaz.DateTimeToString(DatumOd) + " OR s.datum is NULL)";
            if (DatumDo.HasValue)
                text += " AND (s.datum <= " + SqlPrikaz.DateTimeToString(DatumDo) + " OR s.datum is NULL)";

            text += " ORDER BY s.datum DESC";
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(text, null))
            {
                while (rdr.Read())
                {
                    DataRow rw = tb.Rows.Add();
                    // A missing action number or lecturer becomes 0, not DBNull, because of the
                    // default passed to GetInt32.
                    rw["p_cislo"] = GetNullOrData.GetInt32(rdr, "p_cislo", 0);
                    rw["os_cislo"] = GetNullOrData.GetDbDecimal(rdr, "os_cislo");
                    rw["cis_osve"] = GetNullOrData.GetString(rdr, "cis_osve", string.Empty).Trim();
                    rw["text_osve"] = GetNullOrData.GetString(rdr, "text_osve", string.Empty).Trim();
                    rw["nazev_akce"] = GetNullOrData.GetString(rdr, "nazev", string.Empty).Trim();
                    rw["datum"] = GetNullOrData.GetDbDateTime(rdr, "datum");
                    rw["plati_do"] = GetNullOrData.GetDbDateTime(rdr, "plati_do");
                    rw["naklady"] = GetNullOrData.GetDbDecimal(rdr, "naklady");
                    rw["lektor"] = GetNullOrData.GetInt32(rdr, "lektor", 0);
                    rw["ziskano"] = true;
                    rw["duvod"] = "splnil";
                    rw["skoleni"] = GetNullOrData.GetDbString(rdr, "skoleni", true);
                }
                rdr.Close();
            }

            if (VcetneNesplnenych)
            {
                // Here the certificate code comes from the action's pro_co column. Because the
                // WHERE clause compares a.pro_co, a failed record without a matching action never
                // passes. PlatnaKeDni is not part of this query, and these rows get no plati_do.
                text = "SELECT s.p_cislo, s.os_cislo, a.pro_co, c.text_osve, a.nazev, s.datum, s.naklady, s.lektor, s.duvod FROM sko_cisl c, sko_nespl s LEFT OUTER JOIN akce_zahl a ON s.p_cislo = a.p_cislo WHERE a.pro_co = c.cislo";
                if (OsCislo.HasValue)
                    text += " AND s.os_cislo = " + OsCislo;
                if (CisOsve != null && CisOsve != string.Empty)
                    text += " AND a.pro_co IN ( " + CisOsve + " )";
                if (p_cislo.HasValue)
                    text += " AND s.p_cislo = " + p_cislo;
                if (DatumOd.HasValue)
                    text += " AND (s.datum >= " + SqlPrikaz.DateTimeToString(DatumOd) + " OR s.datum is NULL)";
                if (DatumDo.HasValue)
                    text += " AND (s.datum <= " + SqlPrikaz.DateTimeToString(DatumDo) + " OR s.datum is NULL)";

                text += " ORDER BY s.datum DESC";
                using (IDataReader rdr = SqlPrikaz.ExecuteReader(text, null))
                {
                    while (rdr.Read())
                    {
                        DataRow rw = tb.Rows.Add();
                        rw["p_cislo"] = GetNullOrData.GetInt32(rdr, "p_cislo", 0);
                        rw["os_cislo"] = GetNullOrData.GetDbDecimal(rdr, "os_cislo");
                        rw["cis_osve"] = GetNullOrData.GetString(rdr, "pro_co", string.Empty).Trim();
                        rw["text_osve"] = GetNullOrData.GetString(rdr, "text_osve", string.Empty).Trim();
                        rw["nazev_akce"] = GetNullOrData.GetString(rdr, "nazev", string.Empty).Trim();
                        rw["datum"] = GetNullOrData.GetDbDateTime(rdr, "datum");
                        rw["plati_do"] = DBNull.Value;
                        rw["naklady"] = GetNullOrData.GetDbDecimal(rdr, "naklady");
                        rw["lektor"] = GetNullOrData.GetInt32(rdr, "lektor", 0);
                        rw["ziskano"] = false;
                        // Maps the stored reason letter to display text. N and any unlisted or
                        // empty value become "nesplnil", O becomes "omluvená abs." and X becomes
                        // "neomluv. abs.".
                        switch (GetNullOrData.GetString(rdr, "duvod", string.Empty).Trim())
                        {
                            case "N":
                                rw["duvod"] = "nesplnil";
                                break;
                            case "O":
                                rw["duvod"] = "omluvená abs.";
                                break;
                            case "X":
                                rw["duvod"] = "neomluv. abs.";
                                break;
                            default:
                                rw["duvod"] = "nesplnil";
                                break;
                        }
                    }
                    rdr.Close();
                }
                // Each query returned its rows sorted, but the second set was appended after the
                // first, so the whole table is sorted again. In a DataView a DBNull date sorts
                // below every other date, so in this descending order those rows come last.
                tb.DefaultView.Sort = "datum desc";
                tb = tb.DefaultView.ToTable();
            }
            return tb;
        }

        /// <summary>
        /// Builds the body of an SQL IN list from a code and its superior codes, each quoted with
        /// apostrophes doubled. Example: code AB with superiors C and D gives 'AB','C','D'. An
        /// empty code returns an empty string without a query.
        /// </summary>
        public static string NadrazeneWhereIn(string CisOsve)
        {
            CisOsve = CisOsve.Trim();
            if (CisOsve != null && CisOsve != string.Empty)
            {
                List<string> Nad = Nadrazene(CisOsve);
                CisOsve = "'" + CisOsve.Replace("'", "''") + "',";
                foreach (string s in Nad)
                {
                    CisOsve += "'" + s.Replace("'", "''") + "',";
                }
                // Each code is written with a trailing comma, so the last character is cut off to
                // close the list.
                CisOsve = CisOsve.Substring(0, CisOsve.Length - 1);
            }
            return CisOsve;
        }

        /// <summary>
        /// Reads the codes listed as superior to the given certificate in sko_nadraz_osve and skips
        /// empty values. It returns only the directly listed codes and does not follow their own
        /// superiors. A null code is queried as an empty string, and when no rows match the list is
        /// empty.
        /// </summary>
        public static List<string> Nadrazene(string CisloOsve)
        {
            List<string> Nadr = new List<string>();
            using (IDataReader rdr = SqlPrikaz.ExecuteReader("SELECT nadraz_osve FROM sko_nadraz_osve WHERE cislo_osve = '" + (CisloOsve ?? string.Empty).Replace("'", "''") + "'", null))
            {
                while (rdr.Read())
                {
                    string cislo = GetNullOrData.GetString(rdr, 0, string.Empty, true);
                    if (cislo != string.Empty)
                    {
                        Nadr.Add(cislo);
                    }
                }
                rdr.Close();
            }
            return Nadr;
        }
    }
}
