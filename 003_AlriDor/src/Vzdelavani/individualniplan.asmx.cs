/*
 * Provides one employee's individual training plans (sko_ind_plan) and the activities in each plan
 * (sko_ind_plan_telo) as DataTables for object data sources, and offers insert, update and delete
 * methods for both. Read methods build SQL, copy reader rows into tables built in code and turn
 * stored one-letter codes into display texts. Write methods turn display texts back into codes,
 * use Globals.OsCislo when no employee number is given, and report failure by returning -1 with
 * the reason in Message. Aktivity works out how far each activity is fulfilled, either from the
 * stored code or from attended training records inside the plan period that TrvaniPlanu supplies.
 * IndividualniPlanySeznam sums these results per plan. InsertAktivityFromPozadavky collects the
 * certificates required by the job position and by personal requirements and adds the missing ones
 * through InsertAktivity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using AlriDor.Data;
using AlriDor.PracovniMista;
using AlriDor.Extensions;
using System.Linq;
using AlriDor.Security;
using AlriDor.Funkce;
using AlriDor.Prava;
using System.ComponentModel;
using AlriDor.Obecne;

namespace AlriDor.Vzdelavani
{
    /// <summary>
    /// Objektová datová vrstva (bussiness layer)
    /// </summary>
    [DataObject()]
    public class IndividualniPlan
    {
        /// <summary>
        /// Static cache for the catalogue list that SkoCisl builds, shared by every instance and
        /// caller in the process. Null means the list has not been loaded; ClearBuff sets it back
        /// to null so the next SkoCisl call queries the database again.
        /// </summary>
        private static DataTable _SkoCisl = null;

        // 13.06.2013
        private string PlanSplneno(string splneno)
        {
            // Turns a stored fulfilment code into display text: "s" becomes "Splněno" and "n"
            // becomes "Nesplněno". Any other value, including an empty string or null, is returned
            // unchanged. UpdatePlan and InsertPlan do the reverse mapping before they write.
            if (splneno == "s")
            {
                splneno = "Splněno";
            }
            else
            {
                if (splneno == "n")
                {
                    splneno = "Nesplněno";
                }

            }
            return splneno;
        }


        // 13.06.2013
        private string PlanAktualizovat(string aktualizovat)
        {
            // Turns a stored update flag into display text: "a" becomes "Ano" and "n" becomes
            // "Ne". Other values pass through unchanged.
            if (aktualizovat == "a")
            {
                aktualizovat = "Ano";
            }
            else
            {
                if (aktualizovat == "n")
                {
                    aktualizovat = "Ne";
                }

            }
            return aktualizovat;
        }


        /// <summary>
        /// Reads the start and end of one plan into the out parameters. Aktivity and
        /// SplneneSkolAkce use these bounds in BETWEEN filters on training records. If the plan row
        /// does not exist, both bounds stay DateTime.MinValue, so those filters match only records
        /// dated exactly MinValue.
        /// </summary>
        private void TrvaniPlanu(decimal osCislo, int cisloPlanu, out DateTime datOd, out DateTime datDo)
        {
            // The out parameters must be assigned on every path, including when the reader returns
            // no row.
            datOd = DateTime.MinValue;
            datDo = DateTime.MinValue;
            using (var rd = SqlPrikaz.ExecuteReader("select obdobi_od, obdobi_do from sko_ind_plan where os_cislo = " + osCislo.ToString() + " and cis_planu = " + cisloPlanu.ToString()))
            {
                if (rd.Read())
                {
                    // Null period bounds become an open range: a missing start gives MinValue and
                    // a missing end gives MaxValue, so a plan without dates still matches every
                    // record in the callers' BETWEEN filters.
                    datOd = rd.GetDateTime(0, DateTime.MinValue);
                    datDo = rd.GetDateTime(1, DateTime.MaxValue);
                }
                rd.Close();
            }
            // datDo still holds MinValue only when no plan row was read, so in that case the
            // PosledniDen adjustment is skipped.
            if (datDo != DateTime.MinValue)
            {
                datDo = datDo.PosledniDen();
            }
        }  // proc


        /// <summary>
        /// Vratí výčet aktivit zadaného plánu
        /// </summary>
        /// <param name="osCislo">Číslo OS zaměstnance</param>
        /// <param name="cisloPlanu">Číslo plánu</param>
        /// <returns>Data jako DataTable</returns>
        private DataTable Aktivity(decimal osCislo, int cisloPlanu)
        {
            // The plan period is read first because both the automatic fulfilment query and the
            // accredited-days query limit training records to this date range.
            DateTime datOd, datDo;
            TrvaniPlanu(osCislo, cisloPlanu, out datOd, out datDo);
            // System parameter read through Funkce.Parametr_cti. When it equals "a", the stored
            // splneno of every activity is ignored and fulfilment is computed from attended
            // training records.
            string sysSplneniAkce = Funkce.Parametr_cti.Get("IndPlan_AutHodn");
            // The inner join on t.cis_osve = c.cislo drops activities that have no catalogue
            // entry. The two outer joins keep activities whose catalogue row has no kind or type;
            // druh and typ are then empty. Rows come newest deadline first.
            string prikaz =
                "SELECT t.cis_osve, t.termin, t.dny_trvani, t.dny_pozad, t.splneno, t.poznamka, " +
                      "c.text_osve, d.popis, u.vyznam " +
                "FROM sko_ind_plan_telo t, sko_cisl c " +
                    "LEFT OUTER JOIN sko_druhy d ON (d.druh = c.druh_osv) " +
                    "LEFT OUTER JOIN univ_cisel u ON c.typ = u.cislo AND ( u.id = 31 ) " +    // 30.05.2012
                "WHERE t.cis_osve = c.cislo AND t.os_cislo = " + osCislo.ToString() + " AND t.cis_planu = " + cisloPlanu.ToString() + " " +
                "ORDER BY t.termin desc";
            // The result schema is built by hand. dny_akreditovane is not in the main query; each
            // row gets it from a separate scalar query further down.
            DataTable dtbl = new DataTable("aktivity");
            dtbl.Columns.Add("cis_osve", typeof(string));
            dtbl.Columns.Add("nazev", typeof(string));
            dtbl.Columns.Add("termin", typeof(DateTime));
            dtbl.Columns.Add("dny_trvani", typeof(decimal));
            dtbl.Columns.Add("dny_akreditovane", typeof(decimal));
            dtbl.Columns.Add("dny_pozad", typeof(short));
            dtbl.Columns.Add("splneno", typeof(string));
            dtbl.Columns.Add("poznamka", typeof(string));
            dtbl.Columns.Add("druh", typeof(string));
            dtbl.Columns.Add("typ", typeof(string));
            //
            using (var rd = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rd.Read())
                {
                    DataRow dr = dtbl.NewRow();
                    // The activity number is kept in a local because it is also a parameter of
                    // both follow-up queries for this row.
                    string cisOsve = rd.GetString("cis_osve", true);
                    dr["cis_osve"] = cisOsve;
                    dr["nazev"] = rd.GetDbStringPreklad("text_osve", true);
                    dr["termin"] = rd.GetDbDateTime("termin");
                    // Ordinals 2 and 3 are dny_trvani and dny_pozad in the SELECT list, and a null
                    // reads as 0. dny_trvani starts as the planned duration, and in automatic mode
                    // it is replaced by the days actually attended.
                    decimal dny_trvani = (decimal)rd.GetInt16(2, 0);
                    short dny_pozad = rd.GetInt16(3, 0);
                    // Chooses the fulfilment case: "s" means fulfilled, "c" partly fulfilled and
                    // "a" automatic evaluation. Every other value, including "n" and null, keeps
                    // the default "Nesplněno". InsertAktivity stores "a", so new activities are
                    // always evaluated automatically.
                    string splneno = (sysSplneniAkce == "a" ? "a" : rd.GetString("splneno"));
                    string splnenoText = "Nesplněno";
                    if (splneno == "s")
                    {
                        splnenoText = "Splněno";
                    }
                    else if (splneno == "c")
                    {
                        splnenoText = "Částečně splněno";
                    }
                    else if (splneno == "a")
                    {
                        // Only the activity number goes in as a parameter. The employee number and
                        // the period dates are written into the SQL text as literals.
                        ParametryPrikazu ppOsve = new ParametryPrikazu()
                        {
                            new VelmeZo("cis_osve", DbType.String, cisOsve)
                        };
                        // Sums the days of this employee's training records for this activity
                        // inside the plan period and finds the latest record date. Only records
                        // joined to a row in akce_zahl count. With no GROUP BY the query returns
                        // one row, in which SUM and MAX are null when nothing matches.
                        using (var rd1 = SqlPrikaz.ExecuteReader("select sum(o.celkem_dnu), max(o.datum) from akce_zahl a, sko_sezn o where o.os_cislo = " + osCislo.ToString() + " and o.cis_osve = @cis_osve and (o.datum between " +
                                    SqlPrikaz.DateTimeToString(datOd) + " and " + SqlPrikaz.DateTimeToString(datDo) + ") and o.p_cislo = a.p_cislo", ref ppOsve))
                        {
                            while (rd1.Read())
                            {
                                // Attended days replace the planned duration, so in automatic mode
                                // the dny_trvani column shows days actually attended. A null sum
                                // becomes zero.
                                dny_trvani = rd1.GetDecimal(0, decimal.Zero);
                                DateTime datum = rd1.GetDateTime(1, DateTime.MinValue);
                                // MAX(o.datum) is null only when no record matched. The date then
                                // reads as MinValue and the text stays "Nesplněno".
                                if (datum > DateTime.MinValue)
                                {
                                    // Example: dny_pozad 3 with records of 2 and 1.5 days gives
                                    // 3.5 >= 3, so the text is "Splněno" plus the date of the
                                    // latest record. With only 1 day the text is "Splněno
                                    // částečně". When dny_pozad is 0, any matching record counts
                                    // as fulfilled.
                                    if (dny_trvani >= dny_pozad)
                                    {
                                        splnenoText = "Splněno " + datum.ToShortDateString();
                                    }
                                    else if (dny_trvani > decimal.Zero)
                                    {
                                        splnenoText = "Splněno částečně";
                                    }
                                }

                            }
                            rd1.Close();
                        }
                        // The prefix marks every automatically evaluated result whatever its
                        // outcome, for example "[aut.] Nesplněno".
                        splnenoText = "[aut.] " + splnenoText;
                    }
                    //
                    dr["dny_trvani"] = dny_trvani;
                    dr["dny_pozad"] = dny_pozad;
                    dr["splneno"] = splnenoText;
                    dr["poznamka"] = rd.GetString("poznamka", "", true);
                    dr["druh"] = rd.GetString("popis", "", true);
                    dr["typ"] = rd.GetStringPreklad("vyznam", "", true);
                    //
                    ParametryPrikazu pp = new ParametryPrikazu()
                    {
                            new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                            new VelmeZo("cis_osve", DbType.String, cisOsve),
                            new VelmeZo("datum_od", DbType.DateTime, datOd),
                            new VelmeZo("datum_do", DbType.DateTime, datDo)
                        };
                    // Accredited days: the sum of celkem_dnu over records in the plan period whose
                    // action has a non-null typ_akreditace, with decimal.Zero passed as the
                    // fallback value. This scalar query runs for every activity row in both modes,
                    // so the number of database calls grows with the number of activities.
                    dr["dny_akreditovane"] =
                        SqlPrikaz.ExecuteScalar(
                            "SELECT SUM(o.celkem_dnu) " +
                            "FROM akce_zahl a " +
                            "INNER JOIN sko_sezn o ON o.p_cislo = a.p_cislo " +
                            "WHERE a.typ_akreditace IS NOT NULL AND o.os_cislo = @os_cislo AND o.cis_osve = @cis_osve AND (o.datum BETWEEN @datum_od AND @datum_do)",
                            decimal.Zero,
                            ref pp);
                    //
                    dtbl.Rows.Add(dr);
                }
                rd.Close();
            }
            return dtbl;
        } // Aktivity (Aktivity v ramci plánu)


        /// <summary>
        /// Data pro DropDownList pro výběr akreditovaných vzdělávacích aktivit
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SkoCisl()
        {
            // Lazy load. After the first call every caller gets the same DataTable instance, so a
            // change one caller makes to its rows is seen by all others until ClearBuff is called.
            if (_SkoCisl == null)
            {
                // 02.12.2014
                string prikaz;
                // For one specific customer value from Zakaznik.GetCustomer(), only catalogue
                // numbers starting with A or S are listed; UPPER makes that test case-insensitive.
                // Both variants exclude entries whose nenabizet holds any value other than null or
                // 2.
                if (Zakaznik.GetCustomer() == "KU ELNEDEX")
                {
                    prikaz = "SELECT c.cislo, c.text_osve FROM sko_cisl c WHERE ( UPPER(c.cislo) LIKE 'A%' OR UPPER(c.cislo) LIKE 'S%' ) AND ( c.nenabizet IS NULL OR c.nenabizet = 2 ) ORDER BY c.cislo";
                }
                else
                {
                    prikaz = "SELECT c.cislo, c.text_osve FROM sko_cisl c WHERE ( c.nenabizet IS NULL OR c.nenabizet = 2 ) ORDER BY c.cislo";
                }
                //
                _SkoCisl = new DataTable("sko_cisl");
                _SkoCisl.Columns.Add("cislo", typeof(string));
                _SkoCisl.Columns.Add("nazev", typeof(string));
                using (var rd = SqlPrikaz.ExecuteReader(prikaz))
                {
                    while (rd.Read())
                    {
                        DataRow dr = _SkoCisl.NewRow();
                        string cislo = rd.GetString(0, "", true);
                        dr["cislo"] = cislo;
                        // The display text joins the number and the translated name. For example,
                        // number "A01" and name "Kurz" give "A01 - Kurz".
                        dr["nazev"] = cislo + " - " + rd.GetStringPreklad(1, "", true);
                        _SkoCisl.Rows.Add(dr);
                    }
                    rd.Close();
                }
            }  // if _SkoCisl = null
            return _SkoCisl;
        }  // SkoCisl (DropDownList pro výběr akreditovaných vzdělávacích aktivit)


        /// <summary>
        /// Vyprázdní buferovaný SkoCisl
        /// </summary>
        public static void ClearBuff()
        {
            // Static, so it can run without an instance. It drops the cached catalogue list shared
            // by all users of SkoCisl.
            _SkoCisl = null;
        }


        /// <summary>
        /// Individuální plány pracovníka
        /// </summary>
        /// <returns>Data jako DataTable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable IndividualniPlany()
        {
            // A null plan number adds no plan filter, so all plans of the current employee are
            // returned.
            return IndividualniPlany(null);
        }  // IndPlany

        /// <summary>
        /// Individuální plány pracovníka
        /// </summary>
        /// <param name="cis_planu">Číslo plánu</param>
        /// <returns>Data jako DataTable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable IndividualniPlany(short? cis_planu)
        {
            // The query always covers the employee in Globals.OsCislo. The optional plan filter is
            // appended before ORDER BY, which must stay the last clause.
            string prikaz = "select " +
                    "cis_planu, obdobi_od, obdobi_do, dat_vzniku, " +
                    "splneno_1, aktualizovat_1, termin_1, datum_1, " +
                    "splneno_2, aktualizovat_2, termin_2, datum_2, " +
                     "splneno_3, datum_3, pocet_dnu, poznamka " +
                "from sko_ind_plan " +
                "where sko_ind_plan.os_cislo = " + Globals.OsCislo.ToString();
            if (cis_planu != null)
            {
                prikaz += " AND sko_ind_plan.cis_planu = " + cis_planu.ToString();
            }  // cislo_planu != null
            prikaz += " order by cis_planu";
            //
            DataTable dtbl = new DataTable("ind_plan");
            dtbl.Columns.Add("cis_planu", typeof(short));
            dtbl.Columns.Add("obdobi_od", typeof(DateTime));
            dtbl.Columns.Add("obdobi_do", typeof(DateTime));
            dtbl.Columns.Add("dat_vzniku", typeof(DateTime));
            dtbl.Columns.Add("splneno_1", typeof(string));
            dtbl.Columns.Add("aktualizovat_1", typeof(string));
            dtbl.Columns.Add("termin_1", typeof(DateTime));
            dtbl.Columns.Add("datum_1", typeof(DateTime));
            dtbl.Columns.Add("splneno_2", typeof(string));
            dtbl.Columns.Add("aktualizovat_2", typeof(string));
            dtbl.Columns.Add("termin_2", typeof(DateTime));
            dtbl.Columns.Add("datum_2", typeof(DateTime));
            dtbl.Columns.Add("splneno_3", typeof(string));
            dtbl.Columns.Add("datum_3", typeof(DateTime));
            dtbl.Columns.Add("pocet_dnu", typeof(decimal));
            dtbl.Columns.Add("poznamka", typeof(string));
            using (var rd = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rd.Read())
                {
                    DataRow dr = dtbl.NewRow();
                    dr["cis_planu"] = rd.GetDbInt16("cis_planu");
                    dr["obdobi_od"] = rd.GetDbDateTime("obdobi_od");
                    dr["obdobi_do"] = rd.GetDbDateTime("obdobi_do");
                    dr["dat_vzniku"] = rd.GetDbDateTime("dat_vzniku");
                    // 13.06.2013
                    if (!rd.IsDBNull(4))
                    {
                        // Ordinals 4, 5, 8, 9 and 12 are splneno_1, aktualizovat_1, splneno_2,
                        // aktualizovat_2 and splneno_3 in the SELECT list; reordering the columns
                        // in prikaz means updating these numbers. A null leaves the cell unset, so
                        // it stays DBNull.
                        string splneno = rd.GetString("splneno_1");
                        // Stored codes "s" and "n" become texts. Any other code is shown as
                        // stored.
                        dr["splneno_1"] = PlanSplneno(splneno);
                    }
                    // 13.06.2013
                    if (!rd.IsDBNull(5))
                    {
                        string aktualizovat = rd.GetString("aktualizovat_1");
                        dr["aktualizovat_1"] = PlanAktualizovat(aktualizovat);
                    }
                    dr["termin_1"] = rd.GetDbDateTime("termin_1");
                    dr["datum_1"] = rd.GetDbDateTime("datum_1");
                    // 13.06.2013
                    if (!rd.IsDBNull(8))
                    {
                        string splneno = rd.GetString("splneno_2");
                        dr["splneno_2"] = PlanSplneno(splneno);
                    }
                    // 13.06.2013
                    if (!rd.IsDBNull(9))
                    {
                        string aktualizovat = rd.GetString("aktualizovat_2");
                        dr["aktualizovat_2"] = PlanAktualizovat(aktualizovat);
                    }
                    dr["termin_2"] = rd.GetDbDateTime("termin_2");
                    dr["datum_2"] = rd.GetDbDateTime("datum_2");
                    // 13.06.2013
                    if (!rd.IsDBNull(12))
                    {
                        string splneno = rd.GetString("splneno_3");
                        dr["splneno_3"] = PlanSplneno(splneno);
                    }
                    dr["datum_3"] = rd.GetDbDateTime("datum_3");
                    // pocet_dnu is the plan-level day count stored in the header row. It is
                    // separate from the per-activity days that Aktivity computes.
                    dr["pocet_dnu"] = rd.GetDbDecimal("pocet_dnu");
                    dr["poznamka"] = rd.GetString("poznamka", "", true);
                    //
                    dtbl.Rows.Add(dr);
                }
                rd.Close();
            }
            return dtbl;
        }  // IndPlany

        /// <summary>
        /// Update vzdělávacího plánu
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static int UpdatePlan(
            short cis_planu,
            decimal? os_cislo, string dat_vzniku, string obdobi_od, string obdobi_do, string poznamka, string pocet_dnu,
            string splneno_1, string aktualizovat_1, string datum_1, string termin_1,
            string splneno_2, string aktualizovat_2, string datum_2, string termin_2,
            string splneno_3, string datum_3, short original_cis_planu, ref string Message)
        {
            // A null Message becomes an empty string; any existing text is kept. Every error path
            // below overwrites it.
            Message = (Message == null ? "" : Message);
            try
            {
                // A validation exception from InputChecker is returned through Message with -1,
                // and nothing is written. InsertPlan also validates pocet_dnu here; this method
                // does not.
                poznamka = InputChecker.Text(poznamka, "Poznámka");
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return -1;
            }
            // An empty or null string becomes a null date. Any other text goes to
            // Convert.ToDateTime, which uses the current culture and throws FormatException on
            // text it cannot parse. That call is outside every try block, so the exception reaches
            // the caller instead of Message.
            DateTime? datumVzniku =
                (dat_vzniku == "" || dat_vzniku == null ? (DateTime?)null : Convert.ToDateTime(dat_vzniku));
            DateTime? obdobiOd =
                (obdobi_od == "" || obdobi_od == null ? (DateTime?)null : Convert.ToDateTime(obdobi_od));
            DateTime? obdobiDo =
                (obdobi_do == "" || obdobi_do == null ? (DateTime?)null : Convert.ToDateTime(obdobi_do));
            DateTime? datum1 =
                (datum_1 == "" || datum_1 == null ? (DateTime?)null : Convert.ToDateTime(datum_1));
            DateTime? datum2 =
                (datum_2 == "" || datum_2 == null ? (DateTime?)null : Convert.ToDateTime(datum_2));
            DateTime? datum3 =
                (datum_3 == "" || datum_3 == null ? (DateTime?)null : Convert.ToDateTime(datum_3));
            DateTime? termin1 =
                (termin_1 == "" || termin_1 == null ? (DateTime?)null : Convert.ToDateTime(termin_1));
            DateTime? termin2 =
                (termin_2 == "" || termin_2 == null ? (DateTime?)null : Convert.ToDateTime(termin_2));
            // 13.06.2013
            string splneno1D = (splneno_1 == "" || splneno_1 == null ? null :
                                (splneno_1 == "Splněno" ? "s" : "n"));
            // 13.06.2013
            string splneno2D = (splneno_2 == "" || splneno_2 == null ? null :
                                (splneno_2 == "Splněno" ? "s" : "n"));
            // Reverse of PlanSplneno: only the exact text "Splněno" is stored as "s". Any other
            // non-empty text, even the code "s" itself, becomes "n", and empty or null becomes
            // NULL. The update flags work the same way: "Ano" is stored as "a" and anything else
            // non-empty as "n".
            string splneno3D = (splneno_3 == "" || splneno_3 == null ? null :
                                (splneno_3 == "Splněno" ? "s" : "n"));

            // 13.06.2013
            string aktualizovat1D = (aktualizovat_1 == "" || aktualizovat_1 == null ? null :
                                (aktualizovat_1 == "Ano" ? "a" : "n"));
            // 13.06.2013
            string aktualizovat2D = (aktualizovat_2 == "" || aktualizovat_2 == null ? null :
                                (aktualizovat_2 == "Ano" ? "a" : "n"));
            //
            decimal? pocetDnu =
                (pocet_dnu == "" || pocet_dnu == null ? (decimal?)null : Convert.ToDecimal(pocet_dnu));
            //
            poznamka = (poznamka == null ? null : (poznamka.Trim() == "" ? null : poznamka.Trim()));
            // When no employee number is supplied, the currently selected employee from
            // Globals.OsCislo is used. DeletePlan and the activity methods default the same way.
            os_cislo = (os_cislo == null ? Globals.OsCislo : os_cislo);
            //
            string prikaz=
                "UPDATE sko_ind_plan SET " +
                    "dat_vzniku = " + SqlPrikaz.ValueToString(datumVzniku) + ", " +
                    "obdobi_od = " + SqlPrikaz.ValueToString(obdobiOd) + ", " +
                    "obdobi_do = " + SqlPrikaz.ValueToString(obdobiDo) + ", " +
                    "pocet_dnu = " + SqlPrikaz.ValueToString(pocetDnu) + ", " +
                    "poznamka = " + SqlPrikaz.ValueToString(poznamka) + ", " +

                    "splneno_1 = " + SqlPrikaz.ValueToString(splneno1D) + ", " +
                    "aktualizovat_1 = " + SqlPrikaz.ValueToString(aktualizovat1D) + ", " +
                    "termin_1 = " + SqlPrikaz.ValueToString(termin1) + ", " +
                    "datum_1 = " + SqlPrikaz.ValueToString(datum1) + ", " +
                    "splneno_2 = " + SqlPrikaz.ValueToString(splneno2D) + ", " +
                    "aktualizovat_2 = " + SqlPrikaz.ValueToString(aktualizovat2D) + ", " +
                    "termin_2 = " + SqlPrikaz.ValueToString(termin2) + ", " +
                    "datum_2 = " + SqlPrikaz.ValueToString(datum2) + ", " +
                    "splneno_3 = " + SqlPrikaz.ValueToString(splneno3D) + ", " +
                    "datum_3 = " + SqlPrikaz.ValueToString(datum3) + " " +
                "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                "AND cis_planu = " + SqlPrikaz.ValueToString(original_cis_planu);
            // The result is the number of rows the UPDATE changed, so 0 means no plan matched. The
            // row is located by original_cis_planu, the plan number is not in the SET list, and
            // every column is overwritten, with NULL for empty inputs.
            int result = 0;
            try
            {
                // A database error sets Message from the exception and returns -1.
                result = SqlPrikaz.ExecuteNonQuery(prikaz);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                result = -1;
            }
            return result;
        }  // UpdatePlan


        /// <summary>
        /// Vloží vzdělávací plán
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static int InsertPlan(
            ref int? cis_planu,
            decimal? os_cislo, string dat_vzniku, string obdobi_od, string obdobi_do, string poznamka, string pocet_dnu,
            string splneno_1, string aktualizovat_1, string datum_1, string termin_1,
            string splneno_2, string aktualizovat_2, string datum_2, string termin_2,
            string splneno_3, string datum_3, ref string Message)
        {
            // A null Message becomes an empty string; any existing text is kept. Every error path
            // below overwrites it.
            Message = (Message == null ? "" : Message);
            try
            {
                poznamka = InputChecker.Text(poznamka, "Poznámka");
                // pocet_dnu is checked and normalised as a decimal number before Convert.ToDecimal
                // parses it below.
                pocet_dnu = InputChecker.DesetinneCislo(pocet_dnu, "Počet dnů");
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return -1;
            }
            DateTime? datumVzniku =
                (dat_vzniku == "" || dat_vzniku == null ? (DateTime?)null : Convert.ToDateTime(dat_vzniku));
            DateTime? obdobiOd =
                (obdobi_od == "" || obdobi_od == null ? (DateTime?)null : Convert.ToDateTime(obdobi_od));
            DateTime? obdobiDo =
                (obdobi_do == "" || obdobi_do == null ? (DateTime?)null : Convert.ToDateTime(obdobi_do));
            DateTime? datum1 =
                (datum_1 == "" || datum_1 == null ? (DateTime?)null : Convert.ToDateTime(datum_1));
            DateTime? datum2 =
                (datum_2 == "" || datum_2 == null ? (DateTime?)null : Convert.ToDateTime(datum_2));
            DateTime? datum3 =
                (datum_3 == "" || datum_3 == null ? (DateTime?)null : Convert.ToDateTime(datum_3));
            DateTime? termin1 =
                (termin_1 == "" || termin_1 == null ? (DateTime?)null : Convert.ToDateTime(termin_1));
            DateTime? termin2 =
                (termin_2 == "" || termin_2 == null ? (DateTime?)null : Convert.ToDateTime(termin_2));
            // 13.06.2013
            string splneno1D = (splneno_1 == "" || splneno_1 == null ? null :
                                (splneno_1 == "Splněno" ? "s" : "n"));
            string splneno2D = (splneno_2 == "" || splneno_2 == null ? null :
                                (splneno_2 == "Splněno" ? "s" : "n"));
            string splneno3D = (splneno_3 == "" || splneno_3 == null ? null :
                                (splneno_3 == "Splněno" ? "s" : "n"));
            // 13.06.2013
            string aktualizovat1D = (aktualizovat_1 == "" || aktualizovat_1 == null ? null :
                                (aktualizovat_1 == "Ano" ? "a" : "n"));
            // 13.06.2013
            string aktualizovat2D = (aktualizovat_2 == "" || aktualizovat_2 == null ? null :
                                (aktualizovat_2 == "Ano" ? "a" : "n"));
            //
            decimal? pocetDnu =
                (pocet_dnu == "" || pocet_dnu == null ? (decimal?)null : Convert.ToDecimal(pocet_dnu));
            //
            poznamka = (poznamka == null ? null : (poznamka.Trim() == "" ? null : poznamka.Trim()));
            // When no employee number is given, the plan is created for Globals.OsCislo.
            os_cislo = (os_cislo == null ? Globals.OsCislo : os_cislo);
            // The next plan number is the employee's highest plan number plus 1, with 0 as the
            // fallback when the employee has no plan, so the first plan gets 1. For example, plans
            // 1, 2 and 5 give 6. The number goes back through the ref parameter so the caller
            // learns the key of the new row.
            cis_planu = (SqlPrikaz.ExecuteScalarInt16(
                            "SELECT MAX(cis_planu) FROM sko_ind_plan WHERE os_cislo = " + os_cislo.ToString(), 0) + 1);
            //
            string prikaz =
                "INSERT INTO sko_ind_plan (" +
                     "os_cislo, cis_planu, obdobi_od, obdobi_do, dat_vzniku, " +
                     "splneno_1, aktualizovat_1, termin_1, datum_1, " +
                     "splneno_2, aktualizovat_2, termin_2, datum_2, " +
                     "splneno_3, datum_3, " +
                     "pocet_dnu, poznamka " +
                ") VALUES ( " +
                    SqlPrikaz.ValueToString(os_cislo) + ", " +
                    SqlPrikaz.ValueToString(cis_planu) + ", " +
                    SqlPrikaz.ValueToString(obdobiOd) + ", " +
                    SqlPrikaz.ValueToString(obdobiDo) + ", " +
                    SqlPrikaz.ValueToString(datumVzniku) + ", " +

                    SqlPrikaz.ValueToString(splneno1D) + ", " +
                    SqlPrikaz.ValueToString(aktualizovat1D) + ", " +
                    SqlPrikaz.ValueToString(termin1) + ", " +
                    SqlPrikaz.ValueToString(datum1) + ", " +

                    SqlPrikaz.ValueToString(splneno2D) + ", " +
                    SqlPrikaz.ValueToString(aktualizovat2D) + ", " +
                    SqlPrikaz.ValueToString(termin2) + ", " +
                    SqlPrikaz.ValueToString(datum2) + ", " +
                    SqlPrikaz.ValueToString(splneno3D) + ", " +
                    SqlPrikaz.ValueToString(datum3) + ", " +
                    SqlPrikaz.ValueToString(pocetDnu) + ", " +
                    SqlPrikaz.ValueToString(poznamka) +
                " )";
            // The INSERT column list and VALUES list above must stay in the same order; obdobi_od,
            // obdobi_do and dat_vzniku come in a different order than in the method signature. The
            // result is the number of rows inserted, or -1 with Message set on a database error.
            int result = 0;
            try
            {
                result = SqlPrikaz.ExecuteNonQuery(prikaz);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                result = -1;
            }
            return result;
        }  // InsertPlan

        /// <summary>
        /// Smaže vzdělávací plán
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static int DeletePlan(short original_cis_planu, decimal? os_cislo)
        {
            // A null employee number means the current employee from Globals.OsCislo.
            os_cislo = (os_cislo == null ? Globals.OsCislo : os_cislo);
            // The plan's activities are deleted first and the plan header second, so no activity
            // row is left pointing at a removed plan.
            string prikaz =
                "DELETE FROM sko_ind_plan_telo " +
                "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                "AND cis_planu = " + SqlPrikaz.ValueToString(original_cis_planu);
            string prikaz1 =
                "DELETE FROM sko_ind_plan " +
                "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                "AND cis_planu = " + SqlPrikaz.ValueToString(original_cis_planu);
            // There is no Message parameter, so the caller sees only the count or -1.
            int result = 0;
            try
            {
                // If deleting the activities fails, the result is -1 and the header is left alone.
                // The header delete is outside the try block, so its exceptions reach the caller.
                // On success the count adds both parts: 3 activities plus 1 header gives 4.
                result = SqlPrikaz.ExecuteNonQuery(prikaz);
            }
            catch
            {
                result = -1;
            }
            if (result != -1)
            {
                result += SqlPrikaz.ExecuteNonQuery(prikaz1);
            }
            return result;
        }  // DeletePlan


        // Vrátí true jsou-li data plánu definována platně.
        public static bool IsValidPlanValues(
            short editMode, decimal os_cislo, int? cis_planu,
            DateTime? dat_vzniku, DateTime? obdobi_od, DateTime? obdobi_do, out string ErrorMessage)
        {
            // Checks every rule instead of stopping at the first failure. Each problem adds an
            // indented HTML line under a heading chosen by editMode: 1 means edit, and any other
            // value means a new plan. The message is cleared only when all checks pass.
            bool result = true;
            ErrorMessage =
                (editMode != 1 ?
                    "Nový plán není možné vložit." :
                    "Plán nelze upravit.");
            //
            if (dat_vzniku == null)
            {
                // Creation date, period start and period end are required. Each missing value adds
                // its own line.
                result = false;
                ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Položka 'Datum vzniku' musí být vyplněna";
            }
            if (obdobi_od == null)
            {
                result = false;
                ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Položka 'Období od' musí být vyplněna";
            }
            if (obdobi_do == null)
            {
                result = false;
                ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Položka 'Období do' musí být vyplněna";
            }
            if (obdobi_od != null && obdobi_do != null)
            {
                // Only a start later than the end is rejected; equal dates give a valid one-day
                // period.
                if (obdobi_od > obdobi_do)
                {
                    result = false;
                    ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Položka 'Období od' musí být menší než 'Období do'";
                }
            }
            //
            if (obdobi_od != null)
            {
                // First overlap check: counts the employee's other plans whose period contains the
                // new start date. A null bound on a stored plan counts as open, so a stored plan
                // without dates overlaps everything. Example: an existing plan running January to
                // December and a new start in June gives a count of 1 and an error.
                string prikaz =
                    "SELECT COUNT(*) " +
                    "FROM sko_ind_plan p " +
                    "WHERE p.os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                    "AND ( p.obdobi_od <= " + SqlPrikaz.ValueToString(obdobi_od) + " OR p.obdobi_od IS NULL) " +
                    "AND ( p.obdobi_do >= " + SqlPrikaz.ValueToString(obdobi_od) + " OR p.obdobi_do IS NULL)";
                // When editing, the plan's own number is excluded so the plan does not clash with
                // its stored version. For a new plan cis_planu is null and every plan of the
                // employee is checked.
                if (cis_planu != null)
                {
                    prikaz +=
                        " AND p.cis_planu <> " + SqlPrikaz.ValueToString(cis_planu);
                }
                // The COUNT result falls back to 0 when the scalar call returns nothing.
                int cnt = SqlPrikaz.ExecuteScalarInt32(prikaz, 0);
                if (cnt != 0)
                {
                    result = false;
                    ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Položka 'Období od' zasahuje do období jiného plánu";
                }
            } // if obdobi_od != null
            if (obdobi_do != null)
            {
                // Second overlap check: the same test for the new end date, which catches plans
                // that begin inside the new period and run past its end.
                string prikaz =
                    "SELECT COUNT(*) " +
                    "FROM sko_ind_plan p " +
                    "WHERE p.os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                    "AND ( p.obdobi_od <= " + SqlPrikaz.ValueToString(obdobi_do) + " OR p.obdobi_od IS NULL) " +
                    "AND ( p.obdobi_do >= " + SqlPrikaz.ValueToString(obdobi_do) + " OR p.obdobi_do IS NULL)";
                if (cis_planu != null)
                {
                    prikaz +=
                        " AND p.cis_planu <> " + SqlPrikaz.ValueToString(cis_planu);
                }
                int cnt = SqlPrikaz.ExecuteScalarInt32(prikaz, 0);
                if (cnt != 0)
                {
                    result = false;
                    ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Položka 'Období do' zasahuje do období jiného plánu";
                }
            } // if obdobi_do != null
            if (obdobi_do != null && obdobi_od != null)
            {
                // Third overlap check: counts other plans that start between the new start and
                // end. This finds plans lying wholly inside the new period, which the first two
                // checks miss, for example an existing March to April plan inside a new January to
                // December one. A stored plan with a null start always counts.
                string prikaz =
                    "SELECT COUNT(*) " +
                    "FROM sko_ind_plan p " +
                     "WHERE p.os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                     "AND ( p.obdobi_od >= " + SqlPrikaz.ValueToString(obdobi_od) + " OR p.obdobi_od IS NULL) " +
                     "AND ( p.obdobi_od <= " + SqlPrikaz.ValueToString(obdobi_do) + " OR p.obdobi_od IS NULL)";
                if (cis_planu != null)
                {
                    prikaz +=
                        " AND p.cis_planu <> " + SqlPrikaz.ValueToString(cis_planu);
                }
                int cnt = SqlPrikaz.ExecuteScalarInt32(prikaz, 0);
                if (cnt != 0)
                {
                    result = false;
                    ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Období zasahuje do období jiného plánu";
                }
            } // if obdobi_do != null && obdobi_od != null
            // příhrady
            if (os_cislo == Globals.OsCisloAktUser)
            {
                // A plan whose employee number equals the logged-in user's own number
                // (Globals.OsCisloAktUser) is always refused, even when every other check passes.
                result = false;
                ErrorMessage += "<br />&nbsp;&nbsp;&nbsp;- Nemáte právo upravovat plán";
            }
            //
            if (result == true)
            {
                // The message is emptied only on success, so callers can test either the return
                // value or an empty ErrorMessage.
                ErrorMessage = "";
            }
            return result;
        }  // IsValidPlanValues


        /// <summary>
        /// Vloží aktivity do plánu na základě pozadavků
        /// </summary>
        public static int InsertAktivityFromPozadavky(decimal os_cislo, short cis_planu)
        {
            // The result counts activities actually inserted. Numbers already in the plan, numbers
            // missing from the catalogue and failed inserts add nothing. The Hashtable below maps
            // each activity number to its deadline, or null; each number is stored only once.
            int result = 0;
            // sestavit výčet vzděl. aktivit na základě požadavků
            Hashtable htbl = new Hashtable();
            short cisloPom;
            string pomText1, pomText2;
            // Position-based requirements are collected only when the employee has an employment
            // relation valid today. The relation's pov_funkce leads to the job position id in
            // prac_mist.
            if (AlriDor.Funkce.Prac_pom.Platny_Pomer(os_cislo, DateTime.Now.Date, out cisloPom, out pomText1, out pomText2))
            {
                int? os_cislo_pp = SqlPrikaz.ExecuteScalarInt32(
                   "SELECT m.id_pracmist FROM prac_pom p, prac_mist m WHERE os_cislo = " + os_cislo.ToString() + " AND cislo_pom = " + cisloPom.ToString() + " AND m.cis_pracmist = p.pov_funkce");
                // A null id means no job position was found, and only personal requirements are
                // used.
                if (os_cislo_pp != null)
                {   // nalezena funkce
                    PracMisto pm = new PracMisto((int)os_cislo_pp, DateTime.Now.Date);
                    // Attributes whose dddw starts with "dddw_osvedc" are treated as certificate
                    // attributes. This reader is not in a using block, so the finally clause
                    // disposes it.
                    IDataReader rd1 = SqlPrikaz.ExecuteReader("SELECT cis_atributu FROM atributy WHERE dddw LIKE 'dddw_osvedc%'");
                    try
                    {
                        while (rd1.Read())
                        {   // vybrat atributy
                            int cis_atributu = rd1.GetInt32(0, 0);
                            // For each certificate attribute, every value the position holds on
                            // the date used for PracMisto, trimmed, is added as a required
                            // activity with no deadline yet.
                            foreach (DataRow dr1 in pm.Atributy().Select("cislo = " + cis_atributu.ToString()))
                            {
                                string ce = dr1["hodnota"].ToString().Trim();
                                if (!htbl.Contains(ce))
                                {
                                    htbl.Add(ce, null);
                                }
                            }  // foreach  v atributech
                        }  // while rd1.Read 
                        rd1.Close();
                    }
                    finally
                    {
                        if (rd1 != null) rd1.Dispose();
                    }
                }   // if os_cislo != null
            }
            // + pozadavky vzLamy
            using (IDataReader rd = SqlPrikaz.ExecuteReader(
                  "SELECT c_skol, termin FROM pozadav_funk WHERE os_cislo = " + os_cislo.ToString() + " AND (datum_od IS NULL OR datum_od <= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + ") AND (datum_do IS NULL OR datum_do >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + ")"))
            {
                {
                    // Personal requirements from pozadav_funk whose validity covers today; null
                    // bounds count as open.
                    while (rd.Read())
                    {
                        string skol = rd.GetString("c_skol", null, true);
                        DateTime? termin = rd.GetDateTime("termin");
                        if (skol != null)
                        {
                            // A new number is stored with its deadline. For a number already
                            // present, a non-null deadline replaces the stored value and a null
                            // one never erases it; when several rows carry deadlines, the last row
                            // read wins.
                            if (!htbl.Contains(skol))
                            {
                                htbl.Add(skol, termin);
                            }
                            else
                            {
                                if (termin != null)
                                {
                                    htbl[skol] = termin;
                                }
                            }
                        }
                    }
                    rd.Close();
                }
            }
            // existující aktivity v IP
            List<string> older = new List<string>();
            using (IDataReader rd = SqlPrikaz.ExecuteReader("SELECT cis_osve FROM sko_ind_plan_telo WHERE os_cislo = " + os_cislo.ToString() + " AND cis_planu = " + cis_planu.ToString()))
            {
                {
                    // Activities already in the plan are collected so they are not inserted again.
                    // Null numbers are ignored.
                    while (rd.Read())
                    {
                        string skol = rd.GetString("cis_osve", null, true);
                        if (!older.Contains(skol))
                        {
                            if (skol != null)
                            {
                                older.Add(skol);
                            }
                        }
                    }
                    rd.Close();
                }
            }
            //
            DateTime? datObdobiDo = null;
            // The plan end date is read only when there is something to insert. It becomes the
            // deadline for every activity that has none.
            if (htbl.Count != 0)
            {   // nektrere aktivity presouvane podle terminu
                datObdobiDo =
                    SqlPrikaz.ExecuteScalarDateTime(
                        "select obdobi_do from sko_ind_plan where os_cislo = " + os_cislo.ToString() +
                                            " and cis_planu = " + cis_planu.ToString());
            }
            //
            foreach (DictionaryEntry de in htbl)
            {   // vsechny
                string cis_osve = de.Key.ToString();
                // Hashtable enumeration order is unspecified, so activities may be inserted in any
                // order. Numbers not found in the catalogue are skipped.
                using (IDataReader rd = SqlPrikaz.ExecuteReader("SELECT souvisl_ind_plan, dny_trvani FROM sko_cisl WHERE cislo = " + SqlPrikaz.ValueToString((string)cis_osve)))
                {
                    if (rd.Read())
                    {   // cis. osvedceni v katalogu
                        short? souvisl_ind_plan = rd.GetInt16("souvisl_ind_plan");
                        short? dny_trvani = rd.GetInt16("dny_trvani");
                        // Only catalogue entries with souvisl_ind_plan greater than 0 go into the
                        // plan. A null value compares as false and is skipped.
                        if (souvisl_ind_plan > 0)
                        {   // zna. se vklada do plánu
                            if (!older.Contains(cis_osve))
                            {   // vlozi se do planu
                                string Message = "";
                                // The catalogue's dny_trvani becomes the required days of the new
                                // activity. InsertAktivity returns 1 for one inserted row; -1 or
                                // any other result counts as 0, and its Message is discarded.
                                result +=
                                    (InsertAktivity(
                                        os_cislo,
                                        cis_planu,
                                        cis_osve,
                                       (((DateTime?)htbl[cis_osve]) == null ?
                                            datObdobiDo : (DateTime?)htbl[cis_osve]),
                                        dny_trvani,
                                        null,
                                        ref Message) == 1 ?
                                        1 : 0);
                            }
                        }
                    }
                    rd.Close();
                }
            }
            return result;
        }  // InsertAktivityFromPozadavky



        /// <summary>
        /// Vloží aktivitu do plánu
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static int InsertAktivity(
            decimal? os_cislo, short cis_planu, string cis_osve,
            DateTime? termin, short? dny_pozad, string poznamka, ref string Message)
        {
            // A null Message becomes an empty string; any existing text is kept. Every error path
            // below overwrites it.
            Message = (Message == null ? "" : Message);
            try
            {
                // InputChecker.Text gets a length argument of 10 for the activity number. Any
                // exception from either check is returned through Message with -1 before the
                // database is touched.
                cis_osve = InputChecker.Text(cis_osve, 10, "Číslo vzdělávací aktivity");
                poznamka = InputChecker.Text(poznamka, "Poznámka");
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return -1;
            }
            //
            poznamka = (poznamka == null ? null : (poznamka.Trim() == "" ? null : poznamka.Trim()));
            // The number and note are trimmed and blank values become null. The duplicate check
            // and the INSERT therefore use the trimmed number.
            cis_osve = (cis_osve == null ? null : (cis_osve.Trim() == "" ? null : cis_osve.Trim()));
            // A null employee number means the current employee from Globals.OsCislo.
            os_cislo = (os_cislo == null ? Globals.OsCislo : os_cislo);
            //
            if (SqlPrikaz.ExecuteScalarInt32(
                    "SELECT COUNT(*) FROM sko_ind_plan_telo " +
                    "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                    "AND cis_planu = " + SqlPrikaz.ValueToString(cis_planu) + " " +
                    "AND cis_osve = " + SqlPrikaz.ValueToString(cis_osve), 0
                ) != 0)
            {
                // The same activity number may appear only once in a plan. A second insert is
                // rejected with this message and -1, and no row is written.
                Message =
                    "Zadaná vzdělávací aktivita " + cis_osve + " se již jednou v seznamu nachází.";
                return -1;
            }
            //
            string prikaz =
                "INSERT INTO sko_ind_plan_telo (" +
                     "os_cislo, cis_planu, cis_osve, termin, dny_pozad, splneno, poznamka " +
                ") VALUES ( " +
                    SqlPrikaz.ValueToString(os_cislo) + ", " +
                    SqlPrikaz.ValueToString(cis_planu) + ", " +
                    SqlPrikaz.ValueToString(cis_osve) + ", " +
                    SqlPrikaz.ValueToString(termin) + ", " +
                    SqlPrikaz.ValueToString(dny_pozad) + ", " +
                    SqlPrikaz.ValueToString("a") + ", " +
                    SqlPrikaz.ValueToString(poznamka) +
                " )";
            // splneno is always written as "a", so Aktivity evaluates every new activity
            // automatically from training records. The result is the number of rows inserted, or
            // -1 with Message set on a database error.
            int result = 0;
            try
            {
                result = SqlPrikaz.ExecuteNonQuery(prikaz);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                result = -1;
            }
            return result;
        }  // InsertAktivity


        /// <summary>
        /// Update aktivity plánu
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static int UpdateAktivity(
            string cis_osve, string termin, short? dny_pozad, string poznamka,
            string original_cis_osve, decimal? os_cislo, int cis_planu, ref string Message)
        {
            // A null Message becomes an empty string; any existing text is kept. Every error path
            // below overwrites it.
            Message = (Message == null ? "" : Message);
            try
            {
                // Same checks as InsertAktivity: the activity number gets a length argument of 10
                // and the note is checked as text.
                cis_osve = InputChecker.Text(cis_osve, 10, "Číslo vzdělávací aktivity");
                poznamka = InputChecker.Text(poznamka, "Poznámka");
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return -1;
            }
            //
            os_cislo = (os_cislo == null ? Globals.OsCislo : os_cislo);
            cis_osve = (cis_osve == null ? null : (cis_osve.Trim() == "" ? null : cis_osve.Trim()));
            // Both the new and the original number are trimmed so that the change test and the
            // WHERE key below compare like with like.
            original_cis_osve = (original_cis_osve == null ? null : (original_cis_osve.Trim() == "" ? null : original_cis_osve.Trim()));
            // An empty or null deadline becomes null. Other text goes to Convert.ToDateTime, which
            // uses the current culture and throws on text it cannot parse, outside any try block.
            DateTime? t =
                (termin == "" || termin == null ? (DateTime?)null : Convert.ToDateTime(termin));
            poznamka = (poznamka == null ? null : (poznamka.Trim() == "" ? null : poznamka.Trim()));
            //
            if ((cis_osve != original_cis_osve) &&
                SqlPrikaz.ExecuteScalarInt32(
                    "SELECT COUNT(*) FROM sko_ind_plan_telo " +
                    "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                    "AND cis_planu = " + SqlPrikaz.ValueToString(cis_planu) + " " +
                    "AND cis_osve = " + SqlPrikaz.ValueToString(cis_osve), 0
                ) != 0)
            {
                // The duplicate check runs only when the number changes; keeping the same number
                // would otherwise find the row being edited. Renaming to a number already in the
                // plan is rejected with -1.
                Message =
                    "Zadaná vzdělávací aktivita " + cis_osve + " se již jednou v seznamu nachází.";
                return -1;
            }
            //
            string prikaz =
                "UPDATE sko_ind_plan_telo SET " +
                     "cis_osve = " + SqlPrikaz.ValueToString(cis_osve) + ", " +
                     "termin = " + SqlPrikaz.ValueToString(t) + ", " +
                     "dny_pozad = " + SqlPrikaz.ValueToString(dny_pozad) + ", " +
                     "poznamka = " + SqlPrikaz.ValueToString(poznamka) + " " +
                "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                "AND cis_planu = " + SqlPrikaz.ValueToString(cis_planu) + " " +
                "AND cis_osve = " + SqlPrikaz.ValueToString(original_cis_osve);
            // The row is found by its original number, and SET may give it a new one. splneno is
            // not changed. The result is the number of rows updated, or -1 with Message set.
            int result = 0;
            try
            {
                result = SqlPrikaz.ExecuteNonQuery(prikaz);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                result = -1;
            }
            return result;
        }  // UpdateAktivity


        /// <summary>
        /// Smaže aktivitu z plánu
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static int DeleteAktivity(
            decimal? os_cislo, int cis_planu, string original_cis_osve, ref string Message)
        {
            Message = (Message == null ? "" : Message);
            // A null employee number means the current employee from Globals.OsCislo.
            os_cislo = (os_cislo == null ? Globals.OsCislo : os_cislo);
            // The key is trimmed like the stored numbers; a blank value becomes null.
            original_cis_osve = (original_cis_osve == null ? null : (original_cis_osve.Trim() == "" ? null : original_cis_osve.Trim()));
            //
            string prikaz =
                "DELETE FROM sko_ind_plan_telo " +
                "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                "AND cis_planu = " + SqlPrikaz.ValueToString(cis_planu) + " " +
                "AND cis_osve = " + SqlPrikaz.ValueToString(original_cis_osve);
            // The result is the number of rows deleted, 0 when nothing matched, or -1 with Message
            // set on a database error.
            int result = 0;
            try
            {
                result = SqlPrikaz.ExecuteNonQuery(prikaz);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                result = -1;
            }
            return result;
        }  // DeleteAktivita


        /// <summary>
        /// Vratí výčet aktivit zadaného plánu
        /// </summary>
        /// <param name="cisloPlanu">Číslo plánu</param>
        /// <returns>Data jako DataTable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Aktivity(int cisloPlanu)
        {
            // The public overload always works on the current employee from Globals.OsCislo.
            return Aktivity(Globals.OsCislo, cisloPlanu);
        } // aktivity


        /// <summary>
        /// Lists the current employee's training records for one activity inside the plan period;
        /// these are the records that automatic evaluation in Aktivity sums. The schema is built
        /// before any check, so an empty activity number still returns an empty table with all
        /// columns for bound controls.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SplneneSkolAkce(int cisloPlanu, string cisloOsve)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo", typeof(int));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("lektor", typeof(string));
            dt.Columns.Add("osv_cislo", typeof(string));
            dt.Columns.Add("osv_nazev", typeof(string));
            dt.Columns.Add("celkem_dnu", typeof(decimal));
            dt.Columns.Add("naklady", typeof(decimal));
            //
            if (string.IsNullOrEmpty(cisloOsve))
            {
                return dt;
            }
            cisloOsve = cisloOsve.Trim();
            DateTime datOd, datDo;
            // The same period bounds as in Aktivity: a null start or end becomes an open bound,
            // and a missing plan gives a MinValue range.
            TrvaniPlanu(Globals.OsCislo, cisloPlanu, out datOd, out datDo);

            string prikaz = "SELECT s.p_cislo, s.datum, s.naklady, l.lektor, c.text_osve, s.skoleni, s.celkem_dnu " +
                "FROM sko_sezn s " +
                "LEFT OUTER JOIN lektori l ON l.cislo_lek = s.lektor " +
                "LEFT OUTER JOIN sko_cisl c ON c.cislo = s.cis_osve " +
                "WHERE s.os_cislo = @os_cislo AND s.cis_osve = @cis_osve AND (s.datum BETWEEN @datum_od AND @datum_do)" +
                "ORDER BY s.datum DESC";

            // All four values go in as parameters. Unlike Aktivity, this query does not require a
            // matching row in akce_zahl.
            ParametryPrikazu pp = new ParametryPrikazu()
                        {
                            new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCislo),
                            new VelmeZo("cis_osve", DbType.String, cisloOsve),
                            new VelmeZo("datum_od", DbType.DateTime, datOd),
                            new VelmeZo("datum_do", DbType.DateTime, datDo)
                        };
            using (var rd = SqlPrikaz.ExecuteReader(prikaz, ref pp))
            {
                while (rd.Read())
                {
                    DataRow row = dt.NewRow();
                    // The record key p_cislo is exposed as "cislo". A null cost becomes zero
                    // rather than DBNull.
                    int p_cislo = rd.GetInt32("p_cislo", 0);
                    row["cislo"] = p_cislo;
                    row["datum"] = rd.GetDbDateTime("datum");
                    row["naklady"] = rd.GetDecimal("naklady", decimal.Zero);
                    row["nazev"] = rd.GetDbStringPreklad("skoleni", true);
                    row["celkem_dnu"] = rd.GetDbDecimal("celkem_dnu");
                    row["lektor"] = rd.GetDbString("lektor", true);
                    // The activity number comes from the trimmed argument, not from the row.
                    row["osv_cislo"] = cisloOsve;
                    row["osv_nazev"] = rd.GetDbStringPreklad("text_osve", true);
                    dt.Rows.Add(row);
                }
                rd.Close();
            } // using
            return dt;
        } //splnene skol akce


        /// <summary>
        /// Lists plans of all employees, keeping only those the current user may see under
        /// Globals.RadkovePrava. When jenAktualni is true, only plans whose period contains today
        /// are kept, with null bounds counted as open. Each plan's required and actual days are
        /// summed over its activities from Aktivity.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable IndividualniPlanySeznam(bool jenAktualni)
        {
            string prikaz = "select a.os_cislo,a.titul,a.jmeno,a.prijmeni,b.cis_planu, b.obdobi_od, b.obdobi_do from pracovnici a, sko_ind_plan b " +
                "where b.os_cislo = a.os_cislo";
            if (jenAktualni)
            {
                prikaz += " and (b.obdobi_od <= " + SqlPrikaz.DateTimeToString(DateTime.Today) + " or b.obdobi_od is null)";
                prikaz += " and (b.obdobi_do >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + " or b.obdobi_do is null)";
            }
            prikaz += " order by a.os_cislo, b.cis_planu";
            DataTable dtbl = new DataTable("ind_plan_sest");
            dtbl.Columns.Add("os_cislo", typeof(decimal));
            dtbl.Columns.Add("zamestnanec", typeof(string));
            dtbl.Columns.Add("cis_planu", typeof(short));
            dtbl.Columns.Add("obdobi_od", typeof(DateTime));
            dtbl.Columns.Add("obdobi_do", typeof(DateTime));
            dtbl.Columns.Add("dny_pozad", typeof(short));
            dtbl.Columns.Add("dny_skute", typeof(decimal));
            //
            RadkovePrava rp = Globals.RadkovePrava;
            // Row rights are checked in code after each row is read, so the query still returns
            // plans the user cannot see.
            using (var rd = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rd.Read())
                {
                    decimal os_cislo = rd.GetDecimal(0, decimal.Zero);
                    if (rp.OsCislo(os_cislo))
                    {
                        // Rows.Add() puts an empty row in the table at once; its cells are filled
                        // in afterwards.
                        DataRow dr = dtbl.Rows.Add();
                        dr["os_cislo"] = os_cislo;
                        dr["zamestnanec"] = Pracovnik.CeleJmeno(os_cislo);
                        short cis_planu = rd.GetInt16("cis_planu", 0);
                        dr["cis_planu"] = cis_planu;
                        dr["obdobi_od"] = rd.GetDbDateTime("obdobi_od");
                        dr["obdobi_do"] = rd.GetDbDateTime("obdobi_do");
                        short dny_pozad = 0;
                        decimal dny_skute = 0;
                        // Aktivity runs once per listed plan, and for each activity it runs its
                        // own extra queries. In automatic mode dny_trvani holds attended days, so
                        // dny_skute reflects actual attendance.
                        foreach (DataRow row in Aktivity(os_cislo, cis_planu).Rows)
                        {
                            // These unboxing casts match the short and decimal column types
                            // declared in Aktivity. A type change there would make them throw
                            // InvalidCastException.
                            dny_pozad += (short)row["dny_pozad"];
                            dny_skute += (decimal)row["dny_trvani"];
                        }
                        dr["dny_pozad"] = dny_pozad;
                        dr["dny_skute"] = dny_skute;
                    }
                }
                rd.Close();
            }
            return dtbl;
        }  // IndPlanySestavy


        /// <summary>
        /// Lists company-wide plans. When jenAktualni is true, the filter tests against
        /// Globals.AktObdobi, not today's date.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable FiremniPlany(bool jenAktualni)
        {
            // "WHERE 1 = 1" lets the optional conditions start with AND whether or not any are
            // appended.
            string prikaz = "SELECT p.kod_planu, p.nazev_planu, p.datum_od, p.datum_do, p.stav, p.id_hz_akce_plan " +
                "FROM sko_fir_plany p " +
                "WHERE 1 = 1";
            if (jenAktualni)
            {
                prikaz += " AND (p.datum_od <= " + SqlPrikaz.DateTimeToString(Globals.AktObdobi) + " OR p.datum_od IS NULL)";
                prikaz += " AND (p.datum_do >= " + SqlPrikaz.DateTimeToString(Globals.AktObdobi) + " OR p.datum_do IS NULL)";
            }
            prikaz += " ORDER BY p.datum_od DESC, p.kod_planu DESC";
            DataTable dtbl = new DataTable("ind_plan_souhrn");
            dtbl.Columns.Add("kod_planu", typeof(string));
            dtbl.Columns.Add("nazev_planu", typeof(string));
            dtbl.Columns.Add("datum_od", typeof(DateTime));
            dtbl.Columns.Add("datum_do", typeof(DateTime));
            dtbl.Columns.Add("stav", typeof(string));
            // The result column is named ind_hz_akce_plan, although the source column is
            // id_hz_akce_plan; consumers must use the result name.
            dtbl.Columns.Add("ind_hz_akce_plan", typeof(int));
            using (var rd = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rd.Read())
                {
                    DataRow dr = dtbl.Rows.Add();
                    dr["kod_planu"] = rd.GetDbString("kod_planu", true);
                    dr["nazev_planu"] = rd.GetDbString("nazev_planu", true);
                    dr["datum_od"] = rd.GetDbDateTime("datum_od");
                    dr["datum_do"] = rd.GetDbDateTime("datum_do");
                    dr["stav"] = rd.GetDbString("stav", true);
                    dr["ind_hz_akce_plan"] = rd.GetDbInt32("id_hz_akce_plan");
                }
                rd.Close();
            }
            return dtbl;
        }  // FiremniPlany


        /// <summary>
        /// Lists every activity row tied to the company plan kod_planu across all employees. When
        /// jenPrimi is null, visibility uses the default RadkovePrava check; otherwise it uses the
        /// overload that takes the flag.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SouhrnPlanu(string kod_planu, bool? jenPrimi)
        {
            // The inner join to pracovnici drops activities of employee numbers with no employee
            // row. The outer joins keep activities without a catalogue entry, fund or planned
            // action.
            string prikazVnoreny =
            "SELECT z.kmen_str, p.os_cislo, z.prijmeni, z.jmeno, s.cislo, s.text_osve, " +
                    "p.termin, p.zdroj, p.potlaceno, p.predpl_naklady, f.cislo_fondu, a.cislo_akce, a.dat_od, p.poznamka " +
                "FROM sko_ind_plan_telo p INNER JOIN pracovnici z ON z.os_cislo = p.os_cislo " +
                "LEFT OUTER JOIN sko_cisl s ON s.cislo = p.cis_osve " +
                "LEFT OUTER JOIN sko_fondy f ON f.id_fondu = p.id_fondu " +
                "LEFT OUTER JOIN akce_zahl a ON a.p_cislo = p.p_cislo_plan " +
                "WHERE p.kod_planu = " + SqlPrikaz.ValueToString(kod_planu);
            string prikaz = prikazVnoreny + " ORDER BY p.os_cislo, s.cislo";

            DataTable dtbl = new DataTable("ind_plan_souhrn");
            dtbl.Columns.Add("kmen_str", typeof(string));
            dtbl.Columns.Add("os_cislo", typeof(decimal));
            dtbl.Columns.Add("zamestnanec", typeof(string));
            dtbl.Columns.Add("osvedceni", typeof(string));
            dtbl.Columns.Add("termin", typeof(DateTime));
            dtbl.Columns.Add("zdroj", typeof(string));
            dtbl.Columns.Add("potlaceno", typeof(bool));
            dtbl.Columns.Add("predpl_naklady", typeof(decimal));
            dtbl.Columns.Add("cislo_fondu", typeof(string));
            dtbl.Columns.Add("cislo_akce", typeof(string));
            dtbl.Columns.Add("dat_od", typeof(DateTime));
            dtbl.Columns.Add("poznamka", typeof(string));
            //
            using (var rd = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rd.Read())
                {
                    decimal os_cislo = rd.GetDecimal("os_cislo", decimal.Zero);
                    if (jenPrimi == null ? Globals.RadkovePrava.OsCislo(os_cislo) : Globals.RadkovePrava.OsCislo(os_cislo, (bool)jenPrimi))
                    {
                        DataRow dr = dtbl.Rows.Add();
                        dr["kmen_str"] = rd.GetDbString("kmen_str", true);
                        dr["os_cislo"] = os_cislo;
                        dr["zamestnanec"] = rd.GetString("prijmeni", "", true) + " " + rd.GetString("jmeno", "", true);
                        // When there is no catalogue entry, both parts are empty and the text is
                        // just " - ".
                        dr["osvedceni"] = rd.GetString("cislo", "", true) + " - " + rd.GetStringPreklad("text_osve", "", true);
                        dr["termin"] = rd.GetDbDateTime("termin");
                        dr["zdroj"] = ZdrojNazev(rd.GetString("zdroj", null, true));
                        // Any potlaceno value above 0 counts as suppressed. Suppressed rows show
                        // zero planned costs whatever is stored.
                        bool potlaceno = rd.GetInt16("potlaceno", 0) > 0;
                        dr["potlaceno"] = potlaceno;
                        dr["predpl_naklady"] = (potlaceno ? 0 : rd.GetDecimal("predpl_naklady", decimal.Zero));
                        dr["cislo_fondu"] = rd.GetString("cislo_fondu", "", true);
                        dr["cislo_akce"] = rd.GetDbInt32("cislo_akce");
                        dr["dat_od"] = rd.GetDbDateTime("dat_od");
                        dr["poznamka"] = rd.GetString("poznamka", "", true);
                    }
                }
                rd.Close();
            }
            return dtbl;
        }  // SouhrnPlanu

        // 27.9.2023
        public static string ZdrojNazev(string zdroj)
        {
            // Turns a source code into a label: "p", "h" and "o" each have their own text. Any
            // other value, including null, falls through to the manual-entry text. Each bracketed
            // text is passed through the ZmenaTextu extension before it is returned.
            if (zdroj == "p")
            {
                return "[%Pracovní místo%]".ZmenaTextu();
            }
            else if (zdroj == "h")
            {
                return "[%Hodnocení%]".ZmenaTextu();
            }
            else if (zdroj == "o")
            {
                return "[%Osobní požadavek%]".ZmenaTextu();
            }
            return "[%Ruční vstup%]".ZmenaTextu();
        }

    }  // class IndividualniPlan
}  // namespace Vzdelavani
