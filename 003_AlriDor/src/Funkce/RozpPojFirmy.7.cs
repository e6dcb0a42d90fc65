/*
 * Splits a company-level amount of pay item 989 or 999 into per-employee, per-`str` rows and
 * returns them in `anv_data`. For each document total found in `pichacky` under `os_cislo=0`, the
 * method reads the employees' `zaklad_firma` rows under item 904 or 902. It builds bases in the
 * scratch table `ldt_zaklad`, either directly or by spreading them over the employee's own
 * `pichacky` amounts grouped by `prac_str` and link columns. It then applies the rate through
 * `TCastka.ZdrPojSK` and puts any difference from the document total on one row. Bad input is
 * reported by throwing, so the method only ever returns true.
 */
using System;
using AlriDor.Extensions;

namespace AlriDor.Funkce
{
    public partial class RozpPojFirmy
    {
        private bool RozdelNaPPSKZP(int ai_kod, int ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, bool ab_prictizaokrrozd, string as_strzaokrrozd, ref System.Data.DataTable anv_data, ref string as_err)
        {
            decimal lc_os_cislo;
            decimal lc_sazbapoj;
            decimal lc_zaklad_firma;
            decimal lc_castka_dokl;
            decimal lc_castka;
            decimal lc_zaklad;
            short li_kod;
            int li_idc_dokl, li_i;
            short li_cislo_pom;
            int? li_pracKateg;
            // Initialised to null because the remainder step after the employee loop can read
            // these before any employee row has assigned them.
            System.Nullable<int> li_poradi = null;
            System.Nullable<int> li_ds = null;
            System.Nullable<int> li_radek;
            System.Nullable<int> li_id_vazby, li_id_vazby2;
            string ls_sql1, ls_sql2;
            // `ls_str` starts as null for the same reason: the remainder row may read it when no
            // employee row was processed for a document.
            string ls_str = null, ls_prac_kateg, ls_str_klic, ls_typ_vazby, ls_typ_vazby2;
            System.Nullable<decimal> lc_max;
            // The date goes through `PrvniDen` before `Init` and before every query, so all
            // lookups and rate values use the same normalised date.
            ad_datum = ad_datum.PrvniDen();
            this.Init(ad_datum);
            // The rounding-target `str` is normalised to an empty string when null, and trimmed
            // otherwise. The later tests compare against `""` to mean "no target `str` given".
            if (as_strzaokrrozd == null)
            {
                as_strzaokrrozd = "";
            }
            else
            {
                as_strzaokrrozd = as_strzaokrrozd.SafeTrim();
            }
            // Any table the caller passed in is disposed and replaced, so the caller must not keep
            // using its old reference after the call.
            if (anv_data != null)
                anv_data.Dispose();
            // The result table and `ldt_zaklad` have identical columns, so rows can be copied
            // column by column at the end. The sort applies only to `DefaultView`; `Rows` keeps
            // insertion order.
            anv_data = new System.Data.DataTable();
            anv_data.Columns.Add("os_cislo", typeof(decimal));
            anv_data.Columns.Add("cislo_pom", typeof(Int16));
            anv_data.Columns.Add("str", typeof(string));
            anv_data.Columns.Add("prac_kateg", typeof(int));
            anv_data.Columns.Add("zp", typeof(int));
            anv_data.Columns.Add("zaklad", typeof(decimal));
            anv_data.Columns.Add("castka", typeof(decimal));
            anv_data.Columns.Add("id_vazby", typeof(int));
            anv_data.Columns.Add("typ_vazby", typeof(string));
            anv_data.Columns.Add("id_vazby2", typeof(int));
            anv_data.Columns.Add("typ_vazby2", typeof(string));
            anv_data.DefaultView.Sort = "os_cislo,cislo_pom,str,prac_kateg,zp,id_vazby,typ_vazby,id_vazby2,typ_vazby2";
            // `ldt_zaklad` collects the rows of one document at a time. It is cleared after each
            // document is copied out, so row indexes stored in `li_radek` stay valid only within
            // that document.
            System.Data.DataTable ldt_zaklad = new System.Data.DataTable();
            ldt_zaklad.Columns.Add("os_cislo", typeof(decimal));
            ldt_zaklad.Columns.Add("cislo_pom", typeof(Int16));
            ldt_zaklad.Columns.Add("str", typeof(string));
            ldt_zaklad.Columns.Add("prac_kateg", typeof(int));
            ldt_zaklad.Columns.Add("zp", typeof(int));
            ldt_zaklad.Columns.Add("zaklad", typeof(decimal));
            ldt_zaklad.Columns.Add("castka", typeof(decimal));
            ldt_zaklad.Columns.Add("id_vazby", typeof(int));
            ldt_zaklad.Columns.Add("typ_vazby", typeof(string));
            ldt_zaklad.Columns.Add("id_vazby2", typeof(int));
            ldt_zaklad.Columns.Add("typ_vazby2", typeof(string));
            ldt_zaklad.DefaultView.Sort = "os_cislo,cislo_pom,str,prac_kateg,zp,id_vazby,typ_vazby,id_vazby2,typ_vazby2";
            // This per-employee query sums `castka` from `pichacky` for the employee's job and
            // date. It uses only codes below 900, 2800–2900 or 3000–8999, grouped by `prac_str`
            // and the link columns. It is completed below with a `zap_zdrav` filter and the
            // group/order clauses.
            ls_sql2 = "select a.prac_str," +
                "a.id_vazby," +
                "a.typ_vazby," +
                "a.id_vazby2," +
                "a.typ_vazby2," +
                "sum(a.castka) " +
                "from pichacky a, ciselnik b " +
                "where a.kod=b.kod and a.os_cislo=@os_cislo and a.cislo_pom=@cislo_pom and a.datum=@datum and (a.kod<900 or a.kod between 2800 and 2900 or a.kod between 3000 and 8999)";
            // The item code picks the rate field from `Init`'s state and the employee-level code:
            // 989 gives 904, and 999 gives 902. Any other code throws before any query runs, with
            // the message also left in `as_err`.
            switch (ai_kod)
            {
                case 989:
                    lc_sazbapoj = idc_SazbaZdrZPS.Value;
                    li_kod = 904;
                    ls_sql2 = ls_sql2 + " and b.zap_zdrav in('1','2')";
                    break;
                case 999:
                    lc_sazbapoj = idc_SazbaZdr.Value;
                    li_kod = 902;
                    ls_sql2 = ls_sql2 + " and b.zap_zdrav in('1','2')";
                    break;
                default:
                    as_err = "uo_rozd_poj_firmy.of_RozdelNaPPSKZP(): Chybný kód mzdové položky. Očekává se 989 nebo 999.";
                    throw new System.Exception(as_err);
            }
            ls_sql2 = ls_sql2 + " group by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2" +
                " order by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2";
            // Only `ai_zpusob` values 1 to 4 are accepted. This is checked after the item code, so
            // a bad code is reported first.
            if (ai_zpusob != 1 && ai_zpusob != 2 && ai_zpusob != 3 && ai_zpusob != 4)
            {
                as_err = "uo_rozd_poj_firmy.of_RozdelNaPPSKZP(): Chybná identifikace způsobu rozpadu na střediska. Očekává se 1, 2, 3, nebo 4.";
                throw new Exceptions.NoticeException(as_err);
            }
            // Each `c_dokladu` under `os_cislo=0` for the requested item gives one company total,
            // `lc_castka_dokl`. The rows distributed below must add up to this total after the
            // remainder step.
            string sql = "select c_dokladu,sum(castka) from pichacky where kod=@kod and datum=@datum and os_cislo=0 group by c_dokladu";
            Data.ParametryPrikazu parDoklad = new Data.ParametryPrikazu();
            parDoklad.Add(new Data.VelmeZo("kod", System.Data.DbType.Int16, ai_kod));
            parDoklad.Add(new Data.VelmeZo("datum", System.Data.DbType.Date, ad_datum));
            using (System.Data.IDataReader readerDoklad = Data.SqlPrikaz.ExecuteReader(sql, parDoklad))
            {
                while (readerDoklad.Read())
                {
                    li_idc_dokl = Data.GetNullOrData.GetInt32(readerDoklad, 0, 0);
                    lc_castka_dokl = Data.GetNullOrData.GetDecimal(readerDoklad, 1, 0m);
                    // Column order matters for the reads below. Column 3 is `a.prac_str`, 4 is
                    // `a.prac_kateg`, 5 is `b.str`, 6 is `c.prizn_aut` and 7 is `c.prac_str`.
                    // Ordering by `os_cislo` and `cislo_pom` gives a stable row order within a
                    // document.
                    sql = "select a.os_cislo,a.cislo_pom,c.zaklad_firma,a.prac_str,a.prac_kateg,b.str,c.prizn_aut,c.prac_str" +
                        " from pom_mes a, telegram b, pichacky c " +
                        " where a.os_cislo=b.os_cislo and a.datum=b.datum and a.os_cislo=c.os_cislo and a.cislo_pom=c.cislo_pom and " +
                        " a.datum=c.datum and a.datum=@datum and a.os_cislo<>0 and c.kod=@kod and c_dokladu=@doklad" +
                        " order by a.os_cislo asc, a.cislo_pom asc";
                    Data.ParametryPrikazu parPichacky = new Data.ParametryPrikazu();
                    parPichacky.Add(new Data.VelmeZo("datum", System.Data.DbType.Date, ad_datum));
                    parPichacky.Add(new Data.VelmeZo("kod", System.Data.DbType.Int16, li_kod));
                    parPichacky.Add(new Data.VelmeZo("doklad", System.Data.DbType.Int32, li_idc_dokl));
                    using (System.Data.IDataReader readerPichacky = Data.SqlPrikaz.ExecuteReader(sql, parPichacky))
                    {
                        while (readerPichacky.Read())
                        {
                            // A null `cislo_pom` becomes -1, and a null `os_cislo` or
                            // `zaklad_firma` becomes 0. A zero `zaklad_firma` makes the row skip
                            // the direct path below.
                            lc_os_cislo = Data.GetNullOrData.GetDecimal(readerPichacky, 0, 0);
                            li_cislo_pom = Data.GetNullOrData.GetInt16(readerPichacky, 1, -1);
                            lc_zaklad_firma = Data.GetNullOrData.GetDecimal(readerPichacky, 2, 0m);
                            // The variable names do not match the columns they read here.
                            // `ls_str_klic` gets `a.prac_str`, `ls_prac_kateg` gets `b.str`,
                            // `ls_typ_vazby` gets `c.prizn_aut` and `ls_typ_vazby2` gets
                            // `c.prac_str`, while `li_pracKateg` gets `a.prac_kateg`.
                            ls_str_klic = Data.GetNullOrData.GetString(readerPichacky, 3).SafeTrim();
                            li_pracKateg = Data.GetNullOrData.GetInt16(readerPichacky, 4);
                            li_poradi = li_pracKateg;
                            ls_prac_kateg = Data.GetNullOrData.GetString(readerPichacky, 5).SafeTrim();
                            ls_typ_vazby = Data.GetNullOrData.GetString(readerPichacky, 6).SafeTrim();
                            ls_typ_vazby2 = Data.GetNullOrData.GetString(readerPichacky, 7).SafeTrim();
                            // When `ab_dlepk` is false, the `prac_kateg` key is dropped, so rows
                            // that differ only by category merge into one `ldt_zaklad` row.
                            if (ab_dlepk == false)
                            {
                                li_poradi = new System.Nullable<int>();
                            }
                            // When `ab_dlezp` is true, the document id becomes the `zp` key, which
                            // keeps each document's rows apart. Otherwise `zp` stays null.
                            if (ab_dlezp == true)
                            {
                                li_ds = li_idc_dokl;
                            }
                            else
                            {
                                li_ds = new System.Nullable<int>();
                            }
                            // For modes 3 and 4, a row whose `prizn_aut` value is `"v"` always
                            // goes to the spreading step below, whatever its `zaklad_firma`.
                            if (ai_zpusob != 1 && ai_zpusob != 2 && ls_typ_vazby == "v")
                            {
                            }
                            else
                            {
                                // Direct path: a nonzero `zaklad_firma` is added in full to one
                                // row keyed by the `str` chosen by mode. Mode 1 uses `b.str`, mode
                                // 2 uses `a.prac_str`, and modes 3 and 4 use `c.prac_str`.
                                if (lc_zaklad_firma != 0m)
                                {
                                    switch (ai_zpusob)
                                    {
                                        case 1:
                                            ls_str = ls_prac_kateg;
                                            break;
                                        case 2:
                                            ls_str = ls_str_klic;
                                            break;
                                        default:
                                            ls_str = ls_typ_vazby2;
                                            break;
                                    }
                                    // The `DataTable.Select` filter is built by hand. Null keys
                                    // become `is null` tests, and quotes in strings are doubled so
                                    // a value like `O'B` stays inside its literal.
                                    ls_sql1 = string.Format("os_cislo={0} and cislo_pom={1}", lc_os_cislo, li_cislo_pom);
                                    if (ls_str == null)
                                    {
                                        ls_sql1 = ls_sql1 + " and str is null";
                                    }
                                    else
                                    {
                                        ls_sql1 = ls_sql1 + " and str='" + ls_str.Replace("'", "''") + "'";
                                    }
                                    if (li_poradi == null)
                                    {
                                        ls_sql1 = ls_sql1 + " and prac_kateg is null";
                                    }
                                    else
                                    {
                                        ls_sql1 = ls_sql1 + string.Format(" and prac_kateg={0}", li_poradi);
                                    }
                                    if (li_ds == null)
                                    {
                                        ls_sql1 = ls_sql1 + " and zp is null ";
                                    }
                                    else
                                    {
                                        ls_sql1 = ls_sql1 + string.Format(" and zp={0}", li_ds);
                                    }
                                    System.Data.DataRow[] ldr_r = ldt_zaklad.Select(ls_sql1);
                                    // Bases for the same key add up. For example, two rows of 500
                                    // and 300 for the same employee, job and `str` end as one row
                                    // with `zaklad` 800.
                                    if (ldr_r.Length == 0)
                                    {
                                        System.Data.DataRow ldr_r2 = ldt_zaklad.Rows.Add();
                                        ldr_r2["os_cislo"] = lc_os_cislo;
                                        ldr_r2["cislo_pom"] = li_cislo_pom;
                                        ldr_r2["str"] = ls_str;
                                        ldr_r2["prac_kateg"] = li_poradi.Int32OrDbNull();
                                        ldr_r2["zp"] = li_ds.Int32OrDbNull();
                                        ldr_r2["zaklad"] = lc_zaklad_firma;
                                        ldr_r2["castka"] = 0;
                                    }
                                    else
                                    {
                                        ldr_r[0]["zaklad"] = ldr_r[0]["zaklad"].SafeDecimal(0m) + lc_zaklad_firma;
                                    }
                                    // `continue` skips the spreading step, so a row is either
                                    // booked directly or spread, never both.
                                    continue;
                                }
                            }
                            // Spreading runs only for modes 3 and 4. It covers rows with
                            // `prizn_aut` `"v"` and rows whose `zaklad_firma` is zero. In modes 1
                            // and 2, a zero-base row adds nothing.
                            if (ai_zpusob == 3 || ai_zpusob == 4)
                            {
                                lc_zaklad = 0m;
                                li_radek = null;
                                lc_max = null;
                                Data.ParametryPrikazu parTmp = new Data.ParametryPrikazu();
                                parTmp.Add(new Data.VelmeZo("os_cislo", System.Data.DbType.Decimal, lc_os_cislo));
                                parTmp.Add(new Data.VelmeZo("cislo_pom", System.Data.DbType.Int16, li_cislo_pom));
                                parTmp.Add(new Data.VelmeZo("datum", System.Data.DbType.Date, ad_datum));
                                // Each group returned by `ls_sql2` becomes, or adds to, a row
                                // whose `zaklad` is that group's amount. `lc_zaklad` totals the
                                // groups so the gap to `zaklad_firma` can be settled afterwards.
                                using (System.Data.IDataReader readerTmp = Data.SqlPrikaz.ExecuteReader(ls_sql2, parTmp))
                                {
                                    while (readerTmp.Read())
                                    {
                                        ls_str = Data.GetNullOrData.GetString(readerTmp, 0).SafeTrim();
                                        li_id_vazby = Data.GetNullOrData.GetInt32(readerTmp, 1);
                                        ls_typ_vazby = Data.GetNullOrData.GetString(readerTmp, 2).SafeTrim();
                                        li_id_vazby2 = Data.GetNullOrData.GetInt32(readerTmp, 3);
                                        ls_typ_vazby2 = Data.GetNullOrData.GetString(readerTmp, 4).SafeTrim();
                                        lc_castka = Data.GetNullOrData.GetDecimal(readerTmp, 5, 0m);
                                        // Only mode 4 keeps the link columns. In mode 3 they are
                                        // cleared, so groups that differ only in links fall into
                                        // the same `ldt_zaklad` row.
                                        if (ai_zpusob != 4)
                                        {
                                            li_id_vazby = new System.Nullable<int>();
                                            ls_typ_vazby = null;
                                            li_id_vazby2 = new System.Nullable<int>();
                                            ls_typ_vazby2 = null;
                                        }
                                        lc_zaklad = lc_zaklad + lc_castka;
                                        ls_sql1 = string.Format("os_cislo={0} and cislo_pom={1}", lc_os_cislo, li_cislo_pom);
                                        if (ls_str == null)
                                        {
                                            ls_sql1 = ls_sql1 + " and str is null";
                                        }
                                        else
                                        {
                                            ls_sql1 = ls_sql1 + " and str='" + ls_str.Replace("'", "''") + "'";
                                        }
                                        if (li_id_vazby == null)
                                        {
                                            ls_sql1 = ls_sql1 + " and id_vazby is null";
                                        }
                                        else
                                        {
                                            ls_sql1 = ls_sql1 + string.Format(" and id_vazby={0}", li_id_vazby);
                                        }
                                        if (ls_typ_vazby == null)
                                        {
                                            ls_sql1 = ls_sql1 + " and typ_vazby is null";
                                        }
                                        else
                                        {
                                            ls_sql1 = ls_sql1 + " and typ_vazby='" + ls_typ_vazby.Replace("'", "''") + "'";
                                        }
                                        if (li_id_vazby2 == null)
                                        {
                                            ls_sql1 = ls_sql1 + " and id_vazby2 is null";
                                        }
                                        else
                                        {
                                            ls_sql1 = ls_sql1 + string.Format(" and id_vazby2={0}", li_id_vazby2);
                                        }
                                        if (ls_typ_vazby2 == null)
                                        {
                                            ls_sql1 = ls_sql1 + " and typ_vazby2 is null";
                                        }
                                        else
                                        {
                                            ls_sql1 = ls_sql1 + " and typ_vazby2='" + ls_typ_vazby2.Replace("'", "''") + "'";
                                        }
                                        // The `prac_kateg` and `zp` keys come from the current
                                        // employee row, not from the group. All groups of one
                                        // employee row therefore share them.
                                        if (li_poradi == null)
                                        {
                                            ls_sql1 = ls_sql1 + " and prac_kateg is null";
                                        }
                                        else
                                        {
                                            ls_sql1 = ls_sql1 + string.Format(" and prac_kateg={0}", li_poradi);
                                        }
                                        if (li_ds == null)
                                        {
                                            ls_sql1 = ls_sql1 + " and zp is null";
                                        }
                                        else
                                        {
                                            ls_sql1 = ls_sql1 + string.Format(" and zp={0}", li_ds);
                                        }
                                        System.Data.DataRow[] ldr_masters = ldt_zaklad.Select(ls_sql1);
                                        System.Data.DataRow ldr_r = null;
                                        if (ldr_masters.Length == 0)
                                        {
                                            ldr_r = ldt_zaklad.Rows.Add();
                                            ldr_r["os_cislo"] = lc_os_cislo;
                                            ldr_r["cislo_pom"] = li_cislo_pom;
                                            ldr_r["str"] = ls_str;
                                            if (li_id_vazby != null)
                                                ldr_r["id_vazby"] = li_id_vazby;
                                            if (ls_typ_vazby != null)
                                                ldr_r["typ_vazby"] = ls_typ_vazby;
                                            if (li_id_vazby2 != null)
                                                ldr_r["id_vazby2"] = li_id_vazby2;
                                            if (ls_typ_vazby2 != null)
                                                ldr_r["typ_vazby2"] = ls_typ_vazby2;
                                            if (li_poradi != null)
                                                ldr_r["prac_kateg"] = li_poradi;
                                            if (li_ds != null)
                                                ldr_r["zp"] = li_ds;
                                            // A new row starts with the group amount as its base
                                            // and a zero `castka`. The `castka` is filled in later
                                            // when the rate is applied.
                                            ldr_r["zaklad"] = lc_castka;
                                            ldr_r["castka"] = 0;
                                        }
                                        else
                                        {
                                            ldr_r = ldr_masters[0];
                                            ldr_r["zaklad"] = ldr_r["zaklad"].SafeDecimal(0m) + lc_castka;
                                        }
                                        // `li_radek` tracks the row that received the largest
                                        // single group amount; ties keep the earlier one. The
                                        // comparison uses the group's own sum, not the row's
                                        // running total.
                                        if (lc_max == null || lc_castka > lc_max)
                                        {
                                            li_radek = ldt_zaklad.Rows.IndexOf(ldr_r);
                                            lc_max = lc_castka;
                                        }
                                    }
                                }
                                // With no groups returned, the whole `zaklad_firma` goes to one
                                // row keyed by the employee's `a.prac_str`, because `lc_zaklad` is
                                // still 0.
                                if (li_radek == null)
                                {
                                    System.Data.DataRow ldr_r = ldt_zaklad.Rows.Add();
                                    ldr_r["os_cislo"] = lc_os_cislo;
                                    ldr_r["cislo_pom"] = li_cislo_pom;
                                    ldr_r["str"] = ls_str_klic;
                                    if (li_poradi != null)
                                        ldr_r["prac_kateg"] = li_poradi;
                                    if (li_ds != null)
                                        ldr_r["zp"] = li_ds;
                                    ldr_r["zaklad"] = lc_zaklad_firma - lc_zaklad;
                                    ldr_r["castka"] = 0;
                                }
                                else if (lc_zaklad != lc_zaklad_firma)
                                {
                                    ldt_zaklad.Rows[li_radek.Value]["zaklad"] = ldt_zaklad.Rows[li_radek.Value]["zaklad"].SafeDecimal(0m) + (lc_zaklad_firma - lc_zaklad);
                                }
                            }
                        }
                    }
                    // The same variables are reused for the document-level pass. `lc_zaklad` now
                    // sums the computed amounts, and `li_radek` and `lc_max` select the row that
                    // absorbs the difference.
                    lc_zaklad = 0m;
                    li_radek = null;
                    lc_max = null;
                    for (li_i = 0; li_i < ldt_zaklad.Rows.Count; li_i++)
                    {
                        // Each row's amount is its base times the rate, passed through
                        // `TCastka.ZdrPojSK`. For example, bases of 1000, 2000 and 3000 at a rate
                        // of 0.01 give 10, 20 and 30.
                        lc_castka = TCastka.ZdrPojSK(ldt_zaklad.Rows[li_i]["zaklad"].SafeDecimal(0m) * lc_sazbapoj);
                        ldt_zaklad.Rows[li_i]["castka"] = lc_castka;
                        lc_zaklad = lc_zaklad + lc_castka;
                        // Only the first row or a strictly larger amount can become the target. It
                        // also needs to match `as_strzaokrrozd` when that is set. While no row has
                        // matched, `lc_max` stays null, so each later row is still considered.
                        if (lc_max != null && !(lc_castka > lc_max))
                        {
                            continue;
                        }
                        if (as_strzaokrrozd == "" || as_strzaokrrozd == ldt_zaklad.Rows[li_i]["str"].SafeString())
                        {
                            li_radek = li_i;
                            lc_max = lc_castka;
                        }
                    }
                    // If the amounts miss the document total, the difference is settled. With
                    // amounts of 10, 20 and 30 and a total of 60.01, the difference of 0.01 is
                    // either added to the 30 row or booked as a separate row.
                    if (lc_zaklad != lc_castka_dokl)
                    {
                        // Adding to an existing row needs both the `ab_prictizaokrrozd` flag and a
                        // selected target row. Otherwise a new difference row is built below.
                        if (ab_prictizaokrrozd == true && li_radek != null)
                        {
                            ldt_zaklad.Rows[li_radek.Value]["castka"] = ldt_zaklad.Rows[li_radek.Value]["castka"].SafeDecimal(0m) + (lc_castka_dokl - lc_zaklad);
                        }
                        else
                        {
                            // With no target row, the keys come from outside the table. The `str`
                            // comes from `as_strzaokrrozd` or `zjistiStr`, and `prac_kateg` and
                            // `zp` come from `zjistiPK` and `zjistiZP` when the flags ask for
                            // them. A failed lookup throws with its `as_err` message.
                            if (li_radek == null)
                            {
                                if (as_strzaokrrozd != "")
                                {
                                    ls_str = as_strzaokrrozd;
                                }
                                else if (!zjistiStr(ad_datum, ref ls_str, ref as_err))
                                {
                                    throw new Exceptions.NoticeException(as_err);
                                }
                                if (ab_dlepk == true)
                                {
                                    if (!zjistiPK(ad_datum, ref li_poradi, ref as_err))
                                    {
                                        throw new Exceptions.NoticeException(as_err);
                                    }
                                    else
                                    {
                                        li_poradi = new System.Nullable<int>();
                                    }
                                }
                                // The `zp` lookup runs only for item 999. For item 989, `li_ds`
                                // keeps the value left from the last employee row, or null.
                                if (ab_dlezp == true && ai_kod == 999)
                                {
                                    li_ds = li_idc_dokl;
                                    if (!zjistiZP(ad_datum, ref li_ds, ref as_err))
                                    {
                                        throw new Exceptions.NoticeException(as_err);
                                    }
                                    else
                                    {
                                        li_ds = new System.Nullable<int>();
                                    }
                                }
                                // The link columns are cleared, so a remainder row built without a
                                // target has no links.
                                li_id_vazby = new System.Nullable<int>();
                                ls_typ_vazby = null;
                                li_id_vazby2 = new System.Nullable<int>();
                                ls_typ_vazby2 = null;
                            }
                            else
                            {
                                // With a target row, the difference row copies the target's keys.
                                // The exception is that a given `as_strzaokrrozd` overrides its
                                // `str`.
                                if (as_strzaokrrozd != "")
                                {
                                    ls_str = as_strzaokrrozd;
                                }
                                else
                                {
                                    ls_str = ldt_zaklad.Rows[li_radek.Value]["str"].SafeString();
                                }
                                li_poradi = ldt_zaklad.Rows[li_radek.Value]["prac_kateg"].SafeInt16();
                                li_id_vazby = ldt_zaklad.Rows[li_radek.Value]["id_vazby"].SafeInt32();
                                ls_typ_vazby = ldt_zaklad.Rows[li_radek.Value]["typ_vazby"].SafeString();
                                li_id_vazby2 = ldt_zaklad.Rows[li_radek.Value]["id_vazby2"].SafeInt32();
                                ls_typ_vazby2 = ldt_zaklad.Rows[li_radek.Value]["typ_vazby2"].SafeString();
                                li_ds = ldt_zaklad.Rows[li_radek.Value]["zp"].SafeInt32();
                            }
                            // The difference row gets base 0 and the whole difference as its
                            // amount. It is added after the rate pass, so its amount is not
                            // recomputed.
                            System.Data.DataRow ldr_r = ldt_zaklad.Rows.Add();
                            ldr_r["str"] = ls_str;
                            ldr_r["id_vazby"] = li_id_vazby.Int32OrDbNull();
                            ldr_r["typ_vazby"] = ls_typ_vazby.StringOrDbNull();
                            ldr_r["id_vazby2"] = li_id_vazby2.Int32OrDbNull();
                            ldr_r["typ_vazby2"] = ls_typ_vazby2.StringOrDbNull();
                            ldr_r["prac_kateg"] = li_poradi.Int32OrDbNull();
                            ldr_r["zp"] = li_ds.Int32OrDbNull();
                            ldr_r["zaklad"] = 0;
                            ldr_r["castka"] = lc_castka_dokl - lc_zaklad;
                        }
                    }
                    // All rows of this document, including any difference row, are appended to the
                    // result. The scratch table is then cleared so the next document starts with
                    // no rows and fresh indexes.
                    for (li_i = 0; li_i < ldt_zaklad.Rows.Count; li_i++)
                    {
                        System.Data.DataRow ldr_novy = anv_data.Rows.Add();
                        ldr_novy["os_cislo"] = ldt_zaklad.Rows[li_i]["os_cislo"];
                        ldr_novy["cislo_pom"] = ldt_zaklad.Rows[li_i]["cislo_pom"];
                        ldr_novy["str"] = ldt_zaklad.Rows[li_i]["str"];
                        ldr_novy["id_vazby"] = ldt_zaklad.Rows[li_i]["id_vazby"];
                        ldr_novy["typ_vazby"] = ldt_zaklad.Rows[li_i]["typ_vazby"];
                        ldr_novy["id_vazby2"] = ldt_zaklad.Rows[li_i]["id_vazby2"];
                        ldr_novy["typ_vazby2"] = ldt_zaklad.Rows[li_i]["typ_vazby2"];
                        ldr_novy["prac_kateg"] = ldt_zaklad.Rows[li_i]["prac_kateg"];
                        ldr_novy["zp"] = ldt_zaklad.Rows[li_i]["zp"];
                        ldr_novy["zaklad"] = ldt_zaklad.Rows[li_i]["zaklad"];
                        ldr_novy["castka"] = ldt_zaklad.Rows[li_i]["castka"];
                    }
                    ldt_zaklad.Rows.Clear();
                }
            }
            // Every failure path throws, so reaching this line means every document was processed
            // and its rows added to `anv_data`.
            return true;
        }
    }
}
