/*
 * Splits an insurance-payment breakdown by payroll centre, division, centre group or branch.
 * RozdelA picks the grouping from as_co and fetches per-person rows through RozdelnaPP, or
 * RozdelnaPP_ViceIco when Globals.IsViceIco is set. It then folds those rows into one row per
 * group value, optional work category (prac_kateg) and optional insurer (zp), summing zaklad and
 * castka. RozdelnaPP can run _rozdelnaPP once for each social-insurance type and merge the partial
 * tables with _sectiDataTables. RozdelImpl and the shorter RozdelnaPP overload call the full
 * versions with fixed defaults.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Extensions;

namespace AlriDor.Funkce
{
    public partial class RozpPojFirmy
    {
        /// <summary>
        /// Returns true when the per-person source could be loaded, with the grouped result in
        /// anv_data. On false, as_err holds the message and anv_data is left as an empty table with
        /// no columns.
        /// </summary>
        public Boolean RozdelA(Int32 ai_kod, String as_co, Int32 ai_zpusob, DateTime ad_datum, Boolean ab_dlepk,
           Boolean ab_dlezp, Boolean ab_prictizaokrrozd, String as_strzaokrrozd, String as_typ_soc_poj, ref DataTable anv_data, ref String as_err)
        {
            DataTable dn_data_z = new DataTable();
            DataTable dn_data_str = new DataTable();
            Boolean lb_ok = false;

            String lstr_filtr = String.Empty;
            String lstr_str = String.Empty;

            Int32 li_j;

            Int32? lst_div = null;

            as_err = "";

            // The date is normalised through PrvniDen, and only that value is passed down to the
            // source routines.
            ad_datum = ad_datum.PrvniDen();

            // Trimming and upper-casing let inputs such as " div" or "Div" match the "DIV" branch;
            // the IsNullOrEmpty guard keeps ToUpper off a null value.
            as_co = as_co.SafeTrim();
            if (!String.IsNullOrEmpty(as_co)) { as_co = as_co.ToUpper(); }

            // The caller's table is replaced by a fresh one here, so anything passed in through
            // anv_data is discarded before any branch fills it.
            if (anv_data != new DataTable())
            {
                anv_data = new DataTable();
            }

            // "PP" needs no grouping, so the per-person table goes straight to the caller and this
            // method ends.
            if (as_co == "PP")
            {
                if (Globals.IsViceIco)
                {
                    return RozdelnaPP_ViceIco(ai_kod, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd, as_strzaokrrozd, as_typ_soc_poj, ref anv_data, ref as_err);
                }
                else
                {
                    return RozdelnaPP(ai_kod, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd, as_strzaokrrozd, as_typ_soc_poj, ref anv_data, ref as_err);
                }
            }
            else if (as_co == "STR" || as_co == "DIV" || as_co == "SKUP" || as_co == "POB")
            {
                // DIV, SKUP and POB map each row's str to a parent attribute and need the centre
                // table for it. STR groups by the str value itself, so nothing is loaded.
                if (as_co != "STR")
                {
                    // rozdělení podle divize/skupiny stř/pobočky nebo střediska
                    // načtu strediska, ta jsou nadřízena
                    if (!Nactistr(ref dn_data_str))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Any other value, including an empty string, is rejected before any data is read.
                as_err = "Chybný údaj parametru as_Co (" + as_co + ").";
                return false;
            }

            // The per-person rows go into the local dn_data_z, not into anv_data, because they are
            // only an intermediate input for the grouping below.
            if (Globals.IsViceIco)
            {
                lb_ok = RozdelnaPP_ViceIco(ai_kod, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd, as_strzaokrrozd, as_typ_soc_poj, ref dn_data_z, ref as_err);
            }
            else
            {
                lb_ok = RozdelnaPP(ai_kod, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_prictizaokrrozd, as_strzaokrrozd, as_typ_soc_poj, ref dn_data_z, ref as_err);
            }

            if (lb_ok)
            {
                // Each grouping gets its own key column plus prac_kateg, zp, zaklad and castka.
                // The sort applies only to DefaultView, so the rows themselves stay in insertion
                // order.
                switch (as_co)
                {
                    case "STR":
                        anv_data.Columns.Add("str", typeof(System.String));
                        anv_data.Columns.Add("prac_kateg", typeof(System.Int32));
                        anv_data.Columns.Add("zp", typeof(System.Int32));
                        anv_data.Columns.Add("zaklad", typeof(System.Decimal));
                        anv_data.Columns.Add("castka", typeof(System.Decimal));

                        anv_data.DefaultView.Sort = "str,prac_kateg,zp";
                        break;

                    case "DIV":
                         anv_data.Columns.Add("cis_divize", typeof(System.Int32));
                         anv_data.Columns.Add("prac_kateg", typeof(System.Int32));
                         anv_data.Columns.Add("zp", typeof(System.Int32));
                         anv_data.Columns.Add("zaklad", typeof(System.Decimal));
                         anv_data.Columns.Add("castka", typeof(System.Decimal));
                         anv_data.DefaultView.Sort = "cis_divize,prac_kateg,zp";
                         break;

                    case "SKUP":
                        anv_data.Columns.Add("skup_str", typeof(System.Int32));
                        anv_data.Columns.Add("prac_kateg", typeof(System.Int32));
                        anv_data.Columns.Add("zp", typeof(System.Int32));
                        anv_data.Columns.Add("zaklad", typeof(System.Decimal));
                        anv_data.Columns.Add("castka", typeof(System.Decimal));
                        anv_data.DefaultView.Sort = "skup_str,prac_kateg,zp";
                        break;

                    case "POB":
                        anv_data.Columns.Add("pobocka", typeof(System.Int32));
                        anv_data.Columns.Add("prac_kateg", typeof(System.Int32));
                        anv_data.Columns.Add("zp", typeof(System.Int32));
                        anv_data.Columns.Add("zaklad", typeof(System.Decimal));
                        anv_data.Columns.Add("castka", typeof(System.Decimal));
                        anv_data.DefaultView.Sort = "pobocka,prac_kateg,zp";
                        break;
                }

                // For each source row a DataTable.Select filter is built from the group key,
                // category and insurer. The first matching output row accumulates the amounts;
                // otherwise a new row is created. Because every new key combination is added only
                // once, a filter matches at most one row.
                for (li_j = 0; li_j < dn_data_z.Rows.Count; li_j++)
                {
                    switch (as_co)
                    {
                        case "STR":
                            break;

                        case "DIV":
                            // VratAtrStr turns the row's centre code into the division value,
                            // using the centre table loaded above. A null result gets its own "is
                            // null" group instead of being dropped.
                            lst_div = VratAtrStr(dn_data_z.Rows[li_j]["str"].SafeString().SafeTrim(), as_co, ref dn_data_str);
                            if (!lst_div.HasValue)
                            {
                                lstr_filtr = "cis_divize is null";

                            }
                            else
                            {
                                lstr_filtr = "cis_divize=" + lst_div.ToString();
                            }
                            break;

                        case "SKUP":
                            lst_div = VratAtrStr(dn_data_z.Rows[li_j]["str"].SafeString().SafeTrim(), as_co, ref dn_data_str);
                            if (!lst_div.HasValue)
                            {
                                lstr_filtr = " skup_str is null";

                            }
                            else
                            {
                                lstr_filtr = "skup_str=" + lst_div.ToString();
                            }
                            break;

                        case "POB":
                            lst_div = VratAtrStr(dn_data_z.Rows[li_j]["str"].SafeString().SafeTrim(), as_co, ref dn_data_str);
                            if (!lst_div.HasValue)
                            {
                                lstr_filtr = "pobocka is null";

                            }
                            else
                            {
                                lstr_filtr = "pobocka=" + lst_div.ToString();
                            }
                            break;
                    }

                    if (as_co == "STR")
                    {
                        // A DBNull centre stays null, so such rows collect under "str is null"
                        // instead of under an empty-string key.
                        lstr_str = null;
                        if (dn_data_z.Rows[li_j]["str"] != DBNull.Value)
                        {
                            lstr_str = dn_data_z.Rows[li_j]["str"].SafeString().SafeTrim();
                        }
                        

                        if (lstr_str == null)
                        {
                            lstr_filtr = "str is null";
                        }
                        else
                        {
                            lstr_filtr = "str='" + lstr_str + "'";
                        }
                    }

                    // With ab_dlepk false, li_pk stays null for every row, so all categories fall
                    // into one group. Example: rows (str A, pk 1, castka 10) and (str A, pk 2,
                    // castka 5) become one row with str A, prac_kateg null and castka 15.
                    Int32? li_pk = null;
                    if (ab_dlepk)
                    {
                        li_pk = dn_data_z.Rows[li_j]["prac_kateg"].SafeInt32();
                    }
                    if (li_pk == null)
                    {
                        lstr_filtr += " and prac_kateg is null ";
                    }
                    else
                    {
                        lstr_filtr += " and prac_kateg=" + li_pk.ToString();
                    }

                    // ab_dlezp works the same way for the insurer: when it is false, zp is null in
                    // both the filter and the new row, and insurers are merged.
                    Int32? li_zp = null;
                    if (ab_dlezp)
                    {
                        li_zp = dn_data_z.Rows[li_j]["zp"].SafeInt32();
                    }
                    if (li_zp == null)
                    {
                        lstr_filtr += " and zp is null ";
                    }
                    else
                    {
                        lstr_filtr += " and zp=" + li_zp.ToString();
                    }

                    DataRow[] ldn_find = anv_data.Select(lstr_filtr);
                    DataRow ldn_nr = null;

                    if (ldn_find.Length > 0)
                    {
                        ldn_nr = ldn_find[0];

                        // A DBNull total is treated as a fresh start, and SafeDecimal(0) turns a
                        // missing source amount into 0, so the sum never becomes null.
                        if (ldn_find[0]["zaklad"] != DBNull.Value)
                        {
                            ldn_find[0]["zaklad"] = ldn_find[0]["zaklad"].SafeDecimal(0) + dn_data_z.Rows[li_j]["zaklad"].SafeDecimal(0);
                        }
                        else
                        {
                            ldn_find[0]["zaklad"] = dn_data_z.Rows[li_j]["zaklad"].SafeDecimal(0);
                        }

                        if (ldn_find[0]["castka"] != DBNull.Value)
                        {
                            ldn_find[0]["castka"] = ldn_find[0]["castka"].SafeDecimal(0) + dn_data_z.Rows[li_j]["castka"].SafeDecimal(0);
                        }
                        else
                        {
                            ldn_find[0]["castka"] = dn_data_z.Rows[li_j]["castka"].SafeDecimal(0);
                        }

                        
                    }
                    else
                    {
                        // A new row takes its key values from the same variables used in the
                        // filter. That keeps the next Select for the same combination able to find
                        // it.
                        ldn_nr = anv_data.Rows.Add();

                        switch (as_co)
                        {
                            case "STR":
                                ldn_nr["str"] = lstr_str;
                                break;

                            case "DIV":
                                ldn_nr["cis_divize"] = lst_div.Int32OrDbNull();
                                break;

                            case "SKUP":
                                ldn_nr["skup_str"] = lst_div.Int32OrDbNull();
                                break;

                            case "POB":
                                ldn_nr["pobocka"] = lst_div.Int32OrDbNull();
                                break;
                        }

                        ldn_nr["prac_kateg"] = li_pk.Int16OrDbNull();
                        ldn_nr["zp"] = li_zp.Int32OrDbNull();
                        ldn_nr["zaklad"] = dn_data_z.Rows[li_j]["zaklad"].SafeDecimal(0);
                        ldn_nr["castka"] = dn_data_z.Rows[li_j]["castka"].SafeDecimal(0);
                    }
                }
            }

            if (as_co != "STR")
            {
                dn_data_str = new DataTable();
            }

            dn_data_z = new DataTable();

            return lb_ok;
        }

        /// <summary>
        /// Simplified entry point: fixed mode 2, no rounding adjustment and an empty
        /// social-insurance type, so every type is processed together.
        /// </summary>
        public Boolean RozdelImpl(Int32 ai_kod, DateTime ad_datum, String as_co, Boolean ab_dlepk, Boolean ab_dlezp, ref DataTable anv_data, ref String as_err)
        {
            return RozdelA(ai_kod, as_co, 2 /*odazacatku*/, ad_datum, ab_dlepk, ab_dlezp, false, "" , "", ref anv_data, ref as_err);
        }


        /// <summary>
        /// For code 998 when Zakaznik.IsSR() is false, the breakdown is split by social-insurance
        /// type. Each selected type gets its own _rozdelnaPP pass, merged into one total table;
        /// every other case is a single pass with an empty type. This method returns true in all
        /// cases.
        /// </summary>
        private bool RozdelnaPP(int ai_kod, int ai_zpusob, DateTime ad_datum, bool dle_pk, bool dle_zp, bool ab_pricistzaokrrozd, string as_strzaokrrozd, string typ_soc_poj, 
            ref DataTable anv_data, ref String as_err)
        {
            // 998 je rozpis 
            if (ai_kod == 998 && !(Zakaznik.IsSR()))
            {
                // oddělit soc pojištění podle priznaku v MZDNAM. pokud je typ_soc_poj nastaveno, tak se zpracuje vždy pouze jeden soc typ
                // prazdne je všechno dohromady
                bool jenJeden = !String.IsNullOrEmpty(typ_soc_poj);
                // The total table is created with argument true and each partial table with false,
                // so the two have their columns built differently by _vytvorTableColumns.
                DataTable anv_data_celk = _vytvorTableColumns(true);

                // Letters in typ_soc_poj choose the passes: "z" gives "z", "s" gives "ss", "v"
                // gives "sv", "r" gives "sr". Example: "zv" runs the z and sv passes with jenJeden
                // true, so their rows stay apart by typ_sp_prizn. An empty value runs all four
                // with jenJeden false, merging matching rows across types.
                if (String.IsNullOrEmpty(typ_soc_poj) || typ_soc_poj.Contains("z"))
                {
                    DataTable anv_data_cast = _vytvorTableColumns(false);
                    _rozdelnaPP(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, "z", ref anv_data_cast, ref as_err);
                    _sectiDataTables(ref anv_data_celk, anv_data_cast, "z", jenJeden);
                }
                if (String.IsNullOrEmpty(typ_soc_poj) || (typ_soc_poj.Contains("s")))
                {
                    DataTable anv_data_cast = _vytvorTableColumns(false);
                    _rozdelnaPP(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, "ss", ref anv_data_cast, ref as_err);
                    _sectiDataTables(ref anv_data_celk, anv_data_cast, "ss", jenJeden);
                }
                if (String.IsNullOrEmpty(typ_soc_poj) || typ_soc_poj.Contains("v"))
                {
                    DataTable anv_data_cast = _vytvorTableColumns(false);
                    _rozdelnaPP(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, "sv", ref anv_data_cast, ref as_err);
                    _sectiDataTables(ref anv_data_celk, anv_data_cast, "sv", jenJeden);
                }
                if (String.IsNullOrEmpty(typ_soc_poj) || typ_soc_poj.Contains("r"))
                {
                    DataTable anv_data_cast = _vytvorTableColumns(false);
                    _rozdelnaPP(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, "sr", ref anv_data_cast, ref as_err);
                    _sectiDataTables(ref anv_data_celk, anv_data_cast, "sr", jenJeden);
                }

                // The merged total replaces the caller's table, so the partial tables are not
                // returned.
                anv_data = anv_data_celk;   
            }
            else
            {
                // This path writes straight into the caller's table with an empty type, and no
                // merging step follows.
                this._rozdelnaPP(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, String.Empty, ref anv_data, ref as_err);
            }

            return true;

        }

        /// <summary>
        /// Merges one partial table into the running total. Rows match on os_cislo, cislo_pom, str,
        /// prac_kateg, both id_vazby/typ_vazby pairs, and also typ_sp_prizn when podle_priznaku is
        /// true and id_podniku when Globals.IsViceIco is set. Each key column gets an "is null"
        /// clause for DBNull, so null keys match each other.
        /// </summary>
        private void _sectiDataTables(ref DataTable anv_data_celk, DataTable anv_data, string sp_prizn, bool podle_priznaku)
        {
            foreach (DataRow dr in anv_data.Rows)
            {
                string lstr_filtr = "";
                 // os_cislo is read as a nullable decimal, so a missing personal number turns into
                 // an "is null" condition instead of a conversion failure.
                 decimal? li_os_cislo = dr["os_cislo"].SafeDecimal();
                 if (!li_os_cislo.HasValue) { lstr_filtr = "os_cislo is null "; }
                else { lstr_filtr = " os_cislo=" + li_os_cislo.ToString(); }
                if (dr["cislo_pom"] == DBNull.Value) { lstr_filtr = lstr_filtr + " and cislo_pom is null "; }
                else { lstr_filtr = lstr_filtr + " and cislo_pom=" + Convert.ToInt16(dr["cislo_pom"]).ToString(); }
                if (dr["str"] == DBNull.Value) { lstr_filtr = lstr_filtr + " and str is null "; }
                else { lstr_filtr = lstr_filtr + " and str='" + Convert.ToString(dr["str"] + "'"); }
                if (dr["prac_kateg"] == DBNull.Value) { lstr_filtr = lstr_filtr + " and prac_kateg is null "; }
                else { lstr_filtr = lstr_filtr + " and prac_kateg=" + Convert.ToInt16(dr["prac_kateg"]).ToString(); }
                if (dr["id_vazby"] == DBNull.Value) { lstr_filtr = lstr_filtr + " and id_vazby is null "; }
                else { lstr_filtr = lstr_filtr + " and id_vazby=" + Convert.ToInt32(dr["id_vazby"]).ToString(); }
                if (dr["typ_vazby"] == DBNull.Value) { lstr_filtr = lstr_filtr + " and typ_vazby is null "; }
                else { lstr_filtr = lstr_filtr + " and typ_vazby='" + Convert.ToString(dr["typ_vazby"] + "'"); }
                if (dr["id_vazby2"] == DBNull.Value) { lstr_filtr = lstr_filtr + " and id_vazby2 is null "; }
                else { lstr_filtr = lstr_filtr + " and id_vazby2=" + Convert.ToInt32(dr["id_vazby2"]).ToString(); }
                if (dr["typ_vazby2"] == DBNull.Value) { lstr_filtr = lstr_filtr + " and typ_vazby2 is null "; }
                else { lstr_filtr = lstr_filtr + " and typ_vazby2='" + Convert.ToString(dr["typ_vazby2"] + "'"); }
                // Adding the type flag to the key only when podle_priznaku is set means a
                // single-type run keeps each type's rows apart, while an all-types run sums them
                // into one row.
                if (podle_priznaku) { lstr_filtr = lstr_filtr + " and typ_sp_prizn='" + sp_prizn + "'"; }
                // id_podniku is read without a DBNull check, so in the multi-company mode every
                // partial row must carry it.
                if (Globals.IsViceIco) { lstr_filtr = lstr_filtr + " and id_podniku=" + Convert.ToInt32(dr["id_podniku"]).ToString(); }

			    DataRow[] ldn_find = anv_data_celk.Select(lstr_filtr);
				
                // A key not yet in the total becomes a new row that copies the key columns,
                // zaklad, jen_duchpoj and a null-safe castka from the partial row.
                if (ldn_find.Length == 0) 
                {
                    // pridam novy zaznam
                    DataRow ldn_nr = null;
					ldn_nr = anv_data_celk.Rows.Add();
                    ldn_nr["os_cislo"] = dr["os_cislo"];
                    ldn_nr["cislo_pom"]	= dr["cislo_pom"];
					ldn_nr["str"] = dr["str"];
						ldn_nr["prac_kateg"] = dr["prac_kateg"];
						ldn_nr["zaklad"] = dr["zaklad"];
                        ldn_nr["castka"] = dr["castka"].SafeDecimal(0);
						ldn_nr["jen_duchpoj"] = dr["jen_duchpoj"];
                        ldn_nr["id_vazby"] = dr["id_vazby"];
                        ldn_nr["typ_vazby"] = dr["typ_vazby"];
                        ldn_nr["id_vazby2"] = dr["id_vazby2"];
                        ldn_nr["typ_vazby2"] = dr["typ_vazby2"];
                        // typ_sp_prizn and id_podniku are written only under the same conditions
                        // that put them into the filter, so later lookups for this key still
                        // match.
                        if (podle_priznaku) { ldn_nr["typ_sp_prizn"] = sp_prizn; }
                        if (Globals.IsViceIco) { ldn_nr["id_podniku"] = dr["id_podniku"]; }
                }
                else
                {
						// A matching row only adds castka. zaklad and jen_duchpoj keep the values
						// of the first row added for that key. Example: castka 100 from "z" and 40
						// from "ss" for the same key give 140.
						ldn_find[0]["castka"] = dr["castka"].SafeDecimal(0) + ldn_find[0]["castka"].SafeDecimal(0);
                }
            }
        }

        /// <summary>
        /// Overload without the social-insurance type. It passes an empty type, so the code-998
        /// path processes all four types and merges them without the type flag.
        /// </summary>
        private bool RozdelnaPP(int ai_kod, int ai_zpusob, DateTime ad_datum, bool dle_pk, bool dle_zp, bool ab_pricistzaokrrozd, string as_strzaokrrozd,  
            ref DataTable anv_data, ref String as_err)
        {
            return RozdelnaPP(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd,String.Empty, ref anv_data, ref as_err);
        }

    }
}
