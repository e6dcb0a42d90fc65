/*
 * Reads and writes an employee's monthly time records per project and task, and looks up which
 * projects and tasks are valid in a given month. Retrieve merges two record sources into a
 * day-by-day grid with one row per project, task, code and record kind, then totals each row. Save
 * and the Delete overloads write back to dch_casy, replacing or removing only records whose
 * operace is not 'w'. The lookup methods limit projects and tasks to those whose validity interval
 * overlaps the month. Except in the task-less variant's project list, they add the country and
 * company condition from PodminkaProStatAPodnik.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Dochazka
{
    public class dch_poriz_ukolu
    {
        /// <summary>
        /// Evaluated once when the type is initialized and true for two customer codes. When set,
        /// Retrieve accepts records without a task and groups them by project only, and Projekty
        /// lists entries from stred instead of v_proj_ulohy.
        /// </summary>
        public static readonly bool variantaBeltarixbezUkolu = Zakaznik.IsCurrent("RENLABEX_CZ") || Zakaznik.IsCurrent("LST");
        public static DataTable Retrieve(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // Every date in the queries is the month's first or last day, so any day of the month
            // passed in gives the same result.
            obdobi = obdobi.PrvniDen();
            var posledni_den = obdobi.PosledniDen();
            DataTable tbl = new DataTable();
            // The id column is declared but never filled; the rows are matched through projekt,
            // ukol, kod and indik instead.
            tbl.Columns.Add("id", typeof(int));
            tbl.Columns.Add("indik", typeof(string));
            tbl.Columns.Add("projekt", typeof(string));
            tbl.Columns.Add("ukol", typeof(string));
            tbl.Columns.Add("kod", typeof(int));
            tbl.Columns.Add("kod_nazev", typeof(string));
            // Columns d1 to d31 hold one time string per calendar day; months shorter than 31 days
            // leave the extra columns empty.
            for (int i = 1; i <= 31; i++)
            {
                tbl.Columns.Add("d" + i.ToString(), typeof(string));
            }
            tbl.Columns.Add("suma", typeof(string));
            tbl.Columns.Add("suma_min", typeof(int));
            // The first branch reads 'w' records from the view v_dch_casy and tags them 0; the
            // second reads every other operace from dch_casy and tags them 1. Both need a
            // non-empty doba and a code that matches a vyr_kod in dch_kody.
            string sql = "select A.cas, A.c_pole1, A.c_pole2, A.doba, A.kod, B.nazev, A.n_pole1, A.operace, 0 from v_dch_casy A, dch_kody B "
                                    + " where A.os_cislo=" + SqlPrikaz.ValueToString(os_cislo)
                                    + " and A.cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom)
                                    + " and A.cas between '" + F_DateTime.DateTimeToString17(obdobi) + "' and '" + F_DateTime.DateTimeToString17(posledni_den) + "' and A.doba is not null "
                                    + " and A.doba<>'' "
                                    + " and A.operace='w' and A.kod=B.vyr_kod ";
            sql += " union all ";
            // Ordering by the constant tag column and then n_pole1 places all 'w' rows first.
            // Within each group rows follow the rowIndex that Save stored, which fixes the order
            // in which grid rows are first created.
            sql = sql + " select A.cas, A.c_pole1, A.c_pole2, A.doba, A.kod, B.nazev, A.n_pole1, A.operace, 1 from dch_casy A, dch_kody B "
                                    + " where A.os_cislo=" + SqlPrikaz.ValueToString(os_cislo)
                                    + " and A.cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom)
                                    + " and A.cas between '" + F_DateTime.DateTimeToString17(obdobi) + "' and '" + F_DateTime.DateTimeToString17(posledni_den) + "' and A.doba is not null "
                                    + " and A.doba<>'' "
                                    + " and A.kod=B.vyr_kod "
                                    + " and A.operace<>'w' order by 9,7";
            int id = 0;

            using (var rdr = SqlPrikaz.ExecuteReader(sql))
            {
                while (rdr.Read())
                {
                    DateTime cas = rdr.GetDateTimeFromString17(0, new DateTime());
                    string pole1 = rdr.GetString(1, "").Trim();
                    string pole2 = rdr.GetString(2, "").Trim();
                    string doba = rdr.GetString(3, "").Trim();
                    int kod = rdr.GetInt32(4, 0);
                    // Turns the stored duration string into minutes, and GetCasString below turns
                    // it back, so each day cell gets the same formatting as the suma column.
                    int min = Cas_na_min.Get(doba).Value;

                    string nazev = rdr.GetStringPreklad(5);
                    var indik = rdr.GetString(7, true);
                    // Every operace other than 'w' is folded into "z", so a grid row holds either
                    // view records or editable dch_casy records, never both.
                    if (indik != "w")
                    {
                        indik = "z";
                    }

                    // Records without a duration or a project are skipped. Records without a task
                    // are skipped too, unless the task-less variant is active.
                    if (!string.IsNullOrEmpty(doba) && !string.IsNullOrEmpty(pole1))
                    {
                        if (!string.IsNullOrEmpty(pole2) || variantaBeltarixbezUkolu)
                        {
                            string p = string.Empty;
                            // In the task-less variant the filter leaves out ukol. Records for the
                            // same project, code and kind then share one row, and the row keeps
                            // the ukol of the first record that created it.
                            if (variantaBeltarixbezUkolu)
                            {
                                // Single quotes are doubled because the value is embedded in a
                                // DataTable.Select expression, where a lone quote would end the
                                // string literal.
                                p = "projekt='" + pole1.Replace("'", "''") + "' and kod=" + kod + " and indik='" + indik + "'";
                            }
                            else
                            {
                                p = "projekt='" + pole1.Replace("'", "''") + "' and ukol='" + pole2.Replace("'", "''") + "' and kod=" + kod + " and indik='" + indik + "'";
                            }

                            DataRow[] found = tbl.Select(p);
                            // An existing row gets the day cell assigned, not added to. If two
                            // records of the same key fall on the same day, the one read later
                            // overwrites the earlier.
                            if (found.Length != 0)
                            {
                                found[0]["d" + cas.Day.ToString()] = Funkce.Cas_na_min.GetCasString(min);
                            }
                            else
                            {
                                id++;
                                DataRow r = tbl.Rows.Add();
                                r["projekt"] = pole1;
                                r["ukol"] = pole2;
                                r["kod"] = kod;
                                r["kod_nazev"] = nazev;
                                r["d" + cas.Day.ToString()] = Funkce.Cas_na_min.GetCasString(min);
                                r["indik"] = indik;
                            }
                        }
                    }
                }
            }
            // Reads back the day cells to total each row in minutes. For example, cells "07:30"
            // and "08:00" give 450 + 480 = 930.
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                int sum = 0;
                for (int j = 1; j <= 31; j++)
                {
                    if (tbl.Rows[i]["d" + j.ToString()] != DBNull.Value)
                    {
                        string cas = tbl.Rows[i]["d" + j.ToString()].ToString();
                        // "24:00" is not a valid time of day for Convert.ToDateTime, so a full day
                        // is added directly as 1440 minutes.
                        if (cas == "24:00")
                        {
                            sum = sum + (24 * 60);
                        }
                        else
                        {
                            // Any other cell is parsed as a time of day, and its hour and minute
                            // give the minutes. This relies on GetCasString producing values below
                            // 24 hours.
                            DateTime jhod1 = Convert.ToDateTime(cas);
                            sum = sum + (jhod1.Hour * 60) + jhod1.Minute;
                        }
                    }
                }
                // Rows that total zero keep suma and suma_min as DBNull instead of showing a zero.
                if (sum > 0)
                {
                    tbl.Rows[i]["suma"] = Funkce.Cas_na_min.GetCasString(sum);
                    tbl.Rows[i]["suma_min"] = sum;
                }
            }
            // Eight extra rows with no project, code or day values are appended after the data
            // rows and are not totalled.
            for (int i = 0; i < 8; i++)
            {
                tbl.Rows.Add();
            }
            return tbl;
        }

        /// <summary>
        /// Removes every non-'w' dch_casy record in the month for one project, task and code.
        /// Records with operace 'w' are never touched.
        /// </summary>
        public static void Delete(decimal os_cislo, short cislo_pom, DateTime obdobi, string projekt, string ukol, int kod)
        {
            // cas is compared with parameters built by DateTimeToString17, the same form Retrieve
            // uses when it filters cas by month.
            string sql = "delete from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas<=@posl "
                       + " and cas>=@prvni and c_pole1 = @projekt and c_pole2 = @ukol and operace<>'w' "
                       + " and kod=@kod";

            ParametryPrikazu p = new ParametryPrikazu {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("posl", DbType.String, F_DateTime.DateTimeToString17(obdobi.PosledniDen())),
                new VelmeZo("prvni", DbType.String, F_DateTime.DateTimeToString17(obdobi.PrvniDen())),
                new VelmeZo("projekt", DbType.String, projekt),
                new VelmeZo("ukol", DbType.String, ukol),
                new VelmeZo("kod", DbType.Int16, kod)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, p);
        }

        public static string StatString()
        {
            // Returns "SK" when Zakaznik.IsSR reports true and "CZ" otherwise.
            // PodminkaProStatAPodnik compares this code with the stat column.
            string stat = "CZ";
            if (Zakaznik.IsSR())
            {
                stat = "SK";
            }
            return stat;
        }

        /// <summary>
        /// Only for the BELTARIX customer does this restrict to the employee's country code and
        /// company; otherwise the condition is always true.
        /// </summary>
        public static string PodminkaProStatAPodnik(decimal os_cislo)
        {
            // "1=1" lets callers always append " and " plus the result, whether or not a real
            // restriction applies.
            string podminka = "1=1";
            if (Zakaznik.IsCurrent("BELTARIX"))
            {
                var idPodniku = ViceIco.GetIdPodnikuZamestnance(os_cislo);
                // The country and company condition depends on the employee, so results for the
                // same period can differ between employees.
                podminka = $"stat='{StatString()}' and id_podniku={idPodniku}";
            }
            return podminka;
        }

        public static string PodminkaProStatAPodnik()
        {
            // Uses the employee number from Globals.OsCisloPomer, so every lookup below that calls
            // this overload filters for the current employee.
            return PodminkaProStatAPodnik(Globals.OsCisloPomer.OsCislo);
        }

        /// <summary>
        /// Returns the projects whose validity overlaps the month, as projekt and nazev pairs, with
        /// blanks trimmed.
        /// </summary>
        public static DataTable Projekty(DateTime obdobi)
        {
            obdobi = obdobi.PrvniDen();
            var posledni_den = obdobi.PosledniDen();
            DataTable tbl = new DataTable();
            tbl.Columns.Add("projekt", typeof(string));
            tbl.Columns.Add("nazev", typeof(string));
            string sql = string.Empty;
            // In the task-less variant the list comes from stred and gets no country or company
            // condition. Otherwise distinct projects come from v_proj_ulohy with that condition.
            if (variantaBeltarixbezUkolu)
            {
                // The overlap test keeps an entry if it starts on or before the last day and ends
                // on or after the first day, and a null bound counts as open. An entry valid from
                // the 15th of the month into the next year is therefore included.
                sql = "select str, nazev from stred "
                                                          + " where (plati_od<="
                                                          + SqlPrikaz.ValueToString(posledni_den) + " "
                                                          + " or plati_od is null) "
                                                          + " and (plati_do>=" + SqlPrikaz.ValueToString(obdobi)
                                                          + " or plati_do is null) "
                                                          + " order by str";
            }
            else
            {
                sql = "select distinct projekt, proj_nazev from v_proj_ulohy "
                                                     + " where (plati_od<="
                                                     + SqlPrikaz.ValueToString(posledni_den) + " "
                                                     + " or plati_od is null) "
                                                     + " and (plati_do>=" + SqlPrikaz.ValueToString(obdobi)
                                                     + " or plati_do is null) "
                                                     + " and " + PodminkaProStatAPodnik()
                                                     + " order by projekt";
            }

            using (var rdr = SqlPrikaz.ExecuteReader(sql))
            {
                while (rdr.Read())
                {
                    DataRow r = tbl.Rows.Add();
                    r["projekt"] = rdr.GetString(0, "").Trim();
                    r["nazev"] = rdr.GetString(1, "").Trim();
                }
                if (!rdr.IsClosed) rdr.Close();
            }
            return tbl;
        }

        public static string ProjektCelyNazev(string projekt, DateTime obdobi)
        {
            // An empty or null project returns "" without querying the database.
            if (string.IsNullOrEmpty(projekt))
            {
                return "";
            }
            projekt = projekt.Trim();
            obdobi = obdobi.PrvniDen();
            var posledni_den = obdobi.PosledniDen();
            string sql = "select distinct proj_nazev from v_proj_ulohy "
                                          + " where (plati_od<="
                                          + SqlPrikaz.ValueToString(posledni_den) + " "
                                          + " or plati_od is null) "
                                          + " and (plati_do>=" + SqlPrikaz.ValueToString(obdobi) + " "
                                          + " or plati_do is null) "
                                          + " and projekt=@projekt"
                                          + " and " + PodminkaProStatAPodnik();
            ParametryPrikazu p = new ParametryPrikazu {
                new VelmeZoString("projekt",projekt)
            };
            // If no row matches, ExecuteScalar falls back to string.Empty. The result is then the
            // project code followed by a trailing space, for example "P100 ".
            string nazev = SqlPrikaz.ExecuteScalar<string>(sql, string.Empty, ref p).SafeTrim();
            if (string.IsNullOrEmpty(nazev))
            {
                nazev = "";
            }
            return projekt + " " + nazev;
        }

        public static string ProjektCelyNazev(string projekt)
        {
            // Uses Globals.AktObdobi as the month.
            return ProjektCelyNazev(projekt, Globals.AktObdobi);
        }

        public static string UlohaCelyNazev(string projekt, string uloha, DateTime obdobi)
        {
            // Both project and task must be non-empty; otherwise the method returns "" without a
            // query.
            if (string.IsNullOrEmpty(projekt))
            {
                return "";
            }
            projekt = projekt.Trim();
            if (string.IsNullOrEmpty(uloha))
            {
                return "";
            }
            uloha = uloha.Trim();
            obdobi = obdobi.PrvniDen();
            var posledni_den = obdobi.PosledniDen();
            string sql = "select distinct uloha_nazev from v_proj_ulohy "
                                          + " where (plati_od<="
                                          + SqlPrikaz.ValueToString(posledni_den) + " "
                                          + " or plati_od is null) "
                                          + " and (plati_do>=" + SqlPrikaz.ValueToString(obdobi) + " "
                                          + " or plati_do is null) "
                                          + " and projekt=@projekt"
                                          + " and uloha=@uloha"
                                          + " and " + PodminkaProStatAPodnik();
            ParametryPrikazu p = new ParametryPrikazu {
                new VelmeZoString("projekt",projekt),
                new VelmeZoString("uloha",uloha)
            };
            // Like ProjektCelyNazev, this returns the task code, a space and the name, with an
            // empty name when none matches. Only the task code is in the result, not the project.
            string nazev = SqlPrikaz.ExecuteScalar<string>(sql, string.Empty, ref p).SafeTrim();
            if (string.IsNullOrEmpty(nazev))
            {
                nazev = "";
            }
            return uloha + " " + nazev;
        }

        public static string UlohaCelyNazev(string projekt, string uloha)
        {
            // Uses Globals.AktObdobi as the month.
            return UlohaCelyNazev(projekt, uloha, Globals.AktObdobi);
        }

        public static DataTable Ulohy_pro_projekt(string projekt, DateTime obdobi)
        {
            obdobi = obdobi.PrvniDen();
            var posledni_den = obdobi.PosledniDen();
            // The columns are created before the empty-project check, so callers always get the
            // same schema even when no rows are read.
            DataTable tbl = new DataTable();
            tbl.Columns.Add("uloha", typeof(string));
            tbl.Columns.Add("nazev", typeof(string));
            tbl.Columns.Add("cely_nazev", typeof(string));
            tbl.Columns.Add("plati_od", typeof(DateTime));
            tbl.Columns.Add("plati_do", typeof(DateTime));

            if (string.IsNullOrEmpty(projekt))
            {
                return tbl;
            }

            ParametryPrikazu p = new ParametryPrikazu {
                new VelmeZoString("projekt",projekt)
            };
            // Returns the distinct tasks of one project whose validity overlaps the month, ordered
            // by task code. cely_nazev joins the code and name with a space.
            using (var rdr = SqlPrikaz.ExecuteReader("select distinct uloha, uloha_nazev, plati_od, plati_do "
                                               + " from v_proj_ulohy "
                                               + " where projekt=@projekt "
                                               + " and (plati_od<=" + SqlPrikaz.ValueToString(posledni_den) + " "
                                               + " or plati_od is null) "
                                               + " and (plati_do>=" + SqlPrikaz.ValueToString(obdobi) + " "
                                               + " or plati_do is null)"
                                               + " and " + PodminkaProStatAPodnik()
                                               + " order by uloha", p))
            {
                while (rdr.Read())
                {
                    DataRow r = tbl.Rows.Add();
                    string ulo = rdr.GetString(0, "").Trim();
                    string nazev = rdr.GetString(1, "").Trim();
                    r["uloha"] = ulo;
                    r["nazev"] = nazev;
                    r["cely_nazev"] = ulo + " " + nazev;
                    // GetDbDateTime is used so an open validity bound can reach the DateTime
                    // columns.
                    r["plati_od"] = rdr.GetDbDateTime(2);
                    r["plati_do"] = rdr.GetDbDateTime(3);
                }
                if (!rdr.IsClosed) rdr.Close();
            }
            return tbl;
        }

        public static DataTable Ulohy_pro_projekt(string projekt, DateTime obdobi, bool emptyRow)
        {
            // Always puts one blank row at index 0 ahead of the tasks.
            DataTable dt = Ulohy_pro_projekt(projekt, obdobi);
            DataRow r = dt.NewRow();
            dt.Rows.InsertAt(r, 0);
            return dt;
        }

        public static bool ProjektExist(string projekt, DateTime datum)
        {
            ParametryPrikazu p = new ParametryPrikazu {
                new VelmeZoString("projekt",projekt)
            };
            // True when at least one project or task row of v_proj_ulohy for this project overlaps
            // datum's month and passes the country and company condition.
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from v_proj_ulohy "
                                              + " where projekt=@projekt "
                                              + " and (plati_od<=" + SqlPrikaz.ValueToString(datum.PosledniDen()) + " "
                                              + " or plati_od is null) "
                                              + " and (plati_do>=" + SqlPrikaz.ValueToString(datum.PrvniDen()) + " "
                                              + " or plati_do is null) "
                                              + " and " + PodminkaProStatAPodnik(), 0, ref p) > 0;
        }

        public static bool UkolProProjektExists(string projekt, string ukol, DateTime datum)
        {
            ParametryPrikazu p = new ParametryPrikazu {
                new VelmeZoString("projekt",projekt),
                new VelmeZoString("uloha",ukol)
            };
            // Checks that the task belongs to the project and overlaps the month of datum. Unlike
            // the other existence checks, no PodminkaProStatAPodnik condition is added here.
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from v_proj_ulohy "
                                              + " where projekt=@projekt "
                                              + " and uloha=@uloha"
                                              + " and (plati_od<=" + SqlPrikaz.ValueToString(datum.PosledniDen()) + " "
                                              + " or plati_od is null) "
                                              + " and (plati_do>=" + SqlPrikaz.ValueToString(datum.PrvniDen()) + " "
                                              + " or plati_do is null)", 0, ref p) > 0;
        }

        public static bool UkolProProjektExists(string projekt, string ukol, decimal? hodiny, DateTime datum)
        {
            ParametryPrikazu p = new ParametryPrikazu {
                new VelmeZoString("projekt",projekt),
                new VelmeZoString("uloha",ukol)
            };
            // This overload tests validity on the exact date given rather than over its month, and
            // applies the country and company condition.
            return SqlPrikaz.ExecuteScalar<int>("select count(*) from v_proj_ulohy "
                                              + " where projekt=@projekt "
                                              + " and uloha=@uloha"
                                              + " and (plati_od<=" + SqlPrikaz.ValueToString(datum) + " "
                                              + " or plati_od is null) "
                                              + " and (plati_do>=" + SqlPrikaz.ValueToString(datum) + " "
                                              + " or plati_do is null)" +
                                              " and " + PodminkaProStatAPodnik(), 0, ref p) > 0;
        }

        /// <summary>
        /// Each non-default entry of lst is one day's value for the given project, task and code.
        /// The date part picks the day, and the Minute and Second fields carry the hours and
        /// minutes of the duration.
        /// </summary>
        public static void Save(decimal os_cislo, short cislo_pom, DateTime obdobi, string projekt, string ukol, int kod, ref List<DateTime> lst, int rowIndex)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                // Entries equal to default(DateTime) are skipped, so they leave that day's stored
                // record unchanged.
                if (lst[i] != new DateTime())
                {
                    Dch_Casy.Str_Dch_Casy str = new Dch_Casy.Str_Dch_Casy();
                    str.Os_cislo = os_cislo;
                    str.Cislo_pom = cislo_pom;
                    str.Kod = kod;
                    str.Cas = lst[i].Date;
                    int min;
                    string doba;
                    // Minute 23 with Second 59 is the marker for a full day and is stored as
                    // "24:00", which Retrieve totals as 1440 minutes.
                    if (lst[i].Minute == 23 && lst[i].Second == 59)
                    {
                        doba = "24:00";
                    }
                    else
                    {
                        // The Minute field counts as hours and the Second field as minutes. For
                        // example, Minute 7 and Second 30 give 7*60 + 30 = 450 minutes for GetCas
                        // to format.
                        min = (lst[i].Minute * 60) + lst[i].Second;
                        doba = Funkce.Cas_na_min.GetCas(min);
                    }
                    str.Doba = doba;
                    str.C_pole1 = projekt;
                    str.C_pole2 = ukol;
                    // rowIndex goes into n_pole1, which Retrieve orders by, so grid rows come back
                    // in the order they were saved.
                    str.N_pole1 = rowIndex;
                    str.Operace = "r";
                    // The day's existing non-'w' record for the same key is deleted before the
                    // insert, so saving again replaces that day's value instead of adding a second
                    // record.
                    string sql = "delete from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and kod=@kod "
                               + " and c_pole1=@projekt and c_pole2=@ukol and cas=@cas and operace<> 'w' ";
                    ParametryPrikazu p = new ParametryPrikazu();
                    p.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo));
                    p.Add(new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom));
                    p.Add(new VelmeZo("kod", System.Data.DbType.Int16, kod));
                    p.Add(new VelmeZo("projekt", System.Data.DbType.String, projekt));
                    p.Add(new VelmeZo("ukol", System.Data.DbType.String, ukol));
                    p.Add(new VelmeZo("cas", System.Data.DbType.String, F_DateTime.DateTimeToString17(str.Cas)));
                    SqlPrikaz.ExecuteNonQuery(sql, true, p);
                    Dch_Casy.DbInsert(str, true, true);
                }
            }
        }

        public static void Delete(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            // Removes the employee's records for the whole month through Dch_Casy.DbDelete. Unlike
            // the overload above, there is no project, task or code filter.
            Dch_Casy.DbDelete(os_cislo, cislo_pom, obdobi.PrvniDen(), obdobi.PosledniDen(), false);
        }
    }
}
