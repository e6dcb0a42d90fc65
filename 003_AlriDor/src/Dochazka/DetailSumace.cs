/*
 * Builds an in-memory DataSet of attendance summary tables and fills it through merge-or-append
 * helpers. Each Pridat* method searches its table with DataTable.Select, using a key made of
 * centre, code and sometimes date or extra fields. When a row matches, the method adds the new
 * length and amount to that row; otherwise it appends a new row. CreateDataSet must run first,
 * because the helpers look up tables by name, and with detaily false only sumace_kody exists. The
 * SumaceKody_groupby_* functions take a sumace_kody-shaped table and return a regrouped, sorted
 * copy, some with a "dny" column that expresses length as a fraction of a shift.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Ciselniky;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
{
    public class DetailSumace
    {


        /// <summary>
        /// Records a surcharge for one centre (prac_str). If mzd_kod is given, that single code is
        /// used; otherwise the codes come from ParametryDochazky.GetMzdoveKody for vyr_kod. Each
        /// code gets its own row in "priplatky", keyed by prac_str and kod. When no code is found
        /// at all, one row keyed by typ and prac_str is kept instead, with kod 0. A repeated call
        /// with the same key adds to delka and castka rather than adding a row.
        /// </summary>
        public static void PridatPriplatek(ref AlriDor.Data.TDataSet dataset, string typPripl, string vyr_kod, int delka, string prac_str, decimal? castka, DateTime zac_smeny, string c_pole1, string c_pole2, int? mzd_kod)
        {

            if (string.IsNullOrEmpty(prac_str))
                throw new ArgumentException("Argument prac_str ve funkci PridatPriplatek je nevyplněn");
            if (string.IsNullOrEmpty(typPripl))
                throw new ArgumentException("Argument typPripl ve funkci PridatPriplatek je nevyplněn");
            if (typPripl != "odpoledni" && typPripl != "nocni" && typPripl != "svatek"
                && typPripl == "sobota" && typPripl == "nedele" && typPripl != "presc_mimo_smenu")
                throw new ArgumentException("Argument typPripl ve funkci PridatPriplatek má neplatnou hodnotu:"+typPripl);

            // Trimming keeps the Select key and the stored value identical, so "A1 " and "A1"
            // merge into one row.
            prac_str = prac_str.Trim();
            // The indexer returns null when the dataset was created with detaily false, so this
            // method expects a detailed dataset.
            DataTable dt = dataset.Tables["priplatky"];
            ParametryDochazky pd = new ParametryDochazky();
            List<int> kody_prip = new List<int>();

            if (mzd_kod != null)
                kody_prip.Add(mzd_kod.Value);
            else            
                kody_prip = pd.GetMzdoveKody(Convert.ToInt32(vyr_kod));

            if (kody_prip.Count > 0)
            {
                foreach (int kod in kody_prip)
                {

                    // The kod column of "priplatky" is typed string in CreateDataSet, so the code
                    // is compared as a quoted string here.
                    DataRow[] dr = dt.Select("prac_str='" + prac_str + "' AND kod='" + kod.ToString() + "'");
                    if (dr.Length != 0)
                    {
                        DataRow r = dr[0];
                        // The stored delka and the new delka are passed to ObjPlusLongRovnaseLong,
                        // and its result replaces the column.
                        r["delka"] = AlriDor.Data.GetNullOrData.ObjPlusLongRovnaseLong(r["delka"], delka);
                        if (castka != null)
                        {
                            // A DBNull amount counts as 0, so the first non-null castka on an
                            // existing row simply becomes its amount. Example: stored DBNull plus
                            // castka 150 gives 150, and a further 50 gives 200.
                            decimal castka2 = 0;
                            if (r["castka"] != DBNull.Value)
                                castka2 = Convert.ToDecimal(r["castka"]);
                            r["castka"] = castka2 + castka;
                        }
                    }
                    else
                    {
                        // Rows.Add() with no arguments appends an empty row already attached to
                        // the table, so the assignments below fill it in place.
                        DataRow r = dt.Rows.Add();
                        r["typ"] = typPripl;
                        r["kod"] = kod;
                        r["prac_str"] = prac_str;
                        r["delka"] = delka;
                        if (castka != null)
                            r["castka"] = castka;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(typPripl))
            {
                DataRow[] dr = dt.Select("typ='" + typPripl + "' AND prac_str='" + prac_str + "'");
                if (dr.Length != 0)
                {
                    DataRow r = dr[0];
                    r["delka"] = AlriDor.Data.GetNullOrData.ObjPlusLongRovnaseLong(r["delka"], delka);
                    if (castka != null)
                    {
                        decimal castka2 = 0;
                        if (r["castka"] != DBNull.Value)
                            castka2 = Convert.ToDecimal(r["castka"]);
                        r["castka"] = castka2 + castka;
                    }
                }
                else
                {
                    DataRow r = dt.Rows.Add();
                    r["typ"] = typPripl;
                    // Code 0 marks a type-keyed row that has no payroll code.
                    r["kod"] = 0;
                    r["prac_str"] = prac_str;
                    r["delka"] = delka;
                    if (castka != null)
                        r["castka"] = castka;
                }
            }
        }
        /// <summary>
        /// Convenience overload without a production code. It forwards "0" as vyr_kod, so the code
        /// lookup runs with 0 unless mzd_kod is supplied.
        /// </summary>
        public static void PridatPriplatek(ref AlriDor.Data.TDataSet dataset, string typPripl,  int delka, string prac_str, decimal? castka, DateTime zac_smeny, string c_pole1, string c_pole2, int? mzd_kod)
        {
            PridatPriplatek(ref dataset, typPripl, "0",  delka,  prac_str,  castka,  zac_smeny,  c_pole1,  c_pole2, mzd_kod);
        }



        /// <summary>
        /// Accumulates worked time into "odprac", keyed by centre, code, calendar day and both
        /// optional fields c_pole1/c_pole2. A matching row gets delka and castka added to it;
        /// otherwise a new row is appended.
        /// </summary>
        public static void PridatOdprac(ref AlriDor.Data.TDataSet dataset, DateTime datum, int kod, int delka, string prac_str, decimal? castka, string c_pole1, string c_pole2)
        {
            // Dropping the time part makes all entries of one day share a key. Example: 8:00 and
            // 14:30 on the same date merge into one row.
            datum = datum.Date;
            c_pole1 = c_pole1.SafeTrim();
            c_pole2 = c_pole2.SafeTrim();
            // Empty strings are turned into null so that the filter below uses "is null". New rows
            // leave the column DBNull, so later calls with "" or null find them again.
            if (c_pole1 == "")
                c_pole1 = null;
            if (c_pole2 == "")
                c_pole2 = null;
            prac_str = prac_str.Trim();
            DataTable dt = dataset.Tables["odprac"];

            // ToString("s") gives an ISO date such as 2024-03-05T00:00:00, which DataTable
            // expressions accept inside #...# date literals.
            string sqlSel = "prac_str='" + prac_str + "' and kod=" + kod.ToString() + " and datum=#" + datum.ToString("s")+"#";

            if (c_pole1 == null)
                sqlSel = sqlSel + " and c_pole1 is null ";
            else
                sqlSel = sqlSel + " and c_pole1='" + c_pole1 + "'";

            if (c_pole2 == null)
                sqlSel = sqlSel + " and c_pole2 is null ";
            else
                sqlSel = sqlSel + " and c_pole2='" + c_pole2 + "'";

            // If several rows match, only the first one is updated.
            DataRow[] dr = dt.Select(sqlSel);

            if (dr.Length != 0)
            {
                DataRow r = dr[0];
                r["delka"] = AlriDor.Data.GetNullOrData.ObjPlusLongRovnaseLong(r["delka"], delka);
                if (castka != null)
                {
                    decimal castka2 = 0;
                    if (r["castka"] != DBNull.Value)
                        castka2 = Convert.ToDecimal(r["castka"]);
                    r["castka"] = castka2 + castka;
                }

            }
            else
            {
                DataRow r = dt.Rows.Add();
                r["prac_str"] = prac_str;
                r["delka"] = delka;
                r["kod"] = kod;
                r["datum"] = datum;
                if (castka != null)
                    r["castka"] = castka;
                if (c_pole1 != null)
                    r["c_pole1"] = c_pole1;
                if (c_pole2 != null)
                    r["c_pole2"] = c_pole2;
            }
        }



        /// <summary>
        /// Accumulates delka into "nvs" per centre, code and calendar day. Unlike PridatOdprac, it
        /// has no amount and no extra fields.
        /// </summary>
        public static void PridatNVs(ref AlriDor.Data.TDataSet dataset, DateTime datum, int kod, int delka, string prac_str)
        {
            datum = datum.Date;
            prac_str = prac_str.Trim();
            DataTable dt = dataset.Tables["nvs"];
            DataRow[] dr = dt.Select("prac_str='" + prac_str + "' and kod=" + kod.ToString() + " and datum=#" + datum.ToString("s")+"#");
            if (dr.Length != 0)
            {
                DataRow r = dr[0];
                r["delka"] = AlriDor.Data.GetNullOrData.ObjPlusLongRovnaseLong(r["delka"], delka);
            }
            else
            {
                DataRow r = dt.Rows.Add();
                r["prac_str"] = prac_str;
                r["delka"] = delka;
                r["kod"] = kod;
                r["datum"] = datum;
            }
        }


        /// <summary>
        /// Adds an absence shift for employee zam into "absence". A row with the same code whose
        /// cas_do equals this shift's CasOd is extended, so back-to-back shifts chain into one
        /// interval. Otherwise a new interval is started. The match ignores prac_str, which is only
        /// stored on new rows.
        /// </summary>
        public static void PridatAbsenci(DateTime prvni, ref StrZam zam, ref AlriDor.Data.TDataSet dataset, ref StrSmena strSm, string prac_str, int kod, decimal? castka)
        {
            // A missing centre is looked up for the employee's employment relation as of prvni; ""
            // is the last fallback so that Trim cannot meet null.
            if (string.IsNullOrEmpty(prac_str))
            {
                prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(zam.Os_cislo, zam.PracPom.Cislo_pom, prvni);
                if (string.IsNullOrEmpty(prac_str))
                    prac_str = "";
            }
            prac_str = prac_str.Trim();

            DataTable dt = dataset.Tables["absence"];            
            // The key is the end time of an existing interval. Example: a row 06:00–14:00 is
            // extended when the next shift starts at 14:00, and cas_do then moves to that shift's
            // end.
            DataRow[] dr = dt.Select("kod=" + kod.ToString() + " and cas_do=#" + strSm.CasOd.ToString("s") + "#");
            if (dr.Length != 0)
            {
                // When extending, a non-zero Doba is preferred over Delka. A new row below does
                // the reverse: it prefers a non-zero Delka and falls back to Doba, or 0.
                if (strSm.Doba != null && strSm.Doba != 0)
                {
                    dr[0]["delka"] = Convert.ToInt32(dr[0]["delka"]) + strSm.Doba;
                }
                else
                    dr[0]["delka"] = Convert.ToInt32(dr[0]["delka"]) + strSm.Delka;
                dr[0]["cas_do"] = strSm.CasDo;

                if (castka != null)
                {
                    if (dr[0]["castka"] != DBNull.Value)
                        dr[0]["castka"] = Convert.ToDecimal(dr[0]["castka"]) + castka;
                    else
                        dr[0]["castka"] = castka;
                }
            }
            else
            {
                DataRow r = dt.Rows.Add();
                r["kod"] = kod;
                r["prac_str"] = prac_str;
                if (strSm.Delka != 0)
                    r["delka"] = strSm.Delka;
                else
                    r["delka"] = strSm.Doba ?? 0;
                r["cas_od"] = strSm.CasOd;
                r["cas_do"] = strSm.CasDo;
                if (castka != null)
                    r["castka"] = castka;
            }
        }



        /// <summary>
        /// Accumulates standby time per code and centre into "pohotovost". The length is taken from
        /// strSm.Delka, and the optional amount is added.
        /// </summary>
        public static void PridatPohotovost(ref AlriDor.Data.TDataSet dataset, ref StrSmena strSm, string prac_str, int kod, decimal? castka)
        {
            if (string.IsNullOrEmpty(prac_str))
                throw new ArgumentException("Argument prac_str ve funkci PridatPohotovost je nevyplněn");
            prac_str = prac_str.Trim();
            DataTable dt = dataset.Tables["pohotovost"];
            // A dataset created without details has no "pohotovost" table; the call then does
            // nothing.
            if (dt == null)
                return;
            DataRow[] dr = dt.Select("kod=" + kod.ToString() + " and prac_str='" + prac_str + "'");
            // Only an exact single match is updated. No match, or more than one, appends a new
            // row.
            if (dr.Length == 1)
            {
                dr[0]["delka"] = Convert.ToDecimal(dr[0]["delka"]) + (decimal)strSm.Delka;
                if (castka != null)
                {
                    decimal castka2 = 0;
                    if (dr[0]["castka"] != DBNull.Value)
                        castka2 = Convert.ToDecimal(dr[0]["castka"]);
                    dr[0]["castka"] = castka2 + castka;
                }
            }
            else
            {
                DataRow r = dt.Rows.Add();
                r["kod"] = kod;
                r["prac_str"] = prac_str;
                r["delka"] = strSm.Delka;
                if (castka != null)
                    r["castka"] = castka;
            }
        }
        /// <summary>
        /// Appends one attendance swipe or entry to "pruchody" as a new row every time; there is no
        /// merging. The optional duration is stored as hours*60+minutes.
        /// </summary>
        public static void PridatPruchod(ref AlriDor.Data.TDataSet detailSumace, int kod, DateTime cas, int? doba_hod, int? doba_min, string zkratka, string pozn, string uzivatel, string operace, string stred)
        {
            DataTable dt = detailSumace.Tables["pruchody"];
            int doba = 0;

            DataRow r = dt.Rows.Add();
            r["kod"] = kod;
            r["cas"] = cas;
            r["zkratka"] = zkratka;

            // The name column is filled only when the static
            // ParametryDochazky.PRACOVNI_LIST_NAZEV_KODU is set. For operace "b" the abbreviation
            // is reused as the name; otherwise the name comes from CisDchKody for the code.
            if (ParametryDochazky.PRACOVNI_LIST_NAZEV_KODU)
            {
                if (operace == "b" )
                    r["nazev"]=r["zkratka"];
                else
                    r["nazev"] = CisDchKody.GetNazev((short)kod).Trim();
            }            
            r["poznamka"] = pozn;
            r["uzivatel"] = uzivatel;
            r["operace"] = operace;
            r["prac_str"] = stred;
            if (doba_hod != null)
                doba = (doba_hod * 60) ?? 0; 
            if (doba_min != null)
                doba += (int)doba_min;
            if (doba != 0)
                r["doba"] = doba;
        }

        /// <summary>
        /// Creates the empty dataset schema that every Pridat* method writes into. "sumace_kody" is
        /// always present. All other tables exist only when detaily is true.
        /// </summary>
        public static AlriDor.Data.TDataSet CreateDataSet(bool detaily)
        {


            AlriDor.Data.TDataSet dataset = new AlriDor.Data.TDataSet();
            DataTable dt;

            dt = dataset.Tables.Add("sumace_kody");
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("castka", typeof(decimal));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("c_pole1", typeof(string));
            dt.Columns.Add("c_pole2", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));

            // Without details the caller gets only "sumace_kody". PridatPohotovost and
            // PridatSumaceKody check for a missing table; the other helpers index their table
            // directly.
            if (!detaily)
                return dataset;

            dt = dataset.Tables.Add("priplatky");
            dt.Columns.Add("typ", typeof(string));
            // String-typed, unlike kod in the other tables; PridatPriplatek quotes it in its
            // filter for this reason.
            dt.Columns.Add("kod", typeof(string));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("castka", typeof(decimal));


            dt = dataset.Tables.Add("odprac");
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("castka", typeof(decimal));
            dt.Columns.Add("c_pole1", typeof(string));
            dt.Columns.Add("c_pole2", typeof(string));

            dt = dataset.Tables.Add("absence");
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("cas_od", typeof(DateTime));
            dt.Columns.Add("cas_do", typeof(DateTime));
            dt.Columns.Add("castka", typeof(decimal));

            dt = dataset.Tables.Add("pohotovost");
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("prac_str", typeof(string));
            // Decimal here, while delka in the other tables is long.
            dt.Columns.Add("delka", typeof(decimal));
            dt.Columns.Add("castka", typeof(decimal));

            dt = dataset.Tables.Add("abs_odprac");
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("castka", typeof(decimal));

            dt = dataset.Tables.Add("prescas");
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("svatek", typeof(bool));
            dt.Columns.Add("castka", typeof(decimal));

            dt = dataset.Tables.Add("pruchody");
            dt.Columns.Add("cas", typeof(DateTime));
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("zkratka", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("poznamka", typeof(string));
            dt.Columns.Add("uzivatel", typeof(string));
            dt.Columns.Add("operace", typeof(string));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("doba", typeof(int));



            // Holds break intervals only; PridatPrestavky appends to it.
            dt = dataset.Tables.Add("prestavky");
            dt.Columns.Add("cas_od", typeof(DateTime));
            dt.Columns.Add("cas_do", typeof(DateTime));

            // Per-day hours for meal allowance. ks and ks2 are recomputed by PridatHodProStrav
            // after every addition.
            dt = dataset.Tables.Add("stravanarok");
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("ks", typeof(Int16));
            dt.Columns.Add("ks2", typeof(Int16));

            dt = dataset.Tables.Add("prescasy_aktualni");
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("svatek", typeof(bool));

            dt = dataset.Tables.Add("nvs");
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("delka", typeof(long));
            dt.Columns.Add("kod", typeof(int));
            dt.Columns.Add("datum", typeof(DateTime));




            return dataset;
        }


        /// <summary>
        /// Appends a row to "abs_odprac" on every call without merging, so repeated calls with the
        /// same values give repeated rows. datum is stored as dt_start, time part included.
        /// </summary>
        internal static void PridatAbsenci_a_Odprac(DateTime prvni, ref StrZam zam, ref AlriDor.Data.TDataSet detailSumace,
            DateTime dt_start, int kod, int delka, string prac_str, decimal? castka)
        {
            
            
            // The same centre fallback as in PridatAbsenci: lookup by employee and relation on
            // prvni, then "".
            if (string.IsNullOrEmpty(prac_str))
            {
                prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(zam.Os_cislo, zam.PracPom.Cislo_pom, prvni);
                if (string.IsNullOrEmpty(prac_str))
                    prac_str = "";
            }
            prac_str = prac_str.Trim();

            DataTable dt = detailSumace.Tables["abs_odprac"];
            DataRow r = dt.Rows.Add();
            r["kod"] = kod;
            r["prac_str"] = prac_str;
            r["delka"] = delka;
            r["datum"] = dt_start;
            if (castka != null)
                r["castka"] = castka;
        }


        /// <summary>
        /// Accumulates into "sumace_kody" keyed by code, centre, day and both optional fields
        /// c_pole1/c_pole2. Unlike the overload below, rows that differ only in these fields stay
        /// separate.
        /// </summary>
        public static void PridatSumaceKody(ref AlriDor.Data.TDataSet detailSumace, int kod, short delka,  DateTime den, string prac_str, string c_pole1, string c_pole2, decimal? castka)
        {
            string sql;
            DataTable dt = detailSumace.Tables["sumace_kody"];
            // Does nothing if the table is missing from the dataset.
            if (dt == null)
                return;

            
            // After EmptyStringToNull, a null value selects rows whose column is DBNull. New rows
            // below leave null fields unset to match that.
            c_pole1 = c_pole1.EmptyStringToNull();
            c_pole2 = c_pole2.EmptyStringToNull();


            // prac_str is used as passed, with no trimming, so callers must pass it in the same
            // form each time for rows to merge.
            sql = "kod = " + kod.ToString() + " and prac_str = '" + prac_str + "' and datum =#"+den.ToString("s")+"#";

            if (c_pole1 == null)
                sql = sql + " and c_pole1 is null ";
            else
                sql = sql + " and c_pole1='" + c_pole1 + "'";

            if (c_pole2 == null)
                sql = sql + " and c_pole2 is null ";
            else
                sql = sql + " and c_pole2='" + c_pole2 + "'";
            

            
            DataRow[] dr = dt.Select(sql.ToString());
            // Only a single match is merged; zero or several matches append a new row.
            if (dr.Length == 1)
            {
                dr[0]["delka"] = Convert.ToDecimal(dr[0]["delka"]) + (decimal)delka;
                if (castka != null)
                {
                    // SafeDecimal(0) is applied to the stored amount before adding the new castka.
                    dr[0]["castka"] = dr[0]["castka"].SafeDecimal(0) + castka;
                }
            }
            else
            {
                DataRow r = dt.Rows.Add();
                r["kod"] = kod;
                r["delka"] = delka;
                r["prac_str"] = prac_str;
                if (c_pole1 != null)
                    r["c_pole1"] = c_pole1;
                if (c_pole2 != null)
                    r["c_pole2"] = c_pole2;
                r["datum"] = den;
                if (castka != null)
                    r["castka"] = castka;
            }
        }


        /// <summary>
        /// Overload keyed only by code, centre and day. It ignores c_pole1 and c_pole2, so it
        /// merges into any row with those keys, whether or not its fields are filled. Rows it
        /// creates have both fields DBNull.
        /// </summary>
        public static void PridatSumaceKody(ref AlriDor.Data.TDataSet detailSumace, int kod, short delka, DateTime den, string prac_str, decimal? castka)
        {
            string sql;
            DataTable dt = detailSumace.Tables["sumace_kody"];
            if (dt == null)
                return;

            sql = "kod=" + kod.ToString() + " and prac_str='" + prac_str + "' and datum=#" + den.ToString("s") + "#";

            DataRow[] dr = dt.Select(sql.ToString());
            if (dr.Length == 1)
            {
                dr[0]["delka"] = Convert.ToDecimal(dr[0]["delka"]) + (decimal)delka;
                if (castka != null)
                {
                    decimal castka2 = 0;
                    if (dr[0]["castka"] != DBNull.Value)
                        castka2 = Convert.ToDecimal(dr[0]["castka"]);
                    dr[0]["castka"] = castka2 + castka;
                }
            }
            else
            {
                DataRow r = dt.Rows.Add();
                r["kod"] = kod;
                r["delka"] = delka;
                r["prac_str"] = prac_str;
                r["datum"] = den;
                if (castka != null)
                    r["castka"] = castka;
            }
        }



        /// <summary>
        /// Collapses a sumace_kody-shaped table to one row per code. It sums delka and castka and
        /// returns a new table sorted by kod. Other columns of the schema are left empty in the
        /// result.
        /// </summary>
        public static DataTable SumaceKody_groupby_kod(DataTable table)
        {
            // Clone copies only the columns, so the result starts empty and the input table is not
            // changed.
            DataTable table2 = table.Clone();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                decimal? castka = null;
                // A zero amount is treated like a missing one. A code whose amounts are all 0 or
                // DBNull therefore ends with castka DBNull, not 0.
                if (table.Rows[i]["castka"] != DBNull.Value && Convert.ToDecimal(table.Rows[i]["castka"]) != 0)
                    castka = Convert.ToDecimal(table.Rows[i]["castka"]);
                int kod = Convert.ToInt32(table.Rows[i]["kod"]);
                int delka = Convert.ToInt32(table.Rows[i]["delka"]);

                DataRow[] dr = table2.Select("kod=" + kod.ToString());
                if (dr.Length == 1)
                {
                    dr[0]["delka"] = Convert.ToDecimal(dr[0]["delka"]) + (decimal)delka;
                    if (castka != null)
                    {
                        decimal castka2 = 0;
                        if (dr[0]["castka"] != DBNull.Value)
                            castka2 = Convert.ToDecimal(dr[0]["castka"]);
                        dr[0]["castka"] = castka2 + castka;
                    }
                }
                else
                {
                    DataRow r = table2.Rows.Add();
                    r["kod"] = kod;
                    r["delka"] = delka;
                    if (castka != null)
                        r["castka"] = castka;
                }
            }
            // DefaultView.ToTable() returns a new table in the view's sort order, so the caller
            // receives the rows ordered by kod.
            table2.DefaultView.Sort = "kod";
            return table2.DefaultView.ToTable();
        }


        /// <summary>
        /// Groups by code and centre and adds a "dny" column: each row's length divided by that
        /// day's shift length. Example: delka 240 on a day whose shift Delka is 8 adds 240/(8*60) =
        /// 0.5 days. When the schedule gives no positive length for the day, the employee's
        /// Hod_uvazek is used instead.
        /// </summary>
        public static DataTable SumaceKody_groupby_kod_stred(DataTable table, StrPracdnySvatky prac, StrZam zam)
        {
            DataTable table2 = table.Clone();
            table2.Columns.Add(new DataColumn("dny", typeof(decimal)));
            // Multiplier that turns the shift length into the units of delka before dividing.
            int delkaSmenyMin = 60;
            for (int i = 0; i < table.Rows.Count; i++)
            {
                decimal? castka = null;
                if (table.Rows[i]["castka"] != DBNull.Value)
                    castka = Convert.ToDecimal(table.Rows[i]["castka"]);
                int kod = Convert.ToInt32(table.Rows[i]["kod"]);
                int delka = Convert.ToInt32(table.Rows[i]["delka"]);
                string prac_str = table.Rows[i]["prac_str"].ToString();

                DataRow[] dr = table2.Select("kod=" + kod.ToString() + " and prac_str='" + prac_str + "'");
                if (dr.Length == 1)
                {
                    dr[0]["delka"] = Convert.ToDecimal(dr[0]["delka"]) + (decimal)delka;
                    if (castka != null)
                    {
                        decimal castka2 = 0;
                        if (dr[0]["castka"] != DBNull.Value)
                            castka2 = Convert.ToDecimal(dr[0]["castka"]);
                        dr[0]["castka"] = castka2 + castka;
                    }

                    // The shift is looked up by the date of each source row, so dny is summed day
                    // by day even though the output drops the date.
                    StrDelkySmen smSm = PracdnySvatky.ZjistiSmenuPodleData(ref prac, Convert.ToDateTime(table.Rows[i]["datum"]));
                    decimal dny1 = dr[0]["dny"].SafeDecimal(0);
                    // The result is 0 only when both the shift length and Hod_uvazek are null. dny
                    // is then left unchanged, which avoids a division by zero.
                    decimal delkaSmenyTmp = ((decimal?)(smSm.Delka != null && smSm.Delka > 0 ? smSm.Delka : zam.PracPom.Hod_uvazek) * delkaSmenyMin) ?? 0;

                    if (delkaSmenyTmp != 0)
                        dr[0]["dny"] = dny1 + ((decimal)delka / delkaSmenyTmp);
                }
                else
                {
                    DataRow r = table2.Rows.Add();
                    r["kod"] = kod;
                    r["delka"] = delka;
                    r["prac_str"] = prac_str;
                    if (castka != null)
                        r["castka"] = castka;

                    StrDelkySmen smSm = PracdnySvatky.ZjistiSmenuPodleData(ref prac, Convert.ToDateTime(table.Rows[i]["datum"]));
                    decimal delkaSmenyTmp = ((decimal?)(smSm.Delka != null && smSm.Delka > 0 ? smSm.Delka : zam.PracPom.Hod_uvazek) * delkaSmenyMin) ?? 0;

                    if (delkaSmenyTmp != 0)
                        r["dny"] = (decimal)delka / delkaSmenyTmp;
                }
            }
            table2.DefaultView.Sort = "kod, prac_str";
            return table2.DefaultView.ToTable();
        }



        /// <summary>
        /// Kept as a second name for the grouping by code, centre and both optional fields; it only
        /// delegates.
        /// </summary>
        public static DataTable SumaceKody_groupby_kod_stred_cpole1_c_pole2(DataTable table)
        {
            return SumaceKody_groupby_kod_stred_c_pole_podle_vyplnenosti(table);
        }

        /// <summary>
        /// Groups by code, centre and both optional fields c_pole1/c_pole2, summing delka and
        /// castka. A null field selects rows whose column is DBNull, and new rows leave such fields
        /// unset, so filled and empty values form separate groups. The result is sorted by kod and
        /// prac_str.
        /// </summary>
        public static DataTable SumaceKody_groupby_kod_stred_c_pole_podle_vyplnenosti(DataTable table) {
            DataTable table2 = table.Clone();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                decimal? castka = null;
                if (table.Rows[i]["castka"] != DBNull.Value)
                    castka = Convert.ToDecimal(table.Rows[i]["castka"]);
                int kod = Convert.ToInt32(table.Rows[i]["kod"]);
                int delka = Convert.ToInt32(table.Rows[i]["delka"]);
                string prac_str = table.Rows[i]["prac_str"].ToString();
                string c_pole1 =table.Rows[i]["c_pole1"].SafeString();
                string c_pole2 = table.Rows[i]["c_pole2"].SafeString();

                // The centre part of this filter is built with string.Format, unlike the
                // concatenation used in the other groupings.
                string sql2 = string.Format("kod={0} and prac_str='{1} '",kod,prac_str);
                if (c_pole1 == null)
                    sql2 = sql2 + " and c_pole1 is null ";
                else
                    sql2 = sql2 + " and c_pole1='" + c_pole1 + "'";



                if (c_pole2 == null)
                    sql2 = sql2 + " and c_pole2 is null ";
                else
                    sql2 = sql2 + " and c_pole2='" + c_pole2 + "'";
                

                DataRow[] dr = table2.Select(sql2);
                if (dr.Length == 1)
                {
                    dr[0]["delka"] = Convert.ToDecimal(dr[0]["delka"]) + (decimal)delka;
                    if (castka != null)
                    {
                        decimal castka2 = 0;
                        if (dr[0]["castka"] != DBNull.Value)
                            castka2 = Convert.ToDecimal(dr[0]["castka"]);
                        dr[0]["castka"] = castka2 + castka;
                    }
                }
                else
                {
                    DataRow r = table2.Rows.Add();
                    r["kod"] = kod;
                    r["delka"] = delka;
                    r["prac_str"] = prac_str;
                    if (castka != null)
                        r["castka"] = castka;
                    if (c_pole1 !=null)
                        r["c_pole1"] = c_pole1;                    
                    if (c_pole2 != null)
                        r["c_pole2"] = c_pole2;

                }
            }
            table2.DefaultView.Sort = "kod, prac_str";
            return table2.DefaultView.ToTable();
        }


        /// <summary>
        /// Groups by date, code and centre and computes "dny" per row. It first tries that day's
        /// shift length from the working-day calendar loaded for the period. If that is missing or
        /// 0, it falls back to the hourly load of the employment relation as of obdobi. Example:
        /// delka 480 with an 8-hour shift gives 1.0. If both lengths are 0, dny stays 0 for new
        /// rows and unchanged for merged ones.
        /// </summary>
        public static DataTable SumaceKody_groupby_datum_kod_stred(decimal os_cislo, Int16 cislo_pom, DateTime obdobi, DateTime posledni, DataTable table)
        {
            StrPracdnySvatky prac = PracdnySvatky.Get(os_cislo, cislo_pom, obdobi,posledni, obdobi);
            DataTable table2 = table.Clone();
            table2.Columns.Add("dny", typeof(decimal));

            // Read once before the loop; the same fallback value serves every row.
            decimal c_hod_smena = Prac_pom.Get_hod_uvazek(os_cislo, cislo_pom,  obdobi);
            for (int i = 0; i < table.Rows.Count; i++)
            {
                decimal? castka = null;
                if (table.Rows[i]["castka"] != DBNull.Value)
                    castka = Convert.ToDecimal(table.Rows[i]["castka"]);
                int kod = Convert.ToInt32(table.Rows[i]["kod"]);
                int delka = Convert.ToInt32(table.Rows[i]["delka"]);
                string prac_str = table.Rows[i]["prac_str"].ToString();
                DateTime datum = Convert.ToDateTime(table.Rows[i]["datum"]);

                DataRow[] dr = table2.Select("kod=" + kod.ToString() + " and prac_str='" + prac_str + "' and datum='" + datum.ToString("s")+"'");
                if (dr.Length == 1)
                {
                    dr[0]["delka"] = Convert.ToDecimal(dr[0]["delka"]) + (decimal)delka;

                    StrDelkySmen smSm = PracdnySvatky.ZjistiSmenuPodleData(ref prac, datum);
                    if (smSm.Delka != null && smSm.Delka != 0)
                    {
                        dr[0]["dny"] = Convert.ToDecimal(dr[0]["dny"]) + ((decimal)delka / (smSm.Delka.Value * 60));
                    }
                    else
                    {
                        if (c_hod_smena != 0)
                            dr[0]["dny"] = Convert.ToDecimal(dr[0]["dny"]) + ((decimal)delka / (c_hod_smena * 60));
                    }

                    if (castka != null)
                    {
                        decimal castka2 = 0;
                        if (dr[0]["castka"] != DBNull.Value)
                            castka2 = Convert.ToDecimal(dr[0]["castka"]);
                        dr[0]["castka"] = castka2 + castka;
                    }

                    

                }
                else
                {
                    DataRow r = table2.Rows.Add();
                    r["kod"] = kod;
                    r["delka"] = delka;
                    // Set to 0 before any division so that the Convert.ToDecimal(dr[0]["dny"])
                    // used when merging never meets DBNull, which would throw.
                    r["dny"] = 0;

                    StrDelkySmen smSm = PracdnySvatky.ZjistiSmenuPodleData(ref prac, datum);
                    if (smSm.Delka != null && smSm.Delka != 0)
                    {
                        r["dny"] = (decimal)delka / (smSm.Delka.Value * 60);
                    }
                    else
                    {
                        if (c_hod_smena != 0)
                            r["dny"] = (decimal)delka / (c_hod_smena * 60);
                    }

                    r["prac_str"] = prac_str;                    
                    r["datum"] = datum;
                    if (castka != null)
                        r["castka"] = castka;

                }

            }
            // Sorting by datum first lists the result day by day.
            table2.DefaultView.Sort = "datum, kod, prac_str";
            return table2.DefaultView.ToTable();
        }



        /// <summary>
        /// Appends each break interval from the list as a new row in "prestavky", without merging.
        /// An empty list adds nothing.
        /// </summary>
        public static void PridatPrestavky(ref AlriDor.Data.TDataSet detailSumace, List<StrSmena> str_prestavky)
        {
            DataTable dt = detailSumace.Tables["prestavky"];
            foreach (StrSmena pr in str_prestavky )
            {
                DataRow r = dt.Rows.Add();
                r["cas_od"] = pr.CasOd;
                r["cas_do"] = pr.CasDo;
            }
        }



        /// <summary>
        /// Adds delka to the day's meal-allowance total, but only for codes that ParametryDochazky
        /// marks as meal-relevant. The ks (and for UpravaBramezo also ks2) counts are then
        /// recomputed for every day in the table, not just den.
        /// </summary>
        public static void PridatHodProStrav(ref StrZam zam, ref ParametryDochazky pd, ref AlriDor.Data.TDataSet ds, DateTime den, int kod, short delka)
        {

            if (!pd.IsKodStravne(kod))
                return;

            DataTable dt = ds.Tables["stravanarok"];
            // Days are matched on the full DateTime value, so den should carry no time part for
            // entries of one day to merge.
            DataRow[] dr_den = dt.Select("datum=#" + den.ToString("s")+"#");
            if (dr_den.Length == 1)
            {
                dr_den[0]["delka"] = Convert.ToDecimal(dr_den[0]["delka"]) + (decimal)delka;
            }
            else
            {
                DataRow r = dt.Rows.Add();
                r["datum"] = den;
                r["delka"] = delka;
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Int16 ks = 0;
                Int16 ks2 = 0;
                DateTime den2 = Convert.ToDateTime(dt.Rows[i]["datum"]);
                // Convert.ToInt16 throws OverflowException when a day's total exceeds 32767.
                Int16 delka2 = Convert.ToInt16(dt.Rows[i]["delka"]);
                
                // With the static UpravaBramezo flag, ks2 is filled as well. Otherwise ks2 stays
                // DBNull.
                if (ParametryDochazky.UpravaBramezo)
                {
                    _prepocetStravBramezo(zam, den2, delka2, ref ks, ref ks2);
                    dt.Rows[i]["ks2"] = ks2;
                }
                else
                    _prepocetStrav(zam, den2, delka2, ref ks);
                dt.Rows[i]["ks"] = ks;
            }
        }

        /// <summary>
        /// Sets ks to 2 when delka2 reaches Stravne2Po and to 1 when it reaches Stravne1Po; a
        /// threshold of 0 or less is ignored. Example: with Stravne1Po 300 and Stravne2Po 600,
        /// delka2 450 gives 1 and 650 gives 2.
        /// </summary>
        private static void _prepocetStrav(StrZam zam, DateTime den2, Int16 delka2, ref Int16 ks)
        {

            ks = 0;

            if (delka2 >= zam.ParametryDochazky.Stravne2Po && zam.ParametryDochazky.Stravne2Po > 0)
            {
                ks = 2;
                return;
            }
            else
                if (delka2 >= zam.ParametryDochazky.Stravne1Po && zam.ParametryDochazky.Stravne1Po > 0)
                {
                    ks = (short)(ks + 1);
                    return;
                }
        }

        /// <summary>
        /// Computes the two counts independently, each at most 1. ks2 is 1 when delka2 reaches
        /// Stravne2Po and DochazkaFunkce.Smenar is true for the employee; ks is 1 when delka2
        /// reaches Stravne1Po. Example: with thresholds 300/600, delka2 650 gives ks 1 and ks2 1
        /// for an employee for whom Smenar is true, but only ks 1 for one for whom it is false.
        /// </summary>
        private static void _prepocetStravBramezo(StrZam zam, DateTime den2, Int16 delka2, ref Int16 ks, ref Int16 ks2)
        {

            ks = 0;
            ks2 = 0;
            if (delka2 >= zam.ParametryDochazky.Stravne2Po && zam.ParametryDochazky.Stravne2Po > 0 && DochazkaFunkce.Smenar(zam))
            {
                ks2 = (Int16)(ks2 + 1);
            }
            if (delka2 >= zam.ParametryDochazky.Stravne1Po && zam.ParametryDochazky.Stravne1Po > 0)
            {
                ks = (Int16)(ks + 1);
            }
        }



    }
}
