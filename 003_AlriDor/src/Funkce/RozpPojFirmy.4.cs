using System;
using System.Data;
using System.Text;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Funkce {
    public partial class RozpPojFirmy {

        #region ViceIco

        /// <summary>
        /// ai_kod selects the payroll code (997 or 998 are handled here), ai_zpusob the split
        /// method 1 to 4, dle_pk and dle_zp whether category and insurer stay part of each row's
        /// key, ab_pricistzaokrrozd whether a rounding gap goes into an existing row instead of a
        /// new one, and as_strzaokrrozd an optional cost centre preferred for that gap. anv_data is
        /// replaced with a new table. On every path that runs to the end the method returns true;
        /// errors surface as NoticeException.
        /// </summary>
        private bool _rozdelnaPP_ViceIco(int ai_kod, int ai_zpusob, DateTime ad_datum, bool dle_pk, bool dle_zp,
            bool ab_pricistzaokrrozd, string as_strzaokrrozd, string typ_soc_poj, ref DataTable anv_data, ref string as_err) {
            // Divisor for the per-mille rate of code 997: a zp_promile parameter of 4 becomes a
            // rate of 4 / 1000 = 0.004.
            int ii_100 = 1000;
            bool lb_prepocit;
            DateTime ld_datum_od, ld_datum, ld_datum_pom_mes;
            decimal ldc_os_cislo = 0;
            int li_cislo_pom = 0, li_zaznam_max, li_pom, li_id_podniku;
            string ls_str = null, ls_txt, ls_prizn_aut, ls_druh_pom, ls_prac_str, ls_str_pom, str_jen_duchpoj;
            string sql, ls_typ_vazby, ls_typ_vazby2;
            decimal ldc_sazba, ldc_zaklad = 0, ldc_castka, ldc_jen_duchpoj = 0;
            decimal ldc_zaklad_pom, ldc_zakl_zak, ldc_zakl_bezny;
            int? li_zp = null, li_nepoc_soc, li_id_vazby, li_id_vazby2, li_pojistne_max_row;
            decimal? ldc_pojistne_max;
            ParametryPrikazu @params;


            // Slovak customers never reach the code below; the other method's result is returned
            // as it stands.
            if (Zakaznik.IsSR()) {
                return RozdelNaPPSK_ViceIco(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp,
                    ab_pricistzaokrrozd, as_strzaokrrozd, ref anv_data, ref as_err);
            }


            // Code 999 is handed off as well, so the switch further down only ever sees 997, 998
            // or some other code, which it rejects.
            if (ai_kod == 999) {
                return Rozdelnapp999_ViceIco(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp,
                     ab_pricistzaokrrozd, as_strzaokrrozd, ref anv_data, ref as_err);
            }


            // Holds a branch number while branch amounts are computed, then the employment's
            // prac_kateg while records are read, then the branch of a row's cost centre during the
            // final split.
            int? li_pobocka_obj = null;


            // One row per branch: pojistne is the amount the branch must receive, rozdeleno the
            // sum of result-row amounts assigned to it, and max_row with max_castka the index in
            // anv_data and amount of the row that takes any rounding gap.
            DataTable lnv_Pobocky = new DataTable();
            lnv_Pobocky.Columns.Add(new DataColumn("pobocka", typeof(int)));
            lnv_Pobocky.Columns.Add(new DataColumn("pojistne", typeof(decimal)));
            lnv_Pobocky.Columns.Add(new DataColumn("rozdeleno", typeof(decimal)));
            lnv_Pobocky.Columns.Add(new DataColumn("max_castka", typeof(decimal)));
            lnv_Pobocky.Columns.Add(new DataColumn("max_row", typeof(int)));

            // ad_datum is passed through PrvniDen before any query or window calculation below
            // uses it.
            ad_datum = ad_datum.PrvniDen();

            // A null preferred cost centre becomes "", and every later test treats "" as "no
            // preference".
            if (as_strzaokrrozd == null) {
                as_strzaokrrozd = "";
            } else {
                as_strzaokrrozd = as_strzaokrrozd.Trim();
            }

            // The old table is disposed and the caller's variable, passed by ref, ends up pointing
            // to the table built by _vytvorTableColumns(false), whose columns are filled below.
            if (anv_data != null) {
                anv_data.Dispose();
            }
            anv_data = new DataTable();
            anv_data = _vytvorTableColumns(false);

            string ls_soc_poj = string.Empty;
            string ls_eo_poj = string.Empty;

            // Only code 998 is split by insurance type. ls_soc_poj is later passed to
            // _podm_typ_soc_poj, and ls_eo_poj is appended to the pichacky total query. Any
            // typ_soc_poj other than ss, sv or sr, null included, falls to "z", whose filter
            // accepts rows with no typ_vazby or with one outside those three.
            if (ai_kod == 998) {
                if (typ_soc_poj == "ss") {
                    ls_soc_poj = "ss";
                    ls_eo_poj = " and pichacky.typ_vazby='ss'";
                } else if (typ_soc_poj == "sv") {
                    ls_soc_poj = "sv";
                    ls_eo_poj = " and pichacky.typ_vazby='sv'";
                } else if (typ_soc_poj == "sr") {
                    ls_soc_poj = "sr";
                    ls_eo_poj = " and pichacky.typ_vazby='sr'";
                } else {
                    ls_soc_poj = "z";
                    ls_eo_poj = " and (pichacky.typ_vazby is null or (pichacky.typ_vazby<>'ss' and pichacky.typ_vazby<>'sv' and pichacky.typ_vazby<>'sr'))";
                }
            }

            // Overeni zpusobu dle ktereho se ma provest rozpad
            if ((ai_zpusob != 1) && ((ai_zpusob != 2) && ((ai_zpusob != 3) && (ai_zpusob != 4)))) {
                // as_err is written through the ref parameter before the throw, so the caller's
                // variable also holds the message.
                as_err = "uo_rozd_poj_firmy.of_RozdelNaPP_ViceICO(): "
                       + "Chybná identifikace způsobu rozpadu na střediska. Očekává se 1, 2, 3, nebo 4.";
                throw new NoticeException(as_err);
            }
            
        
            // anv_data collects rows for all enterprises, each tagged with id_podniku. The Select
            // calls filtered by id_podniku therefore touch only the current enterprise's rows,
            // while the final negation covers all of them.
            foreach (DataRow ro_podnik in ViceIco.PlatnePodniky2().Rows) {
                li_id_podniku = Convert.ToInt32(ro_podnik["id"]);

                // Enterprises outside the inclusive range id_min_podnik to id_max_podnik are
                // skipped and get no rows.
                if (li_id_podniku < id_min_podnik ||
                    li_id_podniku > id_max_podnik) {
                    continue;
                }

                // IdPodniku is set first in each iteration, before Init(ad_datum) runs and before
                // the idc_ rate fields are read for this enterprise.
                this.IdPodniku = li_id_podniku;

                // Months before CurrentFirstDate are read from the archive prac_zal, joined on
                // datum as well as os_cislo. Months from CurrentFirstDate on are read from
                // pracovnici.
                DateTime CurrentFirstDate = ViceIco.ObdobiPodniku(li_id_podniku, 0);

                // A value of "a", in any case, turns on the split by branch. The parameter is read
                // for today's date, not for ad_datum.
                lb_prepocit = Parametr_cti.Get("evid_pobocky", DateTime.Now.Date, li_id_podniku).ToLower() == "a";

                Init(ad_datum);

                //zjisti vyměřovací základ
                decimal? ldc_zaklad_pojisteni = null;
                {
                    li_zaznam_max = 0;

                    // The sum is the total that the split must reproduce. The count decides
                    // whether the enterprise is processed at all: with no matching pichacky rows
                    // it adds nothing to anv_data.
                    sql = "select sum(castka), count(*) from pichacky where kod =@kod and datum =@datum and id_podniku =@id_podniku" + ls_eo_poj;
                    @params = new ParametryPrikazu {
                        new VelmeZo("kod", DbType.Int16, ai_kod),
                        new VelmeZo("datum", DbType.Date, ad_datum),
                        new VelmeZo("id_podniku", DbType.Int32, li_id_podniku)
                    };

                    using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, @params)) {
                        if (dr.Read()) {
                            ldc_zaklad_pojisteni = GetNullOrData.GetDecimal(dr, 0, 0);
                            li_zaznam_max = GetNullOrData.GetInt32(dr, 1, 0);
                            // For type ss the total is compared as a magnitude. The sign is
                            // applied once at the end, where every castka of the result is
                            // negated.
                            if (typ_soc_poj == "ss" && ai_kod == 998) {
                                ldc_zaklad_pojisteni = Math.Abs(ldc_zaklad_pojisteni.SafeDecimal(0));                                
                            }
                        }
                    }
                }


                // Everything up to the end of this block runs only for enterprises that have at
                // least one pichacky row for the code and month.
                if (li_zaznam_max >= 1) {
                    switch (ai_kod) {
                        case 997:
                            // Code 997 uses a window of the month and the two before it. ad_datum
                            // in February gives December of the previous year, January gives
                            // November of the previous year, and March gives January of the same
                            // year.
                            if (ad_datum.Month < 3) {
                                ld_datum_od = new DateTime(ad_datum.Year - 1, ad_datum.Month + 10, 1);
                            } else {
                                ld_datum_od = new DateTime(ad_datum.Year, ad_datum.Month - 2, 1);
                            }
                            // The rate is the parameter divided by 1000. If StrDecNum yields null
                            // for the parameter text, the division stays null and .Value throws.
                            decimal? tmp = F_String.StrDecNum(Parametr_cti.Get("zp_promile", DateTime.Now.Date, li_id_podniku).SafeTrim());
                            ldc_sazba = (tmp / ii_100).Value;

                            ls_txt = Parametr_cti.Get("zp_mimo_kateg", DateTime.Now.Date, li_id_podniku).SafeTrim();

                            // ii_nepoc_kateg is reset for each enterprise and stays null unless
                            // zp_mimo_kateg holds an integer. Records with this prac_kateg are
                            // left out of the 997 base, both in the branch sums and in the
                            // employee loop.
                            ii_nepoc_kateg = null;
                            int ii_pom;
                            if (!string.IsNullOrEmpty(ls_txt) && int.TryParse(ls_txt, out ii_pom)) {
                                ii_nepoc_kateg = ii_pom;
                            }

                            break;
                        // Code 998 covers only the month itself. The rate follows the insurance
                        // type, and a separate rate for jen_duchpoj rows is kept for 2009 to 2011.
                        case 998:
                            ld_datum_od = ad_datum;
                            if (ls_soc_poj == "ss") {
                                ldc_sazba = idc_SazbaSPSleva.Value;
                            } else if (ls_soc_poj == "sv") {
                                ldc_sazba = idc_SazbaSPVyssi.Value;
                            } else if (ls_soc_poj == "sr") {
                                ldc_sazba = idc_ProcSP4rizika.Value;
                            } else {
                                ldc_sazba = idc_SazbaSPOrg.Value;
                            }
                            ldc_jen_duchpoj = idc_SazbaSPOrgJenDuch.Value;
                            break;
                        default:
                            // Only codes other than 997, 998 and 999 reach here, because 999
                            // returned earlier.
                            throw new NoticeException("RozpPojFirmy.RozdelNaPP_ViceICO(): "
                                                    + "Chybný kód mzdové položky.Očekává se 997, 998, nebo 999");
                    }


                    // In this part ldc_zaklad_celkem sums the branch amounts so they can be
                    // checked against the pichacky total. lnv_Pobocky is cleared so that each
                    // enterprise starts with fresh branches.
                    decimal ldc_zaklad_celkem = 0;
                    lnv_Pobocky.Rows.Clear();
                    string ls_sql_enrich = string.Empty;

                    // With branch evidence, row 0 of lnv_Pobocky gets the amount for cost centres
                    // whose stred.pobocka is null, and one further row is added per branch in
                    // inv_Pobocky.
                    if (lb_prepocit) {
                        ldc_zaklad_pom = 0;
                        if (ai_kod == 997) {
                            @params = new ParametryPrikazu();
                            // When the month is already archived, the whole window comes from
                            // prac_zal.
                            if (ad_datum < CurrentFirstDate) {
                                sql = "select sum(a.zakl_zak_poj) from pom_mes a, stred b, prac_zal c where a.os_cislo=c.os_cislo and " +
                                      "a.datum=c.datum and " +
                                      "      a.datum between @dat_od and @datum and " +
                                      "      a.prac_kateg<>@prac_kateg and a.prac_str=b.str and b.pobocka is null and c.id_podniku=@id_podniku";
                                @params.Add(new VelmeZo("dat_od", DbType.Date, ld_datum_od));
                                @params.Add(new VelmeZo("datum", DbType.Date, ad_datum));
                                @params.Add(new VelmeZo("prac_kateg", DbType.Int32, ii_nepoc_kateg));
                                @params.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));
                            } else {
                                // When the month is current, the base has two parts.
                                // ldc_zaklad_pom gets the current month from pracovnici at
                                // CurrentFirstDate, and ldc_zaklad gets the archived months from
                                // ld_datum_od up to the month before CurrentFirstDate. With
                                // CurrentFirstDate and ad_datum both in March, the archive part
                                // covers January to February.
                                sql = "select sum(a.zakl_zak_poj) from pom_mes a, stred b, pracovnici c where a.os_cislo=c.os_cislo and " +
                                      "      a.datum=@datum and " +
                                      "      a.prac_kateg<>@prac_kateg and a.prac_str=b.str and b.pobocka is null and c.id_podniku=@id_podniku";
                                @params.Add(new VelmeZo("datum", DbType.Date, CurrentFirstDate));
                                @params.Add(new VelmeZo("prac_kateg", DbType.Int32, ii_nepoc_kateg));
                                @params.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));

                                ldc_zaklad_pom = SqlPrikaz.ExecuteScalar<decimal>(sql, 0, ref @params);

                                sql = "select sum(a.zakl_zak_poj) from pom_mes a, stred b, prac_zal c " +
                                      " where a.os_cislo=c.os_cislo and " +
                                      "a.datum=c.datum and " +
                                      "      a.datum between @dat_od and @dat_do and " +
                                      "      a.prac_kateg<>@prac_kateg and a.prac_str=b.str and b.pobocka is null and c.id_podniku=@id_podniku";
                                @params = new ParametryPrikazu();
                                @params.Add(new VelmeZo("dat_od", DbType.Date, ld_datum_od));
                                @params.Add(new VelmeZo("dat_do", DbType.Date, CurrentFirstDate.AddDays(-1).PrvniDen()));
                                @params.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));
                                @params.Add(new VelmeZo("prac_kateg", DbType.Int32, ii_nepoc_kateg));
                            }
                            ldc_zaklad = SqlPrikaz.ExecuteScalar<decimal>(sql, 0, ref @params);
                        } else {
                            // For 998 the select list and the FROM/WHERE part are kept apart, so
                            // the same WHERE text can be reused below with other select lists and
                            // extra conditions.
                            ls_sql_enrich = "select sum(a.soc_zakl), sum(a.soc_zakl_bezny)";
                            sql = " from pom_mes a, stred b, ";
                            if (ad_datum >= CurrentFirstDate) {
                                sql += "pracovnici c where a.os_cislo=c.os_cislo ";
                            } else {
                                sql += "prac_zal c where a.os_cislo=c.os_cislo and a.datum=c.datum ";
                            }
                            sql += "and a.datum between @datum_od and @datum_do and a.prac_str=b.str and b.pobocka is null and c.id_podniku=@id_podniku";
                            sql += _podm_typ_soc_poj(ai_kod, ls_soc_poj, "a");

                            @params = new ParametryPrikazu();
                            @params.Add(new VelmeZo("datum_od", DbType.Date, ld_datum_od));
                            @params.Add(new VelmeZo("datum_do", DbType.Date, ad_datum));
                            @params.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));

                            decimal ldc_soc_zakl_bezny = 0;


                            ldc_zaklad = 0;
                            using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql_enrich + sql, @params)) {
                                if (dr.Read()) {
                                    ldc_zaklad = GetNullOrData.GetDecimal(dr, 0, 0);
                                    ldc_soc_zakl_bezny = GetNullOrData.GetDecimal(dr, 1, 0);
                                }

                                // ss keeps soc_zakl as it is, while sr and sv subtract
                                // soc_zakl_bezny. For z with any soc_zakl_bezny, the base is
                                // recomputed: soc_zakl of rows without bezny plus soc_zakl_bezny
                                // of rows with it. For example, rows of 20000/0 and 30000/25000
                                // give 20000 + 25000 = 45000.
                                if (ls_soc_poj == "sr"
                                     ||
                                     ls_soc_poj == "sv") {
                                    ldc_zaklad -= ldc_soc_zakl_bezny;
                                } else if (ls_soc_poj == "z") {
                                    if (ldc_soc_zakl_bezny > 0) {
                                        ls_sql_enrich = "select sum(a.soc_zakl) ";
                                        ldc_zaklad = SqlPrikaz.ExecuteScalar<decimal>(ls_sql_enrich + sql + " and (a.soc_zakl_bezny=0 or a.soc_zakl_bezny is null)", 0, ref @params);
                                        ls_sql_enrich = "select sum(a.soc_zakl_bezny) ";
                                        ldc_zaklad += SqlPrikaz.ExecuteScalar<decimal>(ls_sql_enrich + sql + " and a.soc_zakl_bezny<>0", 0, ref @params);
                                    }
                                }
                            }
                        }

                        // ldc_zaklad_pom is still 0 for 998 and for the archived 997 case, so it
                        // only adds the current-month part of 997.
                        ldc_zaklad += ldc_zaklad_pom;
                        ldc_castka = TCastka.Nahoru(ldc_zaklad * ldc_sazba);
                        ldc_zaklad_celkem += ldc_castka;

                        // This first row leaves pobocka empty. It stands for cost centres without
                        // a branch and is also the row that any unmatched cost centre falls back
                        // to in the final split.
                        DataRow ro_row = lnv_Pobocky.Rows.Add();
                        ro_row["pojistne"] = ldc_castka;
                        ro_row["rozdeleno"] = 0;

                        ls_sql_enrich = "";
                        // Each branch repeats the same sums as above, with the condition
                        // b.pobocka=@pobocka in place of b.pobocka is null.
                        for (li_pom = 0; li_pom < inv_Pobocky.Rows.Count; li_pom++) {
                            li_pobocka_obj = Convert.ToInt32(inv_Pobocky.Rows[li_pom]["pobocka"]);
                            ldc_zaklad_pom = 0;
                            @params = new ParametryPrikazu();
                            @params.Add(new VelmeZo("dat_od", DbType.Date, ld_datum_od));
                            @params.Add(new VelmeZo("dat_do", DbType.Date, ad_datum));
                            @params.Add(new VelmeZo("prac_kateg", DbType.Int32, ii_nepoc_kateg));
                            @params.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));
                            @params.Add(new VelmeZo("pobocka", DbType.Int32, li_pobocka_obj));

                            // The 997 branch rebuilds its parameters for each case, because the
                            // two cases bind different date ranges.
                            if (ai_kod == 997) {
                                if (ad_datum < CurrentFirstDate) {
                                    @params = new ParametryPrikazu();
                                    @params.Add(new VelmeZo("dat_od", DbType.Date, ld_datum_od));
                                    @params.Add(new VelmeZo("dat_do", DbType.Date, ad_datum));
                                    @params.Add(new VelmeZo("prac_kateg", DbType.Int32, ii_nepoc_kateg));
                                    @params.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));
                                    @params.Add(new VelmeZo("pobocka", DbType.Int32, li_pobocka_obj));

                                    sql = "select sum(a.zakl_zak_poj) from pom_mes a, stred b, prac_zal c where a.os_cislo=c.os_cislo and a.datum=c.datum and " +
                                          "       a.datum between @dat_od and @dat_do  and " +
                                          "       a.prac_kateg<>@prac_kateg and a.prac_str=b.str and b.pobocka=@pobocka and c.id_podniku=@id_podniku";

                                } else {
                                    // The current-month part uses its own parameter list pp, so
                                    // @params can then be rebuilt for the archived months.
                                    ParametryPrikazu pp = new ParametryPrikazu();
                                    pp.Add(new VelmeZo("dat_od", DbType.Date, CurrentFirstDate));
                                    pp.Add(new VelmeZo("prac_kateg", DbType.Int32, ii_nepoc_kateg));
                                    pp.Add(new VelmeZo("pobocka", DbType.Int32, li_pobocka_obj));
                                    pp.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));

                                    sql = "select sum(a.zakl_zak_poj) from pom_mes a, stred b, pracovnici c where a.os_cislo=c.os_cislo and  a.datum=@dat_od and " +
                                       "       a.prac_kateg<>@prac_kateg and a.prac_str=b.str and b.pobocka=@pobocka and c.id_podniku=@id_podniku";

                                    ldc_zaklad_pom = SqlPrikaz.ExecuteScalar<decimal>(sql, 0, ref pp);

                                    sql = "select sum(a.zakl_zak_poj) from pom_mes a, stred b, prac_zal c where a.os_cislo=c.os_cislo and a.datum=c.datum and " +
                                       "       a.datum between @dat_od and @dat_do and " +
                                       "       a.prac_kateg<>@prac_kateg and a.prac_str=b.str and b.pobocka=@pobocka and c.id_podniku=@id_podniku";

                                    @params = new ParametryPrikazu();
                                    @params.Add(new VelmeZo("dat_od", DbType.Date, ld_datum_od));
                                    @params.Add(new VelmeZo("dat_do", DbType.Date, CurrentFirstDate.AddDays(-1).PrvniDen()));
                                    @params.Add(new VelmeZo("prac_kateg", DbType.Int32, ii_nepoc_kateg));
                                    @params.Add(new VelmeZo("id_podniku", DbType.Int32, li_id_podniku));
                                    @params.Add(new VelmeZo("pobocka", DbType.Int32, li_pobocka_obj));

                                }
                                // For the archived case ldc_zaklad_pom was reset to 0 at the top
                                // of the loop, so only the current-month case adds a second part
                                // below.
                                ldc_zaklad = SqlPrikaz.ExecuteScalar<decimal>(sql, 0, ref @params);
                            } else {
                                ls_sql_enrich = "select sum(a.soc_zakl), sum(a.soc_zakl_bezny) ";
                                sql = " from pom_mes a, stred b, ";
                                if (ad_datum >= CurrentFirstDate) {
                                    sql += "pracovnici c where a.os_cislo=c.os_cislo ";
                                } else {
                                    sql += "prac_zal c where a.os_cislo=c.os_cislo and a.datum=c.datum ";
                                }
                                sql += "and a.datum between @dat_od and @dat_do and a.prac_str=b.str and b.pobocka =@pobocka and c.id_podniku=@id_podniku";

                                sql = sql + _podm_typ_soc_poj(ai_kod, ls_soc_poj, "a");
                                decimal ldc_soc_zakl_bezny = 0;

                                ldc_zaklad = 0;
                                using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql_enrich + sql, @params)) {
                                    if (dr.Read()) {
                                        ldc_zaklad = GetNullOrData.GetDecimal(dr, 0, 0);
                                        ldc_soc_zakl_bezny = GetNullOrData.GetDecimal(dr, 1, 0);
                                    }

                                    // Same type adjustment as for the no-branch row above, applied
                                    // to this branch's cost centres.
                                    if (ls_soc_poj == "sr"
                                          ||
                                          ls_soc_poj == "sv") {
                                        ldc_zaklad -= ldc_soc_zakl_bezny;
                                    } else if (ls_soc_poj == "z") {
                                        if (ldc_soc_zakl_bezny > 0) {
                                            ls_sql_enrich = "select sum(a.soc_zakl) ";
                                            ldc_zaklad = SqlPrikaz.ExecuteScalar<decimal>(ls_sql_enrich + sql + " and (a.soc_zakl_bezny=0 or a.soc_zakl_bezny is null)", 0, ref @params);
                                            ls_sql_enrich = "select sum(a.soc_zakl_bezny) ";
                                            ldc_zaklad += SqlPrikaz.ExecuteScalar<decimal>(ls_sql_enrich + sql + " and a.soc_zakl_bezny<>0", 0, ref @params);
                                        }
                                    }
                                }
                            }

                            ldc_zaklad += ldc_zaklad_pom;
                            // Each branch amount is rounded on its own with TCastka.Nahoru, so the
                            // sum of the branches can differ from the pichacky total. The check
                            // below closes that gap.
                            ldc_castka = TCastka.Nahoru(ldc_zaklad * ldc_sazba);
                            ldc_zaklad_celkem += ldc_castka;

                            DataRow row = lnv_Pobocky.Rows.Add();
                            row["pobocka"] = li_pobocka_obj;
                            row["pojistne"] = ldc_castka;
                            row["rozdeleno"] = 0;
                        }
                    } else {
                        // Without branch evidence one row, numbered 1, takes the whole pichacky
                        // total. The sum then matches, and every result row is assigned to this
                        // row later.
                        DataRow row = lnv_Pobocky.Rows.Add();
                        row["pobocka"] = 1;
                        row["pojistne"] = ldc_zaklad_pojisteni;
                        row["rozdeleno"] = 0;
                        ldc_zaklad_celkem = ldc_zaklad_pojisteni.Value;
                    }

                    //overeni spravnosti ziskanych castek
                    if (ldc_zaklad_celkem != ldc_zaklad_pojisteni) {
                        // Any gap between the pichacky total and the branch sum goes to the branch
                        // with the largest amount. For example, a total of 10000 with branches of
                        // 6001 and 3997 adds 2 to the 6001 branch.
                        ldc_pojistne_max = null;
                        li_pojistne_max_row = null;

                        //zjistim pobocku s nejvyssim pojistnym                    
                        for (li_pom = 0; li_pom < lnv_Pobocky.Rows.Count; li_pom++) {
                            // A row replaces the current maximum only when it is strictly larger,
                            // so on ties the first row found keeps the gap.
                            if (ldc_pojistne_max.HasValue && !(ldc_pojistne_max < lnv_Pobocky.Rows[li_pom]["pojistne"].SafeDecimal())) {
                                // do nothing
                            } else {
                                li_pojistne_max_row = li_pom;
                                ldc_pojistne_max = lnv_Pobocky.Rows[li_pom]["pojistne"].SafeDecimal(0);
                            }
                        }
                        //k pobocce s nejvyssim pojistnym pricist rozdil
                        if (li_pojistne_max_row.HasValue) {
                            lnv_Pobocky.Rows[li_pojistne_max_row.Value]["pojistne"] = lnv_Pobocky.Rows[li_pojistne_max_row.Value]["pojistne"].SafeDecimal(0) + (ldc_zaklad_pojisteni - ldc_zaklad_celkem);
                        }
                    }

                    // The employee query depends on the month and the code. An archived month
                    // reads prac_zal over the whole window. A current month for 998 reads
                    // pracovnici for that month only.
                    if (ad_datum < CurrentFirstDate) {
                        ls_sql_enrich =
                        "select a.os_cislo,a.cislo_pom,a.soc_zakl,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj,a.datum,a.druh_pom,a.zakl_zak_poj,a.jen_duchpoj, a.soc_zakl_bezny ";
                        ls_sql_enrich += "from pom_mes a, telegram b, prac_zal c where a.datum=c.datum and ";
                        ls_sql_enrich += string.Format("a.os_cislo=c.os_cislo and c.id_podniku={0} and a.os_cislo=b.os_cislo and a.datum=b.datum and a.datum between @dat_od and @dat_do ", li_id_podniku) +
                        _podm_typ_soc_poj(ai_kod, ls_soc_poj, "a") +
                        " order by a.os_cislo asc, a.cislo_pom asc";

                        ld_datum_pom_mes = ad_datum;
                    } else {
                        if (ai_kod == 998) {
                            ls_sql_enrich =
                            "select a.os_cislo,a.cislo_pom,a.soc_zakl,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj,a.datum,a.druh_pom,a.zakl_zak_poj,a.jen_duchpoj,a.soc_zakl_bezny ";
                            ls_sql_enrich += "from pom_mes a, telegram b, pracovnici c where ";
                            ls_sql_enrich += string.Format("a.os_cislo=c.os_cislo and c.id_podniku={0} and a.os_cislo=b.os_cislo and a.datum=b.datum and a.datum between @dat_od and @dat_do", li_id_podniku) +
                                _podm_typ_soc_poj(ai_kod, ls_soc_poj, "a") +
                                " order by a.os_cislo asc, a.cislo_pom asc";
                            ld_datum_pom_mes = ad_datum;
                        } else {
                            // Code 997 in a current month combines archived months from prac_zal
                            // with the current period from pracovnici at Globals.AktObdobi. The
                            // union output is ordered by its first two columns, the employee and
                            // employment numbers.
                            ls_sql_enrich = "select a.os_cislo,a.cislo_pom,a.soc_zakl,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj,a.datum,a.druh_pom,"
                                          + "a.zakl_zak_poj,a.jen_duchpoj,a.soc_zakl_bezny ";
                            ls_sql_enrich += "from pom_mes a, telegram b, prac_zal c where a.datum=c.datum and ";
                            ls_sql_enrich += string.Format("a.os_cislo=c.os_cislo and c.id_podniku={0} and a.os_cislo=b.os_cislo and " +
                                "a.datum=b.datum and a.datum between @dat_od and @dat_do ", li_id_podniku);
                            ls_sql_enrich += " union " + "select a.os_cislo,a.cislo_pom,a.soc_zakl,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj,a.datum,"
                                + "a.druh_pom,a.zakl_zak_poj,a.jen_duchpoj,a.soc_zakl_bezny ";
                            ls_sql_enrich += "from pom_mes a, telegram b, pracovnici c where ";
                            ls_sql_enrich += string.Format("a.os_cislo=c.os_cislo and c.id_podniku={0} and a.os_cislo=b.os_cislo and a.datum=b.datum and " +
                                "a.datum={1} order by 1 asc, 2 asc", li_id_podniku, SqlPrikaz.ValueToString(Globals.AktObdobi));
                            // The archived part then ends at the month before CurrentFirstDate,
                            // which becomes @dat_do below.
                            ld_datum_pom_mes = CurrentFirstDate.AddDays(-1).PrvniDen();
                        }
                    }

                    @params = new ParametryPrikazu();
                    @params.Add(new VelmeZo("dat_od", DbType.Date, ld_datum_od));
                    @params.Add(new VelmeZo("dat_do", DbType.Date, ld_datum_pom_mes));

                    using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql_enrich, @params)) {
                        while (dr.Read()) {
                            // Columns are read by position, so the order must match the select
                            // lists built above. Column 4 (prac_kateg) goes into li_pobocka_obj.
                            ldc_os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                            li_cislo_pom = GetNullOrData.GetInt16(dr, 1, 0);
                            ldc_zaklad_pom = GetNullOrData.GetDecimal(dr, 2, 0);
                            ls_prac_str = GetNullOrData.GetString(dr, 3, "").Trim();
                            li_pobocka_obj = GetNullOrData.GetInt16(dr, 4, 0);
                            ls_str_pom = GetNullOrData.GetString(dr, 5);
                            li_zp = GetNullOrData.GetInt16(dr, 6, 0);
                            ld_datum = GetNullOrData.GetDateTime(dr, 7, default(DateTime));
                            ls_druh_pom = GetNullOrData.GetString(dr, 8, "").Trim();
                            ldc_zakl_zak = GetNullOrData.GetDecimal(dr, 9, 0);
                            str_jen_duchpoj = GetNullOrData.GetString(dr, 10, "").Trim();
                            ldc_zakl_bezny = GetNullOrData.GetDecimal(dr, 11, 0);

                            if (ai_kod == 997)// u 997 je urceny zaklad z prac_kateg<>ii_nepoc_kateg
                            {
                                // For 997, records with the excluded category are skipped, and the
                                // base becomes zakl_zak_poj instead of soc_zakl.
                                if (li_pobocka_obj == ii_nepoc_kateg) {
                                    continue;
                                }
                                ldc_zaklad_pom = ldc_zakl_zak;
                            }
                            // This tests typ_soc_poj itself, so the z branch applies only when the
                            // caller passed "z" literally. The sr/sv branch subtracts
                            // soc_zakl_bezny, and the z branch uses soc_zakl_bezny whenever it is
                            // positive.
                            if (ai_kod == 998) {
                                if (typ_soc_poj == "sv" || typ_soc_poj == "sr") {
                                    ldc_zaklad_pom -= ldc_zakl_bezny;
                                } else if (typ_soc_poj == "z") {
                                    if (ldc_zakl_bezny > 0) {
                                        ldc_zaklad_pom = ldc_zakl_bezny;
                                    }
                                }
                            }

                            // Dropping category or insurer here merges records that differ only in
                            // that key into one result row.
                            if (!dle_pk) {
                                li_pobocka_obj = null;
                            }

                            if (!dle_zp) {
                                li_zp = null;
                            }

                            li_nepoc_soc = null;

                            ls_prizn_aut = null;
                            @params = new ParametryPrikazu {
                              new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                            };
                            // nepoc_soc of the employee decides, together with the method, which
                            // path the record takes below.
                            li_nepoc_soc = SqlPrikaz.ExecuteScalar<int>("select nepoc_soc from pracovnici where os_cislo =@os_cislo", 0, ref @params);

                            // ls_prizn_aut was just set to null, so it is "n" from here on.
                            if (ls_prizn_aut == null) {
                                ls_prizn_aut = "n";
                            } else {
                                ls_prizn_aut = ls_prizn_aut.Trim().ToLower();
                            }


                            // Because ls_prizn_aut is "n", the condition reduces to this: method 1
                            // or 2; or method 3 or 4 for druh_pom 4 or 6 before 2012; or nepoc_soc
                            // equal to 1; or a base of zero. Such records put their whole base on
                            // one cost centre. All other method 3 and 4 records are spread over
                            // pichacky cost centres below.
                            if ((ai_zpusob == 1) || ai_zpusob == 2
                                || ((ai_zpusob == 3 || ai_zpusob == 4)
                                    && ((ls_druh_pom == "4" || ls_druh_pom == "6") && ld_datum.Year < 2012)
                                    || (li_nepoc_soc == 1 &&
                                        (ai_kod != 997 || (ls_prizn_aut != "a" && ls_prizn_aut != "s") || ldc_zaklad_pom == 0)
                                        || (ldc_zaklad_pom == 0)))) {
                                // Method 1 takes the cost centre from telegram, while the others
                                // take the employment's own prac_str.
                                if (ai_zpusob == 1) {
                                    ls_str = ls_str_pom;
                                } else {
                                    ls_str = ls_prac_str;
                                }

                                // A result row's key is employee, employment, cost centre,
                                // category, insurer and enterprise. A null key value is matched
                                // with "is null", so that such rows can still be found again.
                                ls_sql_enrich = "os_cislo=" + ldc_os_cislo.ToString() + " and " + "cislo_pom=" + li_cislo_pom.ToString();

                                if (ls_str == null) {
                                    ls_sql_enrich += " and str is null";
                                } else {
                                    ls_sql_enrich += " and str='" + ls_str + "'";
                                }

                                if (li_pobocka_obj == null) {
                                    ls_sql_enrich += " and prac_kateg is null";
                                } else {
                                    ls_sql_enrich += " and prac_kateg=" + li_pobocka_obj.ToString();
                                }
                                if (li_zp == null) {
                                    ls_sql_enrich += " and zp is null";
                                } else {
                                    ls_sql_enrich += " and zp=" + li_zp.ToString();
                                }
                                ls_sql_enrich += string.Format(" and id_podniku={0}", li_id_podniku);


                                // If a row with the same key already exists, the base is added to
                                // it. Otherwise a new row starts with castka 0, which is filled in
                                // after all records are read.
                                DataRow[] lnv_rows = anv_data.Select(ls_sql_enrich);
                                if (lnv_rows.Length == 0) {
                                    DataRow rowI = anv_data.Rows.Add();
                                    rowI["os_cislo"] = ldc_os_cislo;
                                    rowI["cislo_pom"] = li_cislo_pom;

                                    rowI["str"] =  ls_str;
                                    rowI["prac_kateg"] = li_pobocka_obj.Int32OrDbNull();
                                    rowI["zp"] = li_zp.Int32OrDbNull();
                                    rowI["zaklad"] = ldc_zaklad_pom;
                                    rowI["jen_duchpoj"] = str_jen_duchpoj;
                                    rowI["castka"] = 0;
                                    rowI["id_podniku"] = li_id_podniku;
                                } else {
                                    if (lnv_rows[0]["zaklad"] == DBNull.Value) {
                                        lnv_rows[0]["zaklad"] = ldc_zaklad_pom;
                                    } else {
                                        lnv_rows[0]["zaklad"] = Convert.ToDecimal(lnv_rows[0]["zaklad"]) + ldc_zaklad_pom;
                                    }
                                }

                            } else if (ai_zpusob == 3 || ai_zpusob == 4) {
                                // For one employment, ldc_zaklad_celkem now sums the base spread
                                // over cost centres, and the max fields track the largest piece.
                                // Both are reused here because the branch check above is already
                                // done.
                                ldc_zaklad_celkem = 0;
                                li_pojistne_max_row = null;
                                ldc_pojistne_max = null;

                                @params = new ParametryPrikazu();
                                @params.Add(new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo));
                                @params.Add(new VelmeZo("cislo_pom", DbType.Int16, li_cislo_pom));
                                @params.Add(new VelmeZo("datum", DbType.Date, ld_datum));

                                string ls_multisazba_poradlapp = string.Empty;
                                string ls_multisazba_poradlapp_filt = string.Empty;

                                // For 998 with a type, the pichacky rows are joined to pom_mes, so
                                // that only employments matching the type condition count.
                                if (!string.IsNullOrEmpty(ls_soc_poj) && ai_kod == 998) {
                                    ls_multisazba_poradlapp = ", pom_mes";
                                    ls_multisazba_poradlapp_filt = " and a.os_cislo=pom_mes.os_cislo and a.cislo_pom=pom_mes.cislo_pom and a.datum=pom_mes.datum "
                                                                 + _podm_typ_soc_poj(ai_kod, ls_soc_poj, "pom_mes");
                                }
                                // Sums pichacky amounts of items with zap_soc 1 or 2 in the listed
                                // code ranges, per cost centre and link pair, for this employment
                                // and its month.
                                using (IDataReader dri = SqlPrikaz.ExecuteReader("select a.prac_str, a.id_vazby, a.typ_vazby, a.id_vazby2, a.typ_vazby2, sum(a.castka) from pichacky a, ciselnik b "
                                    + ls_multisazba_poradlapp
                                    + " where a.kod = b.kod and a.os_cislo =@os_cislo and a.cislo_pom =@cislo_pom and a.datum =@datum and b.zap_soc in ('1', '2') " +
                                    " and(a.kod < 900 or a.kod between 2800 and 2900 or a.kod between 3000 and 8999) "
                                    + ls_multisazba_poradlapp_filt
                                    + " group by a.prac_str, a.id_vazby, a.typ_vazby, a.id_vazby2, a.typ_vazby2 "
                                    + "order by a.prac_str, a.id_vazby, a.typ_vazby, a.id_vazby2, a.typ_vazby2 ", @params)) {
                                    while (dri.Read()) {
                                        ls_str = GetNullOrData.GetString(dri, 0, "").Trim();
                                        li_id_vazby = GetNullOrData.GetInt32(dri, 1);
                                        ls_typ_vazby = GetNullOrData.GetString(dri, 2).SafeTrim();
                                        li_id_vazby2 = GetNullOrData.GetInt32(dri, 3);
                                        ls_typ_vazby2 = GetNullOrData.GetString(dri, 4).SafeTrim();
                                        ldc_zakl_zak = GetNullOrData.GetDecimal(dri, 5, 0);
                                        ldc_zaklad_celkem += ldc_zakl_zak;

                                        // Only method 4 keeps the link columns in the key. Method
                                        // 3 clears them, so groups that differ only by link merge
                                        // into one row per cost centre.
                                        if (ai_zpusob != 4) {
                                            li_id_vazby = null;
                                            ls_typ_vazby = null;
                                            li_id_vazby2 = null;
                                            ls_typ_vazby2 = null;
                                        }

                                        ls_sql_enrich = string.Format("os_cislo={0} and cislo_pom={1}", ldc_os_cislo, li_cislo_pom);
                                        if (ls_str == null) {
                                            ls_sql_enrich += " and str is null";
                                        } else {
                                            ls_sql_enrich += " and str='" + ls_str + "'";
                                        }

                                        if (li_id_vazby == null) {
                                            ls_sql_enrich += " and id_vazby is null";
                                        } else {
                                            ls_sql_enrich += " and id_vazby=" + li_id_vazby.ToString();
                                        }

                                        if (ls_typ_vazby == null) {
                                            ls_sql_enrich += " and typ_vazby is null";
                                        } else {
                                            ls_sql_enrich += " and typ_vazby='" + ls_typ_vazby + "'";
                                        }

                                        if (li_id_vazby2 == null) {
                                            ls_sql_enrich += " and id_vazby2 is null";
                                        } else {
                                            ls_sql_enrich += " and id_vazby2=" + li_id_vazby2.ToString();
                                        }

                                        if (ls_typ_vazby2 == null) {
                                            ls_sql_enrich += " and typ_vazby2 is null";
                                        } else {
                                            ls_sql_enrich += " and typ_vazby2='" + ls_typ_vazby2 + "'";
                                        }

                                        if (li_pobocka_obj == null) {
                                            ls_sql_enrich += " and prac_kateg is null";
                                        } else {
                                            ls_sql_enrich += " and prac_kateg=" + li_pobocka_obj.ToString();
                                        }
                                        if (li_zp == null) {
                                            ls_sql_enrich += " and zp is null";
                                        } else {
                                            ls_sql_enrich += " and zp=" + li_zp.ToString();
                                        }
                                        ls_sql_enrich += string.Format(" and id_podniku={0}", li_id_podniku);

                                        // Same lookup as in the simple path, with the four link
                                        // columns added to the key.
                                        DataRow[] lnv_rows = anv_data.Select(ls_sql_enrich);

                                        DataRow rowF = null;
                                        if (lnv_rows.Length == 0) {
                                            rowF = anv_data.Rows.Add();
                                            rowF["os_cislo"] = ldc_os_cislo;
                                            rowF["cislo_pom"] = li_cislo_pom;
                                            rowF["str"] = ls_str;
                                            rowF["id_vazby"] = li_id_vazby.Int32OrDbNull();
                                            rowF["typ_vazby"] = ls_typ_vazby.StringOrDbNull();
                                            rowF["id_vazby2"] = li_id_vazby2.Int32OrDbNull();
                                            rowF["typ_vazby2"] = ls_typ_vazby2.StringOrDbNull();
                                            rowF["prac_kateg"] = li_pobocka_obj.Int32OrDbNull();
                                            rowF["zp"] = li_zp.Int32OrDbNull();
                                            rowF["zaklad"] = ldc_zakl_zak;
                                            rowF["jen_duchpoj"] = str_jen_duchpoj;
                                            rowF["castka"] = 0;
                                            rowF["id_podniku"] = li_id_podniku;
                                        } else {
                                            rowF = lnv_rows[0];
                                            if (rowF["zaklad"] != DBNull.Value) {
                                                rowF["zaklad"] = rowF["zaklad"].SafeDecimal(0) + ldc_zakl_zak;
                                            } else {
                                                rowF["zaklad"] = ldc_zakl_zak;
                                            }
                                        }

                                        // ldc_pojistne_max is null for the first group, and a
                                        // comparison with null is false, so the first group always
                                        // becomes the maximum. Later groups replace it only when
                                        // strictly larger.
                                        if (ldc_zakl_zak <= ldc_pojistne_max) {
                                            // do nothing
                                        } else {
                                            li_pojistne_max_row = anv_data.Rows.IndexOf(rowF);
                                            ldc_pojistne_max = ldc_zakl_zak;
                                        }
                                    }
                                }// end using

                                @params = new ParametryPrikazu();
                                @params.Add(new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo));
                                @params.Add(new VelmeZo("cislo_pom", DbType.Int32, li_cislo_pom));
                                @params.Add(new VelmeZo("datum", DbType.Date, ld_datum));
                                // Code 901 amounts marked prizn_aut 'o' are added as further base
                                // per cost centre. These rows carry no link values.
                                using (IDataReader dri = SqlPrikaz.ExecuteReader("select prac_str,sum(castka) "
                                    + "from pichacky where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum and kod=901 and prizn_aut='o' "
                                    + "group by prac_str order by prac_str", @params)) {
                                    while (dri.Read()) {
                                        ls_str = GetNullOrData.GetString(dri, 0, "").Trim();
                                        ldc_zakl_zak = GetNullOrData.GetDecimal(dri, 1, 0);

                                        // The amount is turned back into a base by dividing by the
                                        // employee rate idc_SazbaSPZam. For example, 650 at a rate
                                        // of 0.065 gives 10000.
                                        ldc_zakl_zak = TCastka.Round(ldc_zakl_zak / idc_SazbaSPZam.Value);
                                        ldc_zaklad_celkem += ldc_zakl_zak;

                                        ls_sql_enrich = "os_cislo=" + ldc_os_cislo.ToString() + " and " + "cislo_pom=" + li_cislo_pom.ToString();
                                        if (ls_str == null) {
                                            ls_sql_enrich += " and str is null";
                                        } else {
                                            ls_sql_enrich += " and str='" + ls_str + "'";
                                        }
                                        ls_sql_enrich += " and id_vazby is null and typ_vazby is null and id_vazby2 is null and typ_vazby2 is null";

                                        if (li_pobocka_obj == null) {
                                            ls_sql_enrich += " and prac_kateg is null";
                                        } else {
                                            ls_sql_enrich += " and prac_kateg=" + li_pobocka_obj.ToString();
                                        }
                                        if (li_zp == null) {
                                            ls_sql_enrich += " and zp is null";
                                        } else {
                                            ls_sql_enrich += " and zp=" + li_zp.ToString();
                                        }

                                        ls_sql_enrich += string.Format(" and id_podniku={0}", li_id_podniku);
                                        DataRow[] lnv_rows = anv_data.Select(ls_sql_enrich);

                                        DataRow rowF = null;
                                        if (lnv_rows.Length == 0) {
                                            rowF = anv_data.Rows.Add();
                                            rowF["os_cislo"] = ldc_os_cislo;
                                            rowF["cislo_pom"] = li_cislo_pom;
                                            rowF["str"] = ls_str;
                                            rowF["prac_kateg"] = li_pobocka_obj.Int32OrDbNull();
                                            rowF["zp"] = li_zp.Int32OrDbNull();
                                            rowF["zaklad"] = ldc_zakl_zak;
                                            rowF["jen_duchpoj"] = str_jen_duchpoj;
                                            rowF["castka"] = 0;
                                            rowF["id_podniku"] = li_id_podniku;
                                        } else {
                                            rowF = lnv_rows[0];
                                            if (rowF["zaklad"] != DBNull.Value) {
                                                rowF["zaklad"] = Convert.ToDecimal(rowF["zaklad"]) + ldc_zakl_zak;
                                            } else {
                                                rowF["zaklad"] = ldc_zakl_zak;
                                            }
                                        }


                                        //najdu řádek s max
                                        if (ldc_zakl_zak <= ldc_pojistne_max) {
                                            // do nothing
                                        } else {
                                            li_pojistne_max_row = anv_data.Rows.IndexOf(rowF);
                                            ldc_pojistne_max = ldc_zakl_zak;
                                        }
                                    }
                                }

                                //pokud neni zadny řádek, přidej ho
                                if (li_pojistne_max_row == null) {
                                    // With no pichacky groups at all, the whole base of the
                                    // employment goes to one row under its prac_str, because
                                    // ldc_zaklad_celkem is still 0.
                                    DataRow row2 = anv_data.Rows.Add();
                                    row2["os_cislo"] = ldc_os_cislo;
                                    row2["cislo_pom"] = li_cislo_pom;
                                    row2["str"] = ls_prac_str;
                                    row2["prac_kateg"] = li_pobocka_obj.Int32OrDbNull();
                                    row2["zp"] = li_zp.Int32OrDbNull();
                                    row2["zaklad"] = ldc_zaklad_pom - ldc_zaklad_celkem;
                                    row2["jen_duchpoj"] = str_jen_duchpoj;
                                    row2["castka"] = 0;
                                    row2["id_podniku"] = li_id_podniku;
                                } else {
                                    // The part of the employment's base not covered by the groups
                                    // is added to the largest group. For example, a base of 30000
                                    // with groups of 18000 and 11500 adds 500 to the 18000 row.
                                    if (ldc_zaklad_celkem != ldc_zaklad_pom) {
                                        anv_data.Rows[li_pojistne_max_row.Value]["zaklad"] = anv_data.Rows[li_pojistne_max_row.Value]["zaklad"].SafeDecimal(0)
                                            + (ldc_zaklad_pom - ldc_zaklad_celkem);
                                    }
                                }
                            }
                        }
                    }// end using

                    // From here ldc_zaklad_celkem and the max fields are reset again; the
                    // per-branch tracking now lives in lnv_Pobocky.
                    ldc_zaklad_celkem = 0;
                    li_pojistne_max_row = null;
                    ldc_pojistne_max = null;

                    // Only this enterprise's rows are priced, so rows of earlier enterprises keep
                    // their amounts.
                    DataRow[] lnv_rows2 = anv_data.Select(string.Format("id_podniku={0}", li_id_podniku));

                    for (li_zaznam_max = 0; li_zaznam_max < lnv_rows2.Length; li_zaznam_max++) {
                        // For 998 in the years 2009 to 2011, rows flagged jen_duchpoj "a" use the
                        // separate rate. All other rows use ldc_sazba, and each row is rounded
                        // with TCastka.Round.
                        if (ai_kod == 998 && ad_datum.Year >= 2009 && lnv_rows2[li_zaznam_max]["jen_duchpoj"].ToString() == "a"
                            && ad_datum.Year < 2012) {
                            ldc_castka = TCastka.Round(Convert.ToDecimal(lnv_rows2[li_zaznam_max]["zaklad"]) * ldc_jen_duchpoj);
                        } else {
                            ldc_castka = TCastka.Round(Convert.ToDecimal(lnv_rows2[li_zaznam_max]["zaklad"]) * ldc_sazba);
                        }
                        lnv_rows2[li_zaznam_max]["castka"] = ldc_castka;

                        //najdu řádek s korespondující pobočkou
                        if (lb_prepocit) {
                            // ToString turns a DBNull cost centre into "", which then finds no
                            // branch and falls back to row 0.
                            ls_str = lnv_rows2[li_zaznam_max]["str"].ToString();
                            if (ls_str != null) {
                                @params = new ParametryPrikazu();
                                @params.Add(new VelmeZo("str", DbType.String, ls_str));

                                // The cost centre's branch from stred is matched to a row in
                                // lnv_Pobocky. A missing branch, or one without its own row, falls
                                // back to row 0.
                                li_pobocka_obj = SqlPrikaz.ExecuteScalar<int>("select pobocka from stred where str=@str", ref @params);
                                if (li_pobocka_obj == null) {
                                    li_pom = 0;
                                } else {
                                    DataRow[] lnvPobockaRows = lnv_Pobocky.Select(string.Format("pobocka={0}", li_pobocka_obj));

                                    if (lnvPobockaRows.Length == 0) {
                                        li_pom = 0;
                                    } else {
                                        li_pom = lnv_Pobocky.Rows.IndexOf(lnvPobockaRows[0]);
                                    }
                                }
                            } else {
                                li_pom = 0;
                            }
                        } else {
                            li_pom = 0;
                        }

                        // lnv_Pobocky always has at least row 0 here, because both ways of filling
                        // it add a row.
                        lnv_Pobocky.Rows[li_pom]["rozdeleno"] = lnv_Pobocky.Rows[li_pom]["rozdeleno"].SafeDecimal(0) + ldc_castka;

                        // The first row assigned to a branch always becomes its candidate. A later
                        // row replaces it only when its amount is strictly larger and, if a
                        // preferred cost centre is set, the row belongs to that cost centre.
                        if (lnv_Pobocky.Rows[li_pom]["max_castka"] == DBNull.Value ||
                            (ldc_castka > lnv_Pobocky.Rows[li_pom]["max_castka"].SafeDecimal(0)
                            && (as_strzaokrrozd == "" || as_strzaokrrozd == lnv_rows2[li_zaznam_max]["str"].SafeString()))) {
                            lnv_Pobocky.Rows[li_pom]["max_row"] = anv_data.Rows.IndexOf(lnv_rows2[li_zaznam_max]);
                            lnv_Pobocky.Rows[li_pom]["max_castka"] = ldc_castka;
                        }
                    }

                    //overeni spravnosti ziskanych castek
                    li_pojistne_max_row = null;
                    // Each branch whose assigned rows do not add up to its amount gets the
                    // difference. For example, a branch of 5000 with rows rounding to 4999 leaves
                    // 1 to place.
                    for (li_pom = 0; li_pom < lnv_Pobocky.Rows.Count; li_pom++) {
                        if (lnv_Pobocky.Rows[li_pom]["rozdeleno"].SafeDecimal(0) != lnv_Pobocky.Rows[li_pom]["pojistne"].SafeDecimal(0)) {
                            li_pojistne_max_row = lnv_Pobocky.Rows[li_pom]["max_row"].SafeInt32();
                            // With ab_pricistzaokrrozd and a candidate row, the difference is
                            // added to that row's castka. Otherwise a separate row carrying only
                            // the difference is created below.
                            if (ab_pricistzaokrrozd && li_pojistne_max_row != null) {
                                anv_data.Rows[li_pojistne_max_row.Value]["castka"] = anv_data.Rows[li_pojistne_max_row.Value]["castka"].SafeDecimal(0)
                                    + (lnv_Pobocky.Rows[li_pom]["pojistne"].SafeDecimal(0) - lnv_Pobocky.Rows[li_pom]["rozdeleno"].SafeDecimal(0));
                            } else {
                                //no max row
                                if (li_pojistne_max_row == null) {
                                    // With no candidate row, the new row's cost centre is the
                                    // preferred one, or else the one zjistiStr returns for the
                                    // branch. If zjistiStr fails, its message is thrown.
                                    if (as_strzaokrrozd != "") {
                                        ls_str = as_strzaokrrozd;
                                    } else if (!zjistiStr(ad_datum, lnv_Pobocky.Rows[li_pom]["pobocka"].SafeInt32(), lb_prepocit,
                                     ref ls_str, ref as_err)) {
                                        throw new NoticeException(as_err);
                                    }

                                    // The category comes from zjistiPK when dle_pk is set and is
                                    // empty otherwise. A failure is thrown as NoticeException.
                                    if (dle_pk) {
                                        if (!zjistiPK(ad_datum, ref li_pobocka_obj, ref as_err)) {
                                            throw new NoticeException(as_err);
                                        }
                                    } else {
                                        li_pobocka_obj = null;
                                    }

                                    if (dle_zp && ai_kod == 999) {
                                        if (!zjistiZP(ad_datum, ref li_zp, ref as_err)) {
                                            throw new NoticeException(as_err);
                                        }
                                        li_zp = null;
                                    }

                                    // A row built without a candidate never carries link values.
                                    li_id_vazby = null;
                                    ls_typ_vazby = null;
                                    li_id_vazby2 = null;
                                    ls_typ_vazby2 = null;
                                } else {
                                    // With a candidate row, the new row copies its category, links
                                    // and insurer. The cost centre is copied too unless a
                                    // preferred one is set.
                                    if (as_strzaokrrozd != "") {
                                        ls_str = as_strzaokrrozd;
                                    } else {
                                        ls_str = anv_data.Rows[li_pojistne_max_row.Value]["str"].ToString();
                                    }

                                    li_pobocka_obj = anv_data.Rows[li_pojistne_max_row.Value]["prac_kateg"].SafeInt32();
                                    li_id_vazby = anv_data.Rows[li_pojistne_max_row.Value]["id_vazby"].SafeInt32();
                                    ls_typ_vazby = anv_data.Rows[li_pojistne_max_row.Value]["typ_vazby"].SafeString();
                                    li_id_vazby2 = anv_data.Rows[li_pojistne_max_row.Value]["id_vazby2"].SafeInt32();
                                    ls_typ_vazby2 = anv_data.Rows[li_pojistne_max_row.Value]["typ_vazby2"].SafeString();
                                    li_zp = anv_data.Rows[li_pojistne_max_row.Value]["zp"].SafeInt32();
                                }

                                // The difference row has no os_cislo or cislo_pom, a base of 0 and
                                // castka equal to pojistne minus rozdeleno for the branch.
                                DataRow row = anv_data.Rows.Add();
                                row["str"] = ls_str;
                                row["id_vazby"] = li_id_vazby.Int32OrDbNull();
                                row["typ_vazby"] = ls_typ_vazby.StringOrDbNull();
                                row["id_vazby2"] = li_id_vazby2.Int32OrDbNull();
                                row["typ_vazby2"] = ls_typ_vazby2.StringOrDbNull();
                                row["prac_kateg"] = li_pobocka_obj.Int32OrDbNull();
                                row["zp"] = li_zp.Int32OrDbNull();
                                row["zaklad"] = 0;
                                row["castka"] =
                                    lnv_Pobocky.Rows[li_pom]["pojistne"].SafeDecimal() - lnv_Pobocky.Rows[li_pom]["rozdeleno"].SafeDecimal();
                                row["id_podniku"] = li_id_podniku;
                            }
                        }
                    }
                } //endif li_zaznam_max>=1
            }

            // After all enterprises are done, for type ss every castka in the result is negated,
            // including difference rows.
            if (typ_soc_poj == "ss" && ai_kod == 998) {
                foreach (DataRow anv_row in anv_data.Rows) {
                    anv_row["castka"] = anv_row["castka"].SafeDecimal(0) * -1;
                }
            }

            // Errors are raised as NoticeException instead of returning false, so a call that
            // returns always returns true.
            return true;
        }

        #endregion

    }
}
