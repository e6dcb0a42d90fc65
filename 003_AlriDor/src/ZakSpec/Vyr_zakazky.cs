/*
 * Static helpers around the vyr_zakazky project table. They read a user's default project and
 * favourite-project list from stored settings, and test whether a project code exists or is valid
 * on a date. They also build DataTables of projects or people for a period. Validity everywhere is
 * an overlap test: plati_od must not be after the period end and plati_do not before its start,
 * with NULL meaning open-ended. Manager lists are unrestricted when right 221 is granted.
 * Otherwise they are limited to projects where the given person holds a role column or has time
 * records in that month.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.Extensions;
using AlriDor.Data;


namespace AlriDor.ZakSpec
{
    [AuthorAttribute("XY", "2014-05-20")]
    public class Vyr_zakazky
    {

        /// <summary>
        /// Default project of the logged-in user, read as stored with no validity check;
        /// ImplicitniPlatnyProjekt adds the date check and trimming.
        /// </summary>
        public static string ImplicitniProjekt()
        {
            return ObjSetting.LoadValue(Globals.OsCislo, "vyr_zakazky", "impl_projekt");
        }


        /// <summary>
        /// seznam "oblíbených" projektů pro časové výkazy daného uživatele, vrací List(of string)
        /// </summary>
        /// <returns></returns>
        public static List<string> OblibeneProjekty()
        {
            List<string> loc_list = new List<string>();
            // The session key starts with the user number, so each user has a separate cache. Once
            // the variable is set, later calls return it without re-reading settings, so changes
            // to the stored favourites are not seen until the session variable is replaced.
            object loc_glob_list = SessionInfo.GetVariable(Globals.OsCislo.ToString() + "vyr_zakazky_obl_projekt");
            if (loc_glob_list == null)
            {
                loc_list = ObjSetting.GetItemsFromBlobValue(Globals.OsCislo, "vyr_zakazky", "obl_projekt");
                SessionInfo.SetVariable(Globals.OsCislo.ToString() + "vyr_zakazky_obl_projekt", loc_list);
            }
            else
            {
                loc_list = (List<string>)loc_glob_list;
            }
            return loc_list;
        }


        /// <summary>
        /// Passes cele_obdobi false, so start and end both equal obdobi and only projects valid on
        /// that single day are returned; no month rounding happens here.
        /// </summary>
        public static DataTable GetProjekty(System.DateTime obdobi, bool jen_vybrane)
        {
            return GetProjekty(obdobi, jen_vybrane, false);
        }

        /// <summary>
        /// vrací datovou tabulku s výčtem projektů v daném měsíci (zadané datum se zaokrouhlí na začátek měsíce)
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="cele_obdobi">pokud je true, tak obdobi je zacatek mesice a stanovi se konec daneho mesice</param>
        /// <returns></returns>
        public static DataTable GetProjekty(System.DateTime obdobi, bool jen_vybrane, bool cele_obdobi)
        {

            System.DateTime loc_projekt_od = obdobi;
            System.DateTime loc_projekt_do = loc_projekt_od;
            // Only in this branch is the start moved to day 1 of the month and the end taken from
            // PosledniDen of obdobi. Otherwise a call for day 15 queries just day 15.
            if (cele_obdobi)
            {
                loc_projekt_od = new System.DateTime(obdobi.Year, obdobi.Month, 1);
                loc_projekt_do = loc_projekt_do.PosledniDen();
            }

            DataTable loc_data = new DataTable();
            loc_data.Columns.Add("projekt", typeof(string));
            loc_data.Columns.Add("nazev_p", typeof(string));
            // vybrano marks favourites and vychozi marks the user's default project; p_manager
            // holds a person number while the osc_* columns hold formatted names, not numbers.
            loc_data.Columns.Add("vybrano", typeof(bool));
            loc_data.Columns.Add("vychozi", typeof(bool));
            loc_data.Columns.Add("p_manager", typeof(decimal));
            loc_data.Columns.Add("p_manager_jmeno", typeof(string));
            loc_data.Columns.Add("osc_rp", typeof(string));
            loc_data.Columns.Add("osc_co", typeof(string));
            loc_data.Columns.Add("osc_smob", typeof(string));
            loc_data.Columns.Add("osc_hip", typeof(string));
            loc_data.Columns.Add("osc_na", typeof(string));
            loc_data.Columns.Add("osc_vok", typeof(string));
            loc_data.Columns.Add("plati_od", typeof(System.DateTime));
            loc_data.Columns.Add("plati_do", typeof(System.DateTime));

            List<string> loc_oblibene = new List<string>();
            loc_oblibene = OblibeneProjekty();
            string loc_implicit = "";
            // In jen_vybrane mode loc_implicit stays empty, and since empty codes never match
            // below, vychozi is false on every row.
            if (! jen_vybrane)
            {
                loc_implicit = ImplicitniProjekt();
            }

            // Overlap condition: a project with plati_od on day 10 and no plati_do is excluded for
            // a single-day query on day 5 but included for the whole month.
            string sql = "select projekt, nazev_p, osc_pmob, osc_rp, osc_co, osc_smob, osc_hip, osc_na, osc_vok, plati_od, plati_do " + " from vyr_zakazky " + " where (plati_od<=" + SqlPrikaz.ValueToString(loc_projekt_do) + " or plati_od IS NULL) " + " and (plati_do>=" + SqlPrikaz.ValueToString(loc_projekt_od) + " or plati_do IS NULL) " + " order by projekt";
            using (System.Data.IDataReader loc_reader = SqlPrikaz.ExecuteReader(sql))
            {

                while (loc_reader.Read())
                {

                    string loc_projekt = AlriDor.Data.GetNullOrData.GetString(loc_reader, 0, "").Trim();
                    // Rows are skipped only when jen_vybrane is set and the trimmed code is not a
                    // favourite; without jen_vybrane every valid project is kept.
                    if (!loc_oblibene.Contains(loc_projekt) & jen_vybrane)
                    {
                        // nechceme i takový projekt přidávat
                    }
                    else
                    {
                        System.Data.DataRow loc_row = loc_data.Rows.Add();
                        string loc_nazev = AlriDor.Data.GetNullOrData.GetString(loc_reader, 1, "").Trim();
                        bool loc_vybrano = false;
                        bool loc_vychozi = false;
                        loc_row["projekt"] = loc_projekt;
                        loc_row["nazev_p"] = loc_nazev;
                        // In jen_vybrane mode every surviving row is a favourite, so vybrano is
                        // true on all of them.
                        if (loc_oblibene.Contains(loc_projekt))
                        {
                            loc_vybrano = true;
                        }
                        loc_row["vybrano"] = loc_vybrano;
                        // The empty-code check keeps a blank project from matching the empty
                        // default used in jen_vybrane mode.
                        if (loc_implicit == loc_projekt & !string.IsNullOrEmpty(loc_projekt))
                        {
                            loc_vychozi = true;
                        }
                        loc_row["vychozi"] = loc_vychozi;

                        //PM
                        decimal? loc_osc_pmob = GetNullOrData.GetDecimal(loc_reader, 2);
                        // Null person numbers leave the column unset. Only the project manager
                        // gets both the number and the name; the other roles store just the name.
                        if (loc_osc_pmob != null)
                        {
                            loc_row["p_manager"] = loc_osc_pmob;
                            loc_row["p_manager_jmeno"] = Pracovnik.TitulJmenoPrijmeni((decimal)loc_osc_pmob);
                        }
                        //hlavni inzenyr
                        decimal? loc_osc_rp = GetNullOrData.GetDecimal(loc_reader, 3);
                        if (loc_osc_rp != null)
                        {
                            loc_row["osc_rp"] = Pracovnik.TitulJmenoPrijmeni((decimal)loc_osc_rp);
                        }
                        decimal? loc_osc_co = GetNullOrData.GetDecimal(loc_reader, 4);
                        if (loc_osc_co != null)
                        {
                            loc_row["osc_co"] = Pracovnik.TitulJmenoPrijmeni((decimal)loc_osc_co);
                        }
                        decimal? loc_osc_smob = GetNullOrData.GetDecimal(loc_reader, 5);
                        if (loc_osc_smob != null)
                        {
                            loc_row["osc_smob"] = Pracovnik.TitulJmenoPrijmeni((decimal)loc_osc_smob);
                        }
                        decimal? loc_osc_hip = GetNullOrData.GetDecimal(loc_reader, 6);
                        if (loc_osc_hip != null)
                        {
                            loc_row["osc_hip"] = Pracovnik.TitulJmenoPrijmeni((decimal)loc_osc_hip);
                        }
                        decimal? loc_osc_na = GetNullOrData.GetDecimal(loc_reader, 7);
                        if (loc_osc_na != null)
                        {
                            loc_row["osc_na"] = Pracovnik.TitulJmenoPrijmeni((decimal)loc_osc_na);
                        }
                        decimal? loc_osc_vok = GetNullOrData.GetDecimal(loc_reader, 8);
                        if (loc_osc_vok != null)
                        {
                            loc_row["osc_vok"] = Pracovnik.TitulJmenoPrijmeni((decimal)loc_osc_vok);
                        }

                        loc_row["plati_od"] = GetNullOrData.GetDbDateTime(loc_reader, 9);
                        loc_row["plati_do"] = GetNullOrData.GetDbDateTime(loc_reader, 10);
                    }
                }
                // Reader columns are read by position, so the select list order must match indexes
                // 0 to 10 used above.
                loc_reader.Close();
            }
            return loc_data;
        }


        /// <summary>
        /// Returns the trimmed default project of os_cislo only if a row with that code is valid on
        /// datum. Otherwise, including when no default is stored, it returns null.
        /// </summary>
        public static string ImplicitniPlatnyProjekt(decimal os_cislo, System.DateTime datum)
        {
            string loc_projekt = null;
            loc_projekt = ObjSetting.LoadValue(os_cislo, "vyr_zakazky", "impl_projekt");
            if (string.IsNullOrEmpty(loc_projekt))
            {
                return null;
            }
            else
            {
                loc_projekt = loc_projekt.Trim();
                // Same NULL-open validity rule as GetProjekty, applied to a single date; zero
                // matching rows means the default is not usable on that day.
                if (SqlPrikaz.ExecuteScalarInt32("select count(*) from vyr_zakazky " + " where projekt=" + AlriDor.Data.SqlPrikaz.ValueToString(loc_projekt) + " and (plati_od<=" + AlriDor.Data.SqlPrikaz.ValueToString(datum) + " or plati_od IS NULL) " + " and (plati_do>=" + AlriDor.Data.SqlPrikaz.ValueToString(datum) + " or plati_do IS NULL) ", 0) == 0)
                {
                    return null;
                }
                else
                {
                    return loc_projekt;
                }
            }
        }


        /// <summary>
        /// Null or empty input is false; otherwise the trimmed code is checked, and the result
        /// depends on which customer is current.
        /// </summary>
        public static bool IsProjekt(string as_projekt)
        {
            if (string.IsNullOrEmpty(as_projekt))
            {
                return false;
            }
            else
            {
                as_projekt = as_projekt.Trim();
                // For this customer any existing code counts as a project.
                if (Zakaznik.IsCurrent("JALRALIX INVEST"))
                {
                    return SqlPrikaz.ExecuteScalarInt32("select count(*) from vyr_zakazky " + " where projekt=" + AlriDor.Data.SqlPrikaz.ValueToString(as_projekt), 0) > 0;
                }
                else if (Zakaznik.IsCurrent("JALRALIX PRAHA"))
                {
                    // For this customer the code must exist and must not both start with R and end
                    // in 000: R123000 gives false, R123001 gives true.
                    if (SqlPrikaz.ExecuteScalarInt32("select count(*) from vyr_zakazky " + " where projekt=" + AlriDor.Data.SqlPrikaz.ValueToString(as_projekt), 0) > 0)
                    {
                        // povolit RXXX000, ale ne-projekty
                        if (as_projekt.StartsWith("R") && as_projekt.EndsWith("000"))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }

                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    // Any other current customer gets false even for existing codes.
                    return false;
                }
            }
        }



        /// <summary>
        /// Looks up nazev_p for the exact code proj; unlike IsProjekt the code is not trimmed
        /// first.
        /// </summary>
        public static string NazevProjektu(string proj)
        {
            return SqlPrikaz.ExecuteScalarString("select nazev_p from vyr_zakazky " + " where projekt=" + AlriDor.Data.SqlPrikaz.ValueToString(proj), "", true);
        }


        /// <summary>
        /// vrací datovou tabulku s výčtem projektů daného manažera v daném měsíci (zadané datum se zaokrouhlí na začátek měsíce)
        /// </summary>
        public static DataTable ProjektyProManazera(decimal os_cislo, System.DateTime obdobi, bool emptyRow)
        {
            // Right 221 lifts the restriction to the person's own projects in the query below.
            bool loc_spravce = Prava.PravaAkce.PristupPovolen(221);
            // obdobi is reset to day 1, so any day of a month yields the same list.
            obdobi = new System.DateTime(obdobi.Year, obdobi.Month, 1);
            string v_obdobi_od = F_DateTime.DateTimeToString15(obdobi);
            // The time-record bounds run from day 1 to the day after PosledniDen, and BETWEEN
            // includes both ends.
            string v_obdobi_do = F_DateTime.DateTimeToString15(obdobi.PosledniDen().AddDays(1d));

            DataTable loc_data = new DataTable();
            loc_data.Columns.Add("projekt", typeof(string));
            loc_data.Columns.Add("nazev_p", typeof(string));
            loc_data.Columns.Add("cely_nazev", typeof(string));
            // loc_mesic is compared with plati_od, and obdobi (day 1) with plati_do, giving the
            // month overlap test.
            var loc_mesic = obdobi.PosledniDen();

            string sql = "select projekt, nazev_p from vyr_zakazky " + " where (plati_od<=" + SqlPrikaz.ValueToString(loc_mesic) + " or plati_od IS NULL) " + " and (plati_do>=" + SqlPrikaz.ValueToString(obdobi) + " or plati_do IS NULL) ";
            if (!loc_spravce)
            {
                // Non-admins get a union of two sets. The first is valid projects where os_cislo
                // holds any of the seven role columns. The second is projects the person logged
                // time on in the month, matched through prac_str, without the plati_od/plati_do
                // filter. UNION removes duplicates.
                sql = sql + " and (" + "     osc_na=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_rp=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_smob=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_vok=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_co=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_pmob=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_hip=" + SqlPrikaz.ValueToString(os_cislo) + ")" + " union " + " select distinct B.projekt, B.nazev_p " + " from v_dch_casy A, vyr_zakazky B " + " where A.os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and A.prac_str=B.projekt " + " and A.cas between '" + v_obdobi_od + "' and '" + v_obdobi_do + "' ";
            }
            // order by 1 sorts the whole union by project code.
            sql += " order by 1";

            using (System.Data.IDataReader loc_reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (loc_reader.Read())
                {
                    System.Data.DataRow loc_row = loc_data.Rows.Add();
                    string loc_projekt = AlriDor.Data.GetNullOrData.GetString(loc_reader, 0).Trim();
                    string loc_nazev = AlriDor.Data.GetNullOrData.GetString(loc_reader, 1).Trim();
                    loc_row["projekt"] = loc_projekt;
                    loc_row["nazev_p"] = loc_nazev;
                    loc_row["cely_nazev"] = loc_projekt + " " + loc_nazev;
                }
                loc_reader.Close();
            }

            // The optional blank row goes to position 0, ahead of the sorted projects.
            if (emptyRow)
            {
                System.Data.DataRow loc_row = loc_data.NewRow();
                loc_data.Rows.InsertAt(loc_row, 0);

            }

            // The "all" row is added regardless of emptyRow. With emptyRow it lands right after
            // the blank row. Without it, it sits after the first project, or alone at the end if
            // no project was found, because InsertAt past the row count appends.
            var loc_row2 = loc_data.NewRow();
            loc_row2["projekt"] = "all";
            loc_row2["nazev_p"] = "[vše]";
            loc_row2["cely_nazev"] = "[vše]";
            loc_data.Rows.InsertAt(loc_row2, 1);

            return loc_data;
        }


        /// <summary>
        /// Lists distinct person and employment-relation pairs with time records in the month. Only
        /// records on projects valid in that month count, restricted for non-admins as in
        /// ProjektyProManazera.
        /// </summary>
        public static DataTable OsCislaProManazera(decimal os_cislo, System.DateTime obdobi, bool emptyRow)
        {
            bool loc_spravce = Prava.PravaAkce.PristupPovolen(221);
            obdobi = new System.DateTime(obdobi.Year, obdobi.Month, 1);
            string v_obdobi_od = F_DateTime.DateTimeToString15(obdobi);
            string v_obdobi_do = F_DateTime.DateTimeToString15(obdobi.PosledniDen().AddDays(1d));

            DataTable loc_data = new DataTable();
            loc_data.Columns.Add("os_cislo", typeof(decimal));
            loc_data.Columns.Add("cislo_pom", typeof(short));
            loc_data.Columns.Add("pomer", typeof(string));
            loc_data.Columns.Add("jmeno", typeof(string));
            var loc_mesic = obdobi.PosledniDen();

            // The IN subquery is left open so the non-admin filter and union can be appended
            // inside it; the closing parenthesis is added afterwards.
            string sql = " select DISTINCT os_cislo, cislo_pom " + " from v_dch_casy A " + " where A.cas between '" + v_obdobi_od + "' and '" + v_obdobi_do + "' " + " and A.prac_str in (select projekt from vyr_zakazky " + " where (plati_od<=" + SqlPrikaz.ValueToString(loc_mesic) + " or plati_od IS NULL) " + " and (plati_do>=" + SqlPrikaz.ValueToString(obdobi) + " or plati_do IS NULL) ";
            if (!loc_spravce)
            {
                // The union branch adds projects os_cislo worked on in the month even when that
                // person holds no role on them.
                sql = sql + " and (" + "     osc_na=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_rp=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_smob=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_vok=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_co=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_pmob=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_hip=" + SqlPrikaz.ValueToString(os_cislo) + ")" + " union " + " select distinct B.projekt " + " from v_dch_casy A, vyr_zakazky B " + " where A.os_cislo=" + SqlPrikaz.ValueToString(os_cislo) + " and A.prac_str=B.projekt " + " and A.cas between '" + v_obdobi_od + "' and '" + v_obdobi_do + "' ";
            }
            sql += ")";

            using (System.Data.IDataReader loc_reader = SqlPrikaz.ExecuteReader(sql))
            {
                // BeginLoadData suspends notifications, index maintenance and constraints while
                // rows are added; EndLoadData below restores them.
                loc_data.BeginLoadData();

                while (loc_reader.Read())
                {
                    System.Data.DataRow loc_row = loc_data.Rows.Add();
                    // A NULL person number becomes 0 and is still added as a row.
                    decimal loc_cislo = AlriDor.Data.GetNullOrData.GetDecimal(loc_reader, 0, 0);
                    loc_row["os_cislo"] = loc_cislo;
                    loc_row["cislo_pom"] = AlriDor.Data.GetNullOrData.GetDbInt16(loc_reader, 1);
                    // pomer combines both keys into one string, so person 1234 with relation 2
                    // gives 1234|2.
                    loc_row["pomer"] = loc_cislo + "|" + AlriDor.Data.GetNullOrData.GetInt16(loc_reader, 1);
                    loc_row["jmeno"] = Pracovnik.CeleJmeno(loc_cislo);
                }
                loc_reader.Close();
                loc_data.EndLoadData();

                // Here the blank and "all" rows are both added only when emptyRow is true, unlike
                // ProjektyProManazera.
                if (emptyRow)
                {
                    System.Data.DataRow loc_row = loc_data.NewRow();
                    loc_data.Rows.InsertAt(loc_row, 0);

                    loc_row = loc_data.NewRow();
                    loc_row["pomer"] = "all";
                    loc_row["jmeno"] = "[vše]";
                    loc_data.Rows.InsertAt(loc_row, 1);
                }
            }
            // Sorting by jmeno and copying with ToTable repositions the inserted blank and "all"
            // rows by their jmeno, so they do not necessarily stay at positions 0 and 1.
            loc_data.DefaultView.Sort = "jmeno";
            return loc_data.DefaultView.ToTable();
        }


        /// <summary>
        /// True when os_cislo holds any of six role columns on the project; osc_na, which the
        /// manager lists also check, is not among them here.
        /// </summary>
        public static bool IsPmob(string projekt, decimal os_cislo)
        {
            return SqlPrikaz.ExecuteScalarInt32("select count(*) from vyr_zakazky"
                + " where projekt=" + SqlPrikaz.ValueToString(projekt)
                + " and ( osc_pmob=" + SqlPrikaz.ValueToString(os_cislo)
                + " or osc_hip=" + SqlPrikaz.ValueToString(os_cislo) + " or osc_co=" + SqlPrikaz.ValueToString(os_cislo)
                + " or osc_vok=" + SqlPrikaz.ValueToString(os_cislo)
                + " or osc_rp=" + SqlPrikaz.ValueToString(os_cislo)
                + " or osc_smob=" + SqlPrikaz.ValueToString(os_cislo) + ")", 0) > 0;

        }
    }
}
