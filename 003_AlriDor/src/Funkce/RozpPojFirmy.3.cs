/*
 * Splits one month's company-paid insurance total, booked in pichacky under code 997 or 998, into
 * anv_data rows keyed by os_cislo, cislo_pom and str, plus prac_kateg, zp and the vazby columns
 * depending on the flags. The total is first spread over inv_ReportPojZak buckets, whose premiums
 * are pom_mes bases times a rate, adjusted so they add up to the total. Each employment's base
 * then goes to anv_data rows built from pom_mes, telegram or pichacky. Each row's castka becomes
 * its rounded base times the rate, and each bucket's rounding leftover goes to its largest row or
 * to a new row. Slovak customers and code 999 are handed to other methods.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using System;
using System.Data;
using System.Linq;
using System.Text;


namespace AlriDor.Funkce
{
    public partial class RozpPojFirmy
    {
        /// <summary>
        /// ai_zpusob (1 to 4) decides whether an employment's whole base goes to one str or is
        /// split by its pichacky amounts, and dle_pk and dle_zp decide whether prac_kateg and zp
        /// stay part of the row key. ab_pricistzaokrrozd sends rounding leftovers into an existing
        /// row rather than a new one. A non-empty as_strzaokrrozd limits which str may receive
        /// them. anv_data is replaced, not appended to. Every failure set up here puts its message
        /// in as_err first and then throws, so the false return value is never produced in this
        /// body.
        /// </summary>
        private bool _rozdelnaPP(int ai_kod, int ai_zpusob, 
            DateTime ad_datum, bool dle_pk, bool dle_zp, bool ab_pricistzaokrrozd, string as_strzaokrrozd, string typ_soc_poj,
            ref DataTable anv_data, ref string as_err)
        {
            // Divisor for the zp_promile parameter in the 997 case: a stored value of 9 becomes a
            // multiplier of 0.009, and every later base is multiplied by that.
            int li_zoprme = 1000;


            bool lb_evid_pobocky;
            DateTime ldt_DatumOd;
            DateTime ldt_datum;
            decimal ldc_os_cislo;
            int li_cislo_pom;
            int li_posun;
            // Row count of the pichacky total query; below 1 the method stops early with an empty
            // result.
            long pocetVet = 0;
            string ls_w0;
            string ls_w1;
            string ls_w2 = string.Empty;
            string ls_w3;
            string ls_w4;
            string ls_w5;
            string ls_telegram_str;
            string ls_jen_duchpoj;
            string typ_soc_poj_ucel = string.Empty;
            string ls_typ_vazby = string.Empty;
            string ls_typ_vazby2 = string.Empty;
            string ls_w6;
            string ls_w7;
            decimal celkem_pojistne;
            // Multiplier applied to every base, both for bucket premiums and for row castka,
            // chosen by ai_kod and typ_soc_poj in the switch below.
            decimal ldc_sazba = 0;
            // Alternative multiplier used only for 998 rows with jen_duchpoj "a" in the years 2009
            // to 2011.
            decimal ldc_sazbaDuch = 0;

            decimal ldc_prispevky;
            decimal ldc_w3;
            decimal ldc_w4;
            decimal ldc_w8, ldc_w10;
            decimal ldc_w14;
            decimal ldc_zakl_zak_poj;
            decimal ldc_soc_zakl_bezny;

            // Per-bucket bookkeeping table: the expected premium of a group of rows, how much has
            // been distributed to it so far, and the row of anv_data that received its largest
            // castka.
            DataTable inv_ReportPojZak;

            int? ii_prac_kateg = null;
            int? ii_zp = null;
            int? ii_nepoc_soc;
            int? inl_id_vazby = null;
            int? inl_id_vazby2 = null;
            int? ii_pobocka;

            int? max_rowindex;
            int? li_maxrindex;
            decimal? ldc_maxv;

            // Slovak customers take their own path, which gets no typ_soc_poj argument.
            if (Zakaznik.IsSR())
            {
                return RozdelNaPPSK(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, ref anv_data, ref as_err);
            }
            // Code 999 is handled by Rozdelnapp999 and never reaches the bucket logic below.
            if (ai_kod == 999)
            {
                return Rozdelnapp999(ai_kod, ai_zpusob, ad_datum, dle_pk, dle_zp, ab_pricistzaokrrozd, as_strzaokrrozd, ref anv_data, ref as_err);
            }

            // Only the exact letter "a" (any case) turns on one bucket per pobocka; any other
            // value of the parameter selects the single-bucket path, unless the customer is
            // VALNETEC, which is checked first.
            lb_evid_pobocky = Parametr_cti.Get("evid_pobocky").ToLower() == "a";


            // Columns: pobocka identifies the bucket (DBNull for stred rows without one), pojistne
            // is the bucket's target, rozdeleno sums the castka values assigned to it, and
            // max_castka and max_row remember the largest castka and its index in the row array.
            inv_ReportPojZak = new DataTable();
            inv_ReportPojZak.Columns.Add(new DataColumn("pobocka", typeof(int)));
            inv_ReportPojZak.Columns.Add(new DataColumn("pojistne", typeof(decimal)));
            inv_ReportPojZak.Columns.Add(new DataColumn("rozdeleno", typeof(decimal)));
            inv_ReportPojZak.Columns.Add(new DataColumn("max_castka", typeof(decimal)));
            inv_ReportPojZak.Columns.Add(new DataColumn("max_row", typeof(int)));

            // All queries compare datum with this normalised date, so it must be adjusted before
            // any parameters are built from it.
            ad_datum = ad_datum.PrvniDen();

            // Init runs before any of the idc_ rate fields or inv_Pobocky are read further down.
            Init(ad_datum);
            // Normalised so the later comparisons with "" work: null and whitespace-only both mean
            // that no str restriction applies.
            if (as_strzaokrrozd == null)
            {
                as_strzaokrrozd = "";
            }
            else
            {
                as_strzaokrrozd = as_strzaokrrozd.SafeTrim();
            }

            // A fresh table from _vytvorTableColumns replaces whatever the caller passed in, so
            // even the early return hands back an empty table with the expected columns.
            anv_data = _vytvorTableColumns(false);


            //Získání objemu pojistného, který se bude rozpadat na střediska
            //========================================================

            celkem_pojistne = 0;
            // The total to distribute is the sum of castka for this code and month, and the count
            // tells whether anything was booked at all.
            string sQuery = @" select 
                                    sum(castka),
                                    count(*) 
                                from pichacky 
                                where kod = @kod 
                                    and datum = @datum";

            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("kod", DbType.Int32, ai_kod),
                new VelmeZo("datum", DbType.Date, ad_datum),
            };
            // For 998 the total is narrowed to one typ_vazby. typ_soc_poj_ucel keeps the chosen
            // letters and is later passed to _podm_typ_soc_poj. For 997 it stays empty.
            if (ai_kod == 998)
            {
                if (typ_soc_poj == "ss")
                {
                    typ_soc_poj_ucel = "ss";
                    sQuery += @" and pichacky.typ_vazby='ss'";
                }
                else if (typ_soc_poj == "sv")
                {
                    typ_soc_poj_ucel = "sv";
                    sQuery += @" and pichacky.typ_vazby='sv'";
                }
                else if(typ_soc_poj == "sr")
                {
                    typ_soc_poj_ucel = "sr";
                    sQuery += @" and pichacky.typ_vazby='sr'";
                }
                else
                {
                    typ_soc_poj_ucel = "z";
                    // Every typ_soc_poj other than ss, sv and sr, including null, is treated as
                    // "z" and takes the rows whose typ_vazby is null or none of the three.
                    sQuery += @" and (pichacky.typ_vazby is null or (pichacky.typ_vazby<>'ss' and pichacky.typ_vazby<>'sv' and pichacky.typ_vazby<>'sr' ))";
                }
            }
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sQuery, parametry))
            {
                if (reader.Read())
                {
                    celkem_pojistne = reader.GetDecimal(0, 0);
                    pocetVet = reader.GetInt32(1, 0);

                    // The ss total is turned positive so the whole calculation runs on positive
                    // amounts. The last loop flips the sign of every castka back.
                    if (typ_soc_poj == "ss" && ai_kod == 998)
                    {
                        celkem_pojistne = Math.Abs(celkem_pojistne);
                    }
                }
            }

            // With no pichacky rows the method returns true and leaves anv_data empty; no rates or
            // buckets are computed.
            if (pocetVet < 1)
            {
                return true;
            }


            // ldt_DatumOd is assigned in both valid cases, and the default throws, so it is always
            // set for the later queries.
            switch (ai_kod)
            {
            case 997:
                // Start of the pom_mes window for 997: both branches place it before ad_datum, so
                // the later between @dat_od and @datum queries sum several months, while 998 uses
                // only the current month.
                if (ad_datum.Month < 3)
                    ldt_DatumOd = ad_datum.AddYears(-1).PrvniDen().AddMonths(10);
                else
                    ldt_DatumOd = ad_datum.PrvniDen().AddMonths(-2);
                // The parameter is read as of today's date, not ad_datum. .Value throws if
                // StrDecNum gives no number.
                ldc_sazba = (F_String.StrDecNum(Parametr_cti.Get("zp_promile", DateTime.Now.Date, 0).SafeTrim()) / li_zoprme).Value;

                // ii_nepoc_kateg is reset on each call and stays null when zp_mimo_kateg is empty
                // or not an integer, so no category is excluded by the main loop.
                ii_nepoc_kateg = null;
                string ls_nepocKateg = Parametr_cti.Get("zp_mimo_kateg", DateTime.Now.Date, 0).SafeTrim();
                if (!string.IsNullOrEmpty(ls_nepocKateg) && int.TryParse(ls_nepocKateg, out int li_nepocKateg))
                {
                    ii_nepoc_kateg = li_nepocKateg;
                }
                break;

            // The rate is picked by typ_soc_poj; anything other than ss, sv and sr gets
            // idc_SazbaSPOrg, matching the "z" filter above.
            case 998: //Pojistné na sociální zabezpečení
                ldt_DatumOd = ad_datum;
                if (typ_soc_poj == "ss")
                {
                    ldc_sazba = idc_SazbaSPSleva.Value;
                }
                else if (typ_soc_poj == "sv")
                {
                    ldc_sazba = idc_SazbaSPVyssi.Value;
                }
                else if (typ_soc_poj == "sr")
                {
                    ldc_sazba = idc_ProcSP4rizika.Value;
                }
                else
                {
                    ldc_sazba = idc_SazbaSPOrg.Value;
                }
                // Taken for every 998 call, but used only by the row loop's 2009 to 2011 rule for
                // jen_duchpoj rows.
                ldc_sazbaDuch = idc_SazbaSPOrgJenDuch.Value;
                break;

            // Any other code stops here with a NoticeException after as_err is filled.
            default:
                as_err = "uo_rozd_poj_firmy.of_RozdelNaPP(): Chybný kód mzdové položky. Očekává se 997, 998, nebo 999.";
                throw new NoticeException(as_err);
            }

            // Sum of all bucket premiums. Compared with celkem_pojistne to see whether the buckets
            // need adjusting.
            ldc_prispevky = 0;	// Součet pojistného rozpadeného na střediška (testovací veličina)


            //Select hrubou mzdu odpovídající poji poj. firmy (platí pro 997 i 998)
            if (Zakaznik.IsCurrent("VALNETEC"))
            {
                // VALNETEC always gets exactly two buckets, split on rozp_kateg S or T versus the
                // rest. 997 sums zakl_zak_poj without the excluded category, and 998 sums soc_zakl
                // filtered by _podm_typ_soc_poj.
                if (ai_kod == 997)
                {
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                        new VelmeZo("datum", DbType.Date, ad_datum),
                        new VelmeZo("Nepoc_Kateg", DbType.Int32, ii_nepoc_kateg),
                    };
                    ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(@"select sum(zakl_zak_poj) 
                                from pom_mes 
                                where datum between @dat_od and @datum 
                                    and prac_kateg<>@Nepoc_Kateg 
                                    and rozp_kateg in('S', 'T')", 0, ref parametry);
                }
                else
                {
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                        new VelmeZo("datum", DbType.Date, ad_datum)
                    };
                    ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(@"select sum(soc_zakl) 
                                from pom_mes 
                                where datum between @dat_od and @datum 
                                    and rozp_kateg in('S', 'T')" + _podm_typ_soc_poj(ai_kod, typ_soc_poj_ucel, "pom_mes"), 0, ref parametry);
                }
                // Each bucket premium is its base times the rate, rounded by TCastka.Nahoru. For
                // example, a base of 100000 at 0.009 gives 900.
                ldc_w10 = TCastka.Nahoru(ldc_w8 * ldc_sazba);
                ldc_prispevky += ldc_w10;

                //str
                DataRow dr = inv_ReportPojZak.Rows.Add();
                // The VALNETEC bucket for rozp_kateg S/T. It must stay at index 0, because li_posun
                // 0 points at it further down.
                dr["pobocka"] = 1;
                dr["pojistne"] = ldc_w10;
                dr["rozdeleno"] = 0;
                if (ai_kod == 997)
                {
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                        new VelmeZo("ad_datum", DbType.Date, ad_datum),
                        new VelmeZo("Nepoc_Kateg", DbType.Int32, ii_nepoc_kateg)
                    };
                    // Complement of the S/T query: rows with null rozp_kateg or any value other
                    // than S and T, so between them the two buckets cover every pom_mes row in the
                    // window.
                    ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(@"select sum(zakl_zak_poj) 
                                from pom_mes 
                                where datum between @dat_od and @ad_datum 
                                    and prac_kateg<>@Nepoc_Kateg 
                                    and(rozp_kateg is null 
                                    or rozp_kateg not in ('S', 'T')) ", 0, ref parametry);
                }
                else
                {
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                        new VelmeZo("ad_datum", DbType.Date, ad_datum)
                    };
                    ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(@"select sum(soc_zakl) 
                                from pom_mes 
                                where datum between @dat_od and @ad_datum 
                                    and(rozp_kateg is null 
                                    or rozp_kateg not in ('S', 'T')) " + _podm_typ_soc_poj(ai_kod, typ_soc_poj_ucel, "pom_mes"), 0, ref parametry);
                }
                ldc_w10 = TCastka.Nahoru(ldc_w8 * ldc_sazba);
                ldc_prispevky += ldc_w10;

                //pobzak
                dr = inv_ReportPojZak.Rows.Add();
                // The VALNETEC bucket for every other rozp_kateg. It must stay at index 1 to match
                // li_posun 1.
                dr["pobocka"] = 2;
                dr["pojistne"] = ldc_w10;
                dr["rozdeleno"] = 0;

            }
            else if (lb_evid_pobocky)
            {
                // With pobocka tracking, one bucket covers stred rows with no pobocka and one
                // bucket is added per inv_Pobocky row. Each base is joined through prac_str to
                // stred.
                if (ai_kod == 997)
                {
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                        new VelmeZo("ad_datum", DbType.Date, ad_datum),
                        new VelmeZo("Nepoc_Kateg", DbType.Int32, ii_nepoc_kateg)
                    };
                    ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(@"select sum(a.zakl_zak_poj) 
                                from pom_mes a, stred b 
                                where a.datum between @dat_od and @ad_datum 
                                    and a.prac_kateg<>@Nepoc_Kateg 
                                    and a.prac_str = b.str 
                                    and b.pobocka is null", 0, ref parametry);
                }
                else
                {
                    // ldc_w4 holds the soc_zakl_bezny sum. It is cleared so an empty result leaves
                    // both sums at 0.
                    ldc_w4 = 0;
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                        new VelmeZo("ad_datum", DbType.Date, ad_datum)
                    };
                    ldc_w8 = 0;
                    ls_w0 = @"select sum(a.soc_zakl), sum(a.soc_zakl_bezny)";
                    // Shared FROM/WHERE part, reused by the follow-up queries for the "z" case so
                    // all three read the same rows.
                    string query_cb = @" from pom_mes a, stred b 
                                where a.datum between @dat_od and @ad_datum 
                                    and a.prac_str = b.str 
                                    and b.pobocka is null" + _podm_typ_soc_poj(ai_kod, typ_soc_poj_ucel, "a");
                    using (IDataReader reader = SqlPrikaz.ExecuteReader(ls_w0 + query_cb, parametry))
                    {
                        if (reader.Read())
                        {
                            ldc_w8 = reader.GetDecimal(0, 0);
                            ldc_w4 = reader.GetDecimal(1, 0);
                        }

                        // For sr and sv the bezny part is removed from the base. For "z" with a
                        // bezny part, the base is rebuilt: soc_zakl where bezny is 0 or null, plus
                        // bezny where it is not. For example, rows (soc_zakl 100, bezny 0) and
                        // (200, 50) give 100 + 50 = 150.
                        if (typ_soc_poj_ucel == "sr" || typ_soc_poj_ucel == "sv")
                        {
                            ldc_w8 = ldc_w8 - ldc_w4;
                        }
                        else if (typ_soc_poj_ucel == "z" && ldc_w4 > 0) // srazky rozliseny podle zdroje
                        {
                            ls_w0 = @"select sum(a.soc_zakl) ";
                            ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(ls_w0 + query_cb + " and (a.soc_zakl_bezny=0 or a.soc_zakl_bezny is null)", 0, ref parametry);
                            ls_w0 = @"select sum(a.soc_zakl_bezny) ";
                            ldc_w8 = ldc_w8 + SqlPrikaz.ExecuteScalar<decimal>(ls_w0 + query_cb + " and a.soc_zakl_bezny<>0", 0, ref parametry);
                        }
                    }

                }

                // Base times rate for the bucket of stred rows with no pobocka, rounded the same
                // way as the VALNETEC buckets.
                ldc_w10 = TCastka.Nahoru(ldc_w8 * ldc_sazba);
                ldc_prispevky += ldc_w10;

                // str
                DataRow dr = inv_ReportPojZak.Rows.Add();
                // This bucket is added first, so it sits at index 0; the row loop below falls back
                // to index 0 whenever a str has no usable pobocka.
                dr["pobocka"] = DBNull.Value;
                dr["pojistne"] = ldc_w10;
                dr["rozdeleno"] = 0;
                dr["max_castka"] = DBNull.Value;
                dr["max_row"] = DBNull.Value;

                // by pobocky
                int pob;
                // One bucket per inv_Pobocky row, in table order. Each is found later by its
                // pobocka value, so the order only matters for which bucket wins ties in the
                // adjustment below.
                for (int li_jj = 0; li_jj < inv_Pobocky.Rows.Count; li_jj++)
                {
                    pob = Convert.ToInt32(inv_Pobocky.Rows[li_jj]["pobocka"]);
                    if (ai_kod == 997)
                    {
                        parametry = new ParametryPrikazu()
                        {
                            new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                            new VelmeZo("datum", DbType.Date, ad_datum),
                            new VelmeZo("Nepoc_Kateg", DbType.Int32, ii_nepoc_kateg),
                            new VelmeZo("Pobocka", DbType.Int32, pob)
                        };
                        ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(@"select sum(a.zakl_zak_poj) 
                                    from pom_mes a, stred b 
                                    where a.datum between @dat_od and @datum 
                                        and prac_kateg<>@Nepoc_Kateg 
                                        and a.prac_str = b.str 
                                        and b.pobocka =@Pobocka ", 0, ref parametry);
                    }
                    else
                    {
                        ldc_w4 = 0;
                        parametry = new ParametryPrikazu()
                        {
                            new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                            new VelmeZo("datum", DbType.Date, ad_datum),
                            new VelmeZo("Pobocka", DbType.Int32, pob)
                        };
                        ldc_w8 = 0;
                        ls_w0 = @"select sum(a.soc_zakl), sum(a.soc_zakl_bezny)";
                        // Same shape as the no-pobocka query but restricted to @Pobocka, so each
                        // bucket's base covers only the stred rows of that pobocka.
                        string query_cb = @" from pom_mes a, stred b  
                                where a.datum between @dat_od and @datum 
                                    and a.prac_str = b.str 
                                    and b.pobocka =@Pobocka" + _podm_typ_soc_poj(ai_kod, typ_soc_poj_ucel, "a");
                        using (IDataReader reader = SqlPrikaz.ExecuteReader(ls_w0 + query_cb, parametry))
                        {
                            if (reader.Read())
                            {
                                ldc_w8 = reader.GetDecimal(0, 0);
                                ldc_w4 = reader.GetDecimal(1, 0);
                            }
                            if (typ_soc_poj_ucel == "sr" || typ_soc_poj_ucel == "sv")
                            {
                                ldc_w8 = ldc_w8 - ldc_w4;
                            }
                            else if (typ_soc_poj_ucel == "z" && ldc_w4 > 0) // srazky rozliseny podle zdroje
                            {
                                ls_w0 = @"select sum(a.soc_zakl) ";
                                ldc_w8 = SqlPrikaz.ExecuteScalar<decimal>(ls_w0 + query_cb + " and (a.soc_zakl_bezny=0 or a.soc_zakl_bezny is null)", 0, ref parametry);
                                ls_w0 = @"select sum(a.soc_zakl_bezny) ";
                                ldc_w8 = ldc_w8 + SqlPrikaz.ExecuteScalar<decimal>(ls_w0 + query_cb + " and a.soc_zakl_bezny<>0", 0, ref parametry);
                            }
                        }

                    }

                    // Each pobocka bucket premium is added to ldc_prispevky so the sum can be
                    // checked against the booked total.
                    ldc_w10 = TCastka.Nahoru(ldc_w8 * ldc_sazba);
                    ldc_prispevky += ldc_w10;

                    //pobzak
                    dr = inv_ReportPojZak.Rows.Add();
                    dr["pobocka"] = pob;
                    dr["pojistne"] = ldc_w10;
                    dr["rozdeleno"] = 0;
                    dr["max_castka"] = DBNull.Value;
                    dr["max_row"] = DBNull.Value;
                }
            }
            else
            {
                //evidence_pobocky není 'A'

                //celkem_pojistne je v tomto případě jeste nezaokrouhlene
                DataRow dr = inv_ReportPojZak.Rows.Add();
                // Without pobocka tracking there is one bucket holding the unrounded booked total.
                // Because ldc_prispevky is set equal to it, the adjustment below is skipped.
                dr["pobocka"] = 1;
                dr["pojistne"] = celkem_pojistne;
                dr["rozdeleno"] = 0;
                dr["max_castka"] = DBNull.Value;
                dr["max_row"] = DBNull.Value;
                ldc_prispevky = celkem_pojistne;
            }

            //Sjednoceni sumy rozdeleneho pojistneho s původním předpisem (chyba může být způsobena v důsledků opakovaného sazby a následného zaokrouhlování)

            if (ldc_prispevky != celkem_pojistne)
            {
                max_rowindex = null;
                ldc_maxv = null;
                // Rows that do not exceed the current maximum are skipped, so on ties the earliest
                // bucket is chosen.
                for (int li_jj = 0; li_jj < inv_ReportPojZak.Rows.Count; li_jj++)
                {
                    if (ldc_maxv != null)
                    {
                        if (ldc_maxv >= Convert.ToDecimal(inv_ReportPojZak.Rows[li_jj]["pojistne"]))
                            continue;

                    }
                    max_rowindex = li_jj;
                    ldc_maxv = inv_ReportPojZak.Rows[li_jj]["pojistne"].SafeDecimal();
                }
                if (max_rowindex != null)
                {
                    inv_ReportPojZak.Rows[max_rowindex.Value]["pojistne"] = inv_ReportPojZak.Rows[max_rowindex.Value]["pojistne"].SafeDecimal(0) + (celkem_pojistne - ldc_prispevky);
                }

            }



            // ai_zpusob is only validated after the buckets are built. A bad value throws a plain
            // Exception, not a NoticeException.
            if (ai_zpusob != 1 && ai_zpusob != 2 && ai_zpusob != 3 && ai_zpusob != 4)
            {
                as_err = "uo_rozd_poj_firmy.of_RozdelNaPP(): Chybná identifikace způsobu rozpadu na střediska. Očekává se 1, 2, 3, nebo 4.";
                throw new Exception(as_err);
            }

            parametry = new ParametryPrikazu()
            {
                new VelmeZo("dat_od", DbType.Date, ldt_DatumOd),
                new VelmeZo("datum", DbType.Date, ad_datum)
            };
            // One row per pom_mes record in the window that has a telegram row for the same
            // os_cislo and datum. telegram supplies str and zdrav_poj.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(@"select a.os_cislo,a.cislo_pom,a.soc_zakl,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj,a.datum,a.druh_pom,a.zakl_zak_poj,a.jen_duchpoj, a.soc_zakl_bezny 
            from pom_mes a, telegram b 
            where a.os_cislo=b.os_cislo and a.datum=b.datum and a.datum between @dat_od and @datum " + _podm_typ_soc_poj(ai_kod, typ_soc_poj_ucel, "a") + @" 
            order by a.os_cislo asc, a.cislo_pom asc", parametry))
            {
                while (reader.Read()) 
                {
                    ldc_os_cislo = reader.GetDecimal(0, 0);
                    // cislo_pom defaults to -1 when the column holds no value; that -1 then
                    // becomes part of the row key.
                    li_cislo_pom = reader.GetInt16(1, -1);

                    ldc_w4 = reader.GetDecimal(2, 0);

                    ls_w5 = reader.GetString(3).SafeTrim();
                    ii_prac_kateg = reader.GetInt32(4);
                    ls_telegram_str = reader.GetString(5).SafeTrim();
                    ii_zp = reader.GetInt32(6);
                    ldt_datum = reader.GetDateTime(7, new DateTime());
                    ls_w4 = reader.GetString(8).SafeTrim();
                    ldc_zakl_zak_poj = reader.GetDecimal(9, 0);
                    ls_jen_duchpoj = reader.GetString(10).SafeTrim();
                    ldc_soc_zakl_bezny = reader.GetDecimal(11, 0);

                    // For 997, rows in the excluded category are dropped and the base switches
                    // from soc_zakl to zakl_zak_poj.
                    if (ai_kod == 997)
                    {
                        if (ii_prac_kateg == ii_nepoc_kateg)
                        {
                            continue;
                        }
                        ldc_w4 = ldc_zakl_zak_poj;
                    }


                    // For 998 the row base gets the same bezny adjustment as the bucket bases, but
                    // tested on typ_soc_poj itself. So the "z" replacement applies only when the
                    // caller passed "z", not for other values mapped to "z".
                    if (ai_kod == 998)
                    {

                        if (typ_soc_poj == "sv" || typ_soc_poj == "sr")
                        {
                            ldc_w4 = ldc_w4 - ldc_soc_zakl_bezny;
                        }
                        else if (typ_soc_poj == "z" && ldc_soc_zakl_bezny > 0) // srazky rozliseny podle zdroje
                        {
                            ldc_w4 = ldc_soc_zakl_bezny;
                        }
                    }


                    // Clearing prac_kateg or zp here removes them from the row key, so rows that
                    // differ only in that value merge into one anv_data row.
                    if (!dle_pk)
                        ii_prac_kateg = null;


                    if (!dle_zp)
                        ii_zp = null;

                    // When pracovnici has no row for the os_cislo, nepoc_soc stays 0 and e101
                    // becomes "n".
                    ii_nepoc_soc = 0;
                    ls_w3 = null;
                    parametry = new ParametryPrikazu()
                    {
                        new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo)
                    };
                    using (IDataReader readerInner = SqlPrikaz.ExecuteReader(@"select nepoc_soc, e101 
                        from pracovnici 
                        where os_cislo =@os_cislo", parametry))
                    {
                        if (readerInner.Read())
                        {
                            ii_nepoc_soc = readerInner.GetInt32(0, 0);
                            ls_w3 = readerInner.GetString(1, "").SafeTrim();
                        }
                    }

                    if (ls_w3 == null)
                    {
                        ls_w3 = "n";
                    }
                    else
                    {
                        ls_w3 = ls_w3.ToLower();
                    }

                    // The whole base goes to one str when ai_zpusob is 1 or 2, or for 3 or 4 when
                    // druh_pom is 4 or 6 before 2012 (a 2011 record qualifies, a 2012 one does
                    // not). It also does so for nepoc_soc 1 unless this is 997 with e101 "a" or
                    // "s" and a non-zero base, or whenever the base is 0. All other records are
                    // split by their pichacky amounts below.
                    if (ai_zpusob == 1 || ai_zpusob == 2
                        || ((ai_zpusob == 3 || ai_zpusob == 4)
                            && (ls_w4 == "4" || ls_w4 == "6")
                            && ldt_datum.Year < 2012)
                        || (ii_nepoc_soc == 1	//nepocita se socialni pojistne
                            && (ai_kod != 997
                                || (ls_w3 != "a"
                                    && ls_w3 != "s")
                                || ldc_w4 == 0))
                        || ldc_w4 == 0)
                    {
                        // ai_zpusob 1 takes str from telegram; every other mode reaching this
                        // branch takes prac_str from pom_mes.
                        if (ai_zpusob == 1)
                            ls_w2 = ls_telegram_str;
                        else
                            ls_w2 = ls_w5;

                        //ve w0 jiz je hlavni radek os_cislo= a k nemu pripojime st + pk + zp
                        ls_w0 = string.Format("os_cislo={0} and cislo_pom={1}", ldc_os_cislo, li_cislo_pom);
                        if (ls_w2 == null)
                            ls_w0 += " and str is null";
                        else
                            ls_w0 += " and str='" + ls_w2 + "'";

                        if (ii_prac_kateg == null)
                            ls_w0 += " and prac_kateg is null";
                        else
                            ls_w0 += " and prac_kateg=" + ii_prac_kateg;

                        if (ii_zp == null)
                            ls_w0 += " and zp is null";
                        else
                            ls_w0 += " and zp=" + ii_zp;
                        // A matching row accumulates the base, so several pom_mes records of one
                        // employment and str end up in a single row, and castka is filled in
                        // later.
                        DataRow[] sel= anv_data.Select(ls_w0);
                        DataRow dr;
                        if (sel.Length==0)
                        {
                            dr = anv_data.Rows.Add();
                            dr["os_cislo"] = ldc_os_cislo;
                            dr["cislo_pom"] = li_cislo_pom;
                            dr["str"] = ls_w2;
                            dr["prac_kateg"] = ii_prac_kateg.Int16OrDbNull();
                            dr["zp"] = ii_zp.Int32OrDbNull();

                            dr["zaklad"] = ldc_w4;
                            dr["jen_duchpoj"] = ls_jen_duchpoj;
                            dr["castka"] = 0;
                        }
                        else if(sel[0]["zaklad"] != DBNull.Value)
                        {
                            sel[0]["zaklad"] = Convert.ToDecimal(sel[0]["zaklad"]) + ldc_w4;
                        }
                        else
                        {
                            sel[0]["zaklad"] = ldc_w4;
                        }
                    }
                    else
                    {
                        // Split mode: the pichacky amounts of this employment and month are summed
                        // per prac_str (and per vazby for mode 4) and become row bases. Whatever
                        // remains of ldc_w4 goes to the largest of those rows.
                        if ((ai_zpusob == 3 || ai_zpusob == 4))
                        {
                            ldc_w3 = 0;	// Pojistné rozpracované ručně a automaticky
                            li_maxrindex = null;
                            ldc_maxv = null; // Hledání nejvyšší hodnoty pro přiřazení zb. haléřů na střediska
                            ls_w6 = string.Empty;
                            ls_w7 = string.Empty;
                            // For 998 with a typ, pichacky is joined to pom_mes so that
                            // _podm_typ_soc_poj can apply the same typ condition to these amounts.
                            if (!string.IsNullOrEmpty(typ_soc_poj_ucel) && ai_kod == 998)
                            {
                                ls_w6 = ", pom_mes";
                                ls_w7 = " and a.os_cislo=pom_mes.os_cislo and a.cislo_pom=pom_mes.cislo_pom and a.datum=pom_mes.datum " + _podm_typ_soc_poj(ai_kod, typ_soc_poj_ucel, "pom_mes");
                            }


                            // Only codes whose ciselnik zap_soc is 1 or 2 and that fall in the
                            // listed kod ranges count. They are grouped by str and both vazby
                            // pairs.
                            sQuery = "select a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2," + @"
                                        sum(a.castka) 
                                        from pichacky a, ciselnik b " + ls_w6 + @" 
                                            where a.kod=b.kod 
                                            and a.os_cislo=@os_cislo 
                                            and a.cislo_pom=@cislo_pom 
                                            and a.datum=@datum 
                                            and b.zap_soc in ('1','2') 
                                            and (a.kod<900 or a.kod between 2800 and 2900 or a.kod between 3000 and 8999) " + ls_w7
                                + " group by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2 "
                                + " order by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2";
                            using (IDataReader innerReader2 = SqlPrikaz.ExecuteReader(sQuery, 
                                    new ParametryPrikazu()
                                    {
                                        new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                                        new VelmeZo("cislo_pom", DbType.Int16, li_cislo_pom),
                                        new VelmeZo("datum", DbType.Date, ldt_datum)
                                    }))
                            {
                                while (innerReader2.Read())
                                {

                                    ls_w2 = innerReader2.GetString(0, "").Trim();
                                    inl_id_vazby = innerReader2.GetInt32(1);
                                    ls_typ_vazby = innerReader2.GetString(2).SafeTrim();
                                    inl_id_vazby2 = innerReader2.GetInt32(3);
                                    ls_typ_vazby2 = innerReader2.GetString(4).SafeTrim();
                                    ldc_w14 = innerReader2.GetDecimal(5, 0);

                                    // Only mode 4 keeps the vazby columns. Mode 3 clears them, so
                                    // groups that differ only in vazby merge into one row per str.
                                    if (ai_zpusob != 4)
                                    {
                                        inl_id_vazby = null;
                                        ls_typ_vazby = null;
                                        inl_id_vazby2 = null;
                                        ls_typ_vazby2 = null;
                                    }


                                    // ldc_w3 is the running total of what has been assigned by
                                    // amount; it is compared with ldc_w4 after all readers finish.
                                    ldc_w3 = ldc_w3 + ldc_w14;

                                    //ve ls_w0 je hlavni radek os_cislo= a k nemu pripojime st + pk + zp
                                    ls_w0 = string.Format("os_cislo={0}  and cislo_pom={1}", ldc_os_cislo, li_cislo_pom);
                                    if (ls_w2 == null)
                                        ls_w0 += " and str is null";
                                    else
                                        ls_w0 = ls_w0 + " and str='" + ls_w2 + "'";

                                    if (inl_id_vazby == null)
                                        ls_w0 += " and id_vazby is null";
                                    else
                                        ls_w0 += string.Format(" and id_vazby={0}", inl_id_vazby);

                                    if (ls_typ_vazby == null)
                                        ls_w0 += " and typ_vazby is null";
                                    else
                                        ls_w0 = ls_w0 + " and typ_vazby='" + ls_typ_vazby + "'";

                                    if (inl_id_vazby2 == null)
                                        ls_w0 += " and id_vazby2 is null";
                                    else
                                        ls_w0 += string.Format(" and id_vazby2={0}", inl_id_vazby2);

                                    if (ls_typ_vazby2 == null)
                                        ls_w0 += " and typ_vazby2 is null";
                                    else
                                        ls_w0 = ls_w0 + " and typ_vazby2='" + ls_typ_vazby2 + "'";

                                    if (ii_prac_kateg == null)
                                        ls_w0 += " and prac_kateg is null";
                                    else
                                        ls_w0 += string.Format(" and prac_kateg={0}", ii_prac_kateg);

                                    if (ii_zp == null)
                                        ls_w0 += " and zp is null";
                                    else
                                        ls_w0 += string.Format(" and zp={0}", ii_zp);


                                    DataRow[] sel = anv_data.Select(ls_w0);
                                    DataRow dr;

                                    // Columns whose key value is null are not written, so they
                                    // keep the DBNull default that the "is null" filter above
                                    // matches.
                                    if (sel.Length == 0)
                                    {
                                        dr = anv_data.Rows.Add();
                                        dr["os_cislo"] = ldc_os_cislo;
                                        dr["cislo_pom"] = li_cislo_pom;
                                        dr["str"] = ls_w2;

                                        if (inl_id_vazby != null)
                                            dr["id_vazby"] = inl_id_vazby;

                                        if (ls_typ_vazby != null)
                                            dr["typ_vazby"] = ls_typ_vazby;

                                        if (inl_id_vazby2 != null)
                                            dr["id_vazby2"] = inl_id_vazby2;

                                        if (ls_typ_vazby2 != null)
                                            dr["typ_vazby2"] = ls_typ_vazby2;

                                        if (ii_prac_kateg != null)
                                            dr["prac_kateg"] = ii_prac_kateg;

                                        if (ii_zp != null)
                                            dr["zp"] = ii_zp;

                                        dr["zaklad"] = ldc_w14;

                                        if (ls_jen_duchpoj != null)
                                            dr["jen_duchpoj"] = ls_jen_duchpoj;

                                        dr["castka"] = 0;
                                    }
                                    else
                                    {
                                        dr = sel[0];
                                        dr["zaklad"] = Convert.ToDecimal(dr["zaklad"]) + ldc_w14;
                                    }                                    

                                    // Tracks the anv_data row that received the largest single
                                    // amount. Only a strictly larger amount replaces it, so the
                                    // first one wins on ties. This row takes the leftover later.
                                    if (ldc_maxv != null)
                                    {
                                        if (ldc_w14 <= ldc_maxv) continue;
                                    }

                                    li_maxrindex = anv_data.Rows.IndexOf(dr);
                                    ldc_maxv = ldc_w14;

                                }
                            }



                            //pokud pouzita modra ulevu urcuju podil pro rozpad pojistneho k "ot" a "ma"
                            sQuery = @"select prac_str,sum(castka) 
                                from pichacky 
                                where os_cislo=@os_cislo 
                                    and cislo_pom=@cislo_pom 
                                    and datum=@datum 
                                    and kod=901 
                                    and prizn_aut='o' 
                                group by prac_str 
                                order by prac_str";
                            // Reads this employment's kod 901 amounts with prizn_aut 'o' per
                            // prac_str. These are turned into base amounts and merged into rows
                            // without vazby.
                            using (IDataReader innerReader2 = SqlPrikaz.ExecuteReader(sQuery, 
                                    new ParametryPrikazu()
                                    {
                                        new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                                        new VelmeZo("cislo_pom", DbType.Int16, li_cislo_pom),
                                        new VelmeZo("datum", DbType.Date, ldt_datum)
                                    }))
                            {
                                while (innerReader2.Read())
                                {
                                    ls_w2 = innerReader2.GetString(0, "").Trim();
                                    ldc_w14 = innerReader2.GetDecimal(1, 0);
                                    // The amount is divided by idc_SazbaSPZam to get a base. For
                                    // example, 650 with a rate of 0.065 gives 10000 after
                                    // TCastka.Round.
                                    ldc_w14 = TCastka.Round(ldc_w14 / idc_SazbaSPZam).Value;
                                    ldc_w3 = ldc_w3 + ldc_w14;

                                    //ve ls_w0 je hlavni radek os_cislo= a k nemu pripojime st + pk + zp
                                    ls_w0 = $"os_cislo={ldc_os_cislo} and cislo_pom={li_cislo_pom}";
                                    if (ls_w2 == null)
                                        ls_w0 += " and str is null";
                                    else
                                        ls_w0 = ls_w0 + " and str='" + ls_w2 + "'";
                                    // These rows always have all four vazby columns null, so they
                                    // merge only with split rows that also have none.
                                    ls_w0 += " and id_vazby is null and typ_vazby is null and id_vazby2 is null and typ_vazby2 is null";

                                    if (ii_prac_kateg == null)
                                        ls_w0 += " and prac_kateg is null";
                                    else
                                        ls_w0 += string.Format(" and prac_kateg={0}", ii_prac_kateg);

                                    if (ii_zp == null)
                                        ls_w0 += " and zp is null";
                                    else
                                        ls_w0 += string.Format(" and zp={0}", ii_zp);


                                    DataRow[] sel = anv_data.Select(ls_w0);
                                    DataRow dr;
                                    if (sel.Length == 0)
                                    {
                                        dr = anv_data.Rows.Add();
                                        dr["os_cislo"] = ldc_os_cislo;
                                        dr["cislo_pom"] = li_cislo_pom;
                                        dr["str"] = ls_w2;
                                        dr["id_vazby"] = DBNull.Value;
                                        dr["typ_vazby"] = DBNull.Value;
                                        dr["id_vazby2"] = DBNull.Value;
                                        dr["typ_vazby2"] = DBNull.Value;
                                        if (ii_prac_kateg != null)
                                            dr["prac_kateg"] = ii_prac_kateg;

                                        if (ii_zp != null)
                                            dr["zp"] = ii_zp;

                                        dr["zaklad"] = ldc_w14;

                                        dr["jen_duchpoj"] = ls_jen_duchpoj;

                                        dr["castka"] = 0;
                                    }
                                    else
                                    {
                                        dr = sel[0];
                                        dr["zaklad"] = Convert.ToDecimal(dr["zaklad"]) + ldc_w14;
                                    }

                                    if (ldc_maxv != null)
                                    {
                                        if (ldc_w14 <= ldc_maxv) continue;
                                    }

                                    li_maxrindex = anv_data.Rows.IndexOf(dr);
                                    ldc_maxv = ldc_w14;

                                }
                            }

                            parametry = new ParametryPrikazu()
                            {
                                new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                                new VelmeZo("cislo_pom", DbType.Int16, li_cislo_pom),
                                new VelmeZo("datum", DbType.Date, ldt_datum)
                            };
                            using (IDataReader innerReader2 = SqlPrikaz.ExecuteReader(@"select prac_str,sum(castka) 
                                from pichacky 
                                where os_cislo =@os_cislo 
                                    and cislo_pom =@cislo_pom 
                                    and datum =@datum 
                                    and kod = 901 
                                    and prizn_aut = 'o'
                                group by prac_str 
                                order by prac_str", parametry))
                            {
                                while (innerReader2.Read())
                                {
                                    ls_w2 = innerReader2.GetString(0, "").Trim();
                                    ldc_w14 = innerReader2.GetDecimal(1, 0);
                                    ldc_w14 = TCastka.Round(ldc_w14 / idc_SazbaSPZam).Value;
                                    ldc_w3 = ldc_w3 + ldc_w14;

                                    //ve ls_w0 je hlavni radek os_cislo= a k nemu pripojime st + pk + zp
                                    ls_w0 = string.Format("os_cislo={0} and cislo_pom={1}", ldc_os_cislo, li_cislo_pom);
                                    if (ls_w2 == null)
                                        ls_w0 += " and str is null";
                                    else
                                        ls_w0 = ls_w0 + " and str='" + ls_w2 + "'";
                                    ls_w0 += " and id_vazby is null and typ_vazby is null and id_vazby2 is null and typ_vazby2 is null";

                                    if (ii_prac_kateg == null)
                                        ls_w0 += " and prac_kateg is null";
                                    else
                                        ls_w0 += string.Format(" and prac_kateg={0}", ii_prac_kateg);

                                    if (ii_zp == null)
                                        ls_w0 += " and zp is null";
                                    else
                                        ls_w0 += string.Format(" and zp={0}", ii_zp);


                                    DataRow[] sel = anv_data.Select(ls_w0);
                                    DataRow dr;
                                    if (sel.Length == 0)
                                    {
                                        dr = anv_data.Rows.Add();
                                        dr["os_cislo"] = ldc_os_cislo;
                                        dr["cislo_pom"] = li_cislo_pom;
                                        dr["str"] = ls_w2;
                                        dr["id_vazby"] = DBNull.Value;
                                        dr["typ_vazby"] = DBNull.Value;
                                        dr["id_vazby2"] = DBNull.Value;
                                        dr["typ_vazby2"] = DBNull.Value;
                                        dr["prac_kateg"] = ii_prac_kateg.Int32OrDbNull();
                                        dr["zp"] = ii_zp.Int32OrDbNull();

                                        dr["zaklad"] = ldc_w14;

                                        dr["jen_duchpoj"] = ls_jen_duchpoj;

                                        dr["castka"] = 0;
                                    }
                                    else
                                    {
                                        dr = sel[0];
                                        // Unlike the merges above, this one accepts a matched row
                                        // whose zaklad is DBNull and then sets it to the new
                                        // amount.
                                        if (dr["zaklad"] != DBNull.Value)
                                        {
                                            dr["zaklad"] = dr["zaklad"].SafeDecimal(0) + ldc_w14;
                                        }
                                        else
                                        {
                                            dr["zaklad"] = ldc_w14;
                                        }
                                    }

                                    if (ldc_maxv != null)
                                    {
                                        if (ldc_w14 <= ldc_maxv) continue;
                                    }

                                    li_maxrindex = anv_data.Rows.IndexOf(dr);
                                    ldc_maxv = ldc_w14;

                                }
                            }


                            // li_maxrindex stays null only when none of the three readers returned
                            // a row. In that case ldc_w3 is still 0, and the new row with the
                            // pom_mes prac_str gets the whole ldc_w4.
                            if (li_maxrindex == null)
                            {
                                DataRow dr = anv_data.Rows.Add();
                                dr["os_cislo"] = ldc_os_cislo;
                                dr["cislo_pom"] = li_cislo_pom;
                                dr["str"] = ls_w5;
                                dr["id_vazby"] = DBNull.Value;
                                dr["typ_vazby"] = DBNull.Value;
                                dr["id_vazby2"] = DBNull.Value;
                                dr["typ_vazby2"] = DBNull.Value;

                                if (ii_prac_kateg != null)
                                    dr["prac_kateg"] = ii_prac_kateg;

                                if (ii_zp != null)
                                    dr["zp"] = ii_zp;
                                dr["zaklad"] = ldc_w4 - ldc_w3;

                                if (ls_jen_duchpoj != null)
                                {
                                    dr["jen_duchpoj"] = ls_jen_duchpoj;
                                }
                            }
                            else
                            {
                                // Whatever the pichacky amounts did not cover goes to the largest
                                // row. For example, with ldc_w4 30000 and amounts 18000 and 11000,
                                // the 18000 row becomes 19000. A negative difference reduces that
                                // row instead.
                                if (ldc_w3 != ldc_w4)
                                {
                                    anv_data.Rows[li_maxrindex.Value]["zaklad"] = anv_data.Rows[li_maxrindex.Value]["zaklad"].SafeDecimal(0) + (ldc_w4 - ldc_w3);
                                }
                            }
                        }
                    }
                }
            }
            ldc_w3 = 0;  // Pojistné rozpracované ručně a automaticky
            li_maxrindex = null;
            ldc_maxv = null; // Hledání nejvyšší hodnoty pro přiřazení zb. haléřů na střediska


            //Vypocet pojistneho na jednotlivych strediscich (s vyuzitim zaokrouhleni)
            DataRow[] al_rowdata_2 = anv_data.Select("1=1");

            // The Sum of 1 per element counts the rows, so the loop visits every snapshot row
            // once.
            for (int li_jj = 0; li_jj < al_rowdata_2.Sum(x=>1); li_jj++)
            {
                // Only for 998 in 2009 to 2011 do rows with jen_duchpoj "a" use ldc_sazbaDuch;
                // every other row uses ldc_sazba.
                if (ai_kod == 998
                    && ad_datum.Year >= 2009
                    && Convert.ToString(al_rowdata_2[li_jj]["jen_duchpoj"]) == "a"
                    && ad_datum.Year < 2012//od roku 2012 platí pro dp pro všechny jako pro nedp
                    )
                {
                    ldc_w14 = TCastka.Round(Convert.ToDecimal(al_rowdata_2[li_jj]["zaklad"]) * ldc_sazbaDuch);
                }
                else
                {
                    ldc_w14 = TCastka.Round(Convert.ToDecimal(al_rowdata_2[li_jj]["zaklad"]) * ldc_sazba);
                }

                // castka is the rounded product of zaklad and the rate. Summed over a bucket, it
                // can differ from the bucket premium by a few units, which the next loop corrects.
                al_rowdata_2[li_jj]["castka"] = ldc_w14;

                // Selects the inv_ReportPojZak bucket (li_posun) for this row. For VALNETEC, index
                // 0 is the S/T bucket and index 1 is the other bucket, in the order they were
                // added above. Past periods read rozp_kateg from pom_mes and the current period
                // reads it from prac_pom. Reordering the bucket rows breaks this mapping.
                if (Zakaznik.IsCurrent("VALNETEC"))
                {
                    ldc_os_cislo = Convert.ToDecimal(al_rowdata_2[li_jj]["os_cislo"]);
                    li_cislo_pom = Convert.ToInt16(al_rowdata_2[li_jj]["cislo_pom"]);
                    if (ad_datum < Globals.AktObdobi)
                    {
                        parametry = new ParametryPrikazu()
                        {
                            new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                            new VelmeZo("cislo_pom", DbType.Int16, li_cislo_pom),
                            new VelmeZo("datum", DbType.Date, ad_datum)
                        };
                        // A missing pom_mes row yields "", and like any value other than S or T it
                        // puts the row in bucket 1.
                        ls_w1 = SqlPrikaz.ExecuteScalar<string>(@"select rozp_kateg 
                                    from pom_mes 
                                    where os_cislo =@os_cislo 
                                        and cislo_pom =@cislo_pom 
                                        and datum =@datum", "", ref parametry).Trim();
                    }
                    else
                    {
                        parametry = new ParametryPrikazu()
                        {
                            new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                            new VelmeZo("cislo_pom", DbType.Int16, li_cislo_pom)
                        };
                        ls_w1 = SqlPrikaz.ExecuteScalar<string>(@"select rozp_kateg 
                                    from prac_pom 
                                    where os_cislo =@os_cislo 
                                        and cislo_pom =@cislo_pom", "", ref parametry).Trim();
                    }
                    if (ls_w1 == "S" || ls_w1 == "T")
                    {
                        li_posun = 0;
                    }
                    else
                    {
                        li_posun = 1;
                    }
                }
                else if (lb_evid_pobocky)
                {
                    // The bucket follows the pobocka of the row's str in stred.
                    ls_w2 = al_rowdata_2[li_jj]["str"].SafeString();
                    if (ls_w2 != null)
                    {
                        parametry = new ParametryPrikazu()
                        {
                            new VelmeZo("str", DbType.String, ls_w2)
                        };
                        // -1 is the value returned when stred has no row for the str. Such rows,
                        // like rows whose pobocka has no bucket, are counted in bucket 0, the
                        // no-pobocka bucket.
                        ii_pobocka = SqlPrikaz.ExecuteScalar<int>("select pobocka from stred where str=@str", -1, ref parametry);
                        if (ii_pobocka == -1)
                        {
                            li_posun = 0;
                        }
                        else if (ii_pobocka == null)
                        {
                            li_posun = 0;
                        }
                        else
                        {
                            DataRow[] sel = inv_ReportPojZak.Select($"pobocka={ii_pobocka}");//podmínka na výběr pobočky, aby se nezjišťovaly vždy první řádky inv_ReportPojZak
                            if (sel.Length == 0)
                            {
                                li_posun = 0;
                            }
                            else
                            {
                                // Bucket index found by pobocka value, so it does not depend on
                                // the order of inv_Pobocky.
                                li_posun = inv_ReportPojZak.Rows.IndexOf(sel[0]);
                            }
                        }

                    }
                    else
                    {
                        li_posun = 0;
                    }
                }
                else
                {
                    // Without pobocka tracking the single bucket at index 0 receives everything.
                    li_posun = 0;
                }
                // rozdeleno accumulates the castka of each row in the bucket, so it can be
                // compared with pojistne afterwards.
                inv_ReportPojZak.Rows[li_posun]["rozdeleno"] = inv_ReportPojZak.Rows[li_posun]["rozdeleno"].SafeDecimal(0) + ldc_w14;

                //nastavim maxrindex pro maximalni castku
                if (inv_ReportPojZak.Rows[li_posun]["max_castka"] == DBNull.Value ||
                        ldc_w14 > Convert.ToDecimal(inv_ReportPojZak.Rows[li_posun]["max_castka"]))
                {
                    if (as_strzaokrrozd == "" || as_strzaokrrozd == Convert.ToString(al_rowdata_2[li_jj]["str"]))
                    {
                        inv_ReportPojZak.Rows[li_posun]["max_row"] = li_jj;
                        inv_ReportPojZak.Rows[li_posun]["max_castka"] = ldc_w14;
                    }
                }
            }


            //zjistim si kolik celkem bylo rozpadeno
            li_maxrindex = null;
            // Every bucket whose distributed sum differs from its premium gets the difference. For
            // example, pojistne 5000 and rozdeleno 4998 leave 2 to place.
            for (int li_jj = 0; li_jj < inv_ReportPojZak.Rows.Count; li_jj++)
            {
                if (inv_ReportPojZak.Rows[li_jj]["rozdeleno"].SafeDecimal(0) != inv_ReportPojZak.Rows[li_jj]["pojistne"].SafeDecimal(0))
                {
                    li_maxrindex = inv_ReportPojZak.Rows[li_jj]["max_row"].SafeInt32();
                    // Only with ab_pricistzaokrrozd and a recorded row is the leftover added to an
                    // existing castka. In every other case a new row carries it.
                    if (ab_pricistzaokrrozd && li_maxrindex != null)
                    {
                        anv_data.Rows[li_maxrindex.Value]["castka"] = anv_data.Rows[li_maxrindex.Value]["castka"].SafeDecimal(0) + (inv_ReportPojZak.Rows[li_jj]["pojistne"].SafeDecimal(0) - inv_ReportPojZak.Rows[li_jj]["rozdeleno"].SafeDecimal(0));

                    }
                    else
                    {
                        // No eligible row in this bucket, so the new row's str, prac_kateg and zp
                        // come from lookups instead of from an existing row.
                        if (li_maxrindex == null)
                        {
                            //pobocka nema stredisko => pridam radek s nulovou mzdou a strediskem za stejne pobocky 

                            if (as_strzaokrrozd != "")
                            {
                                ls_w2 = as_strzaokrrozd;
                            }
                            else
                            {
                                int? li_pobocka = null;
                                if (inv_ReportPojZak.Rows[li_jj]["pobocka"] != DBNull.Value)
                                {
                                    li_pobocka = Convert.ToInt32(inv_ReportPojZak.Rows[li_jj]["pobocka"]);
                                }
                                if (!zjistiStr(ad_datum, li_pobocka, lb_evid_pobocky, ref ls_w2, ref as_err))
                                {
                                    throw new NoticeException(as_err);
                                }
                            }

                            // prac_kateg comes from zjistiPK only when rows are keyed by it.
                            // Otherwise it is null, like the other rows.
                            if (dle_pk)
                            {
                                if (!zjistiPK(ad_datum, ref ii_prac_kateg, ref as_err))
                                {
                                    throw new NoticeException(as_err);
                                }
                            }
                            else
                            {
                                ii_prac_kateg = null;
                            }
                            // zp is looked up through zjistiZP only under this condition;
                            // otherwise the new row has no zp.
                            if (dle_zp && ai_kod == 999)
                            {
                                if (!zjistiZP(ad_datum, ref ii_zp, ref as_err)) 
                                {
                                    throw new NoticeException(as_err);
                                }
                            }
                            else
                            {
                                ii_zp = null;
                            }
                            // The new row carries no vazby, so values left from earlier loops are
                            // cleared.
                            inl_id_vazby = null;
                            ls_typ_vazby = null;
                            inl_id_vazby2 = null;
                            ls_typ_vazby2 = null;
                        }
                        else
                        {
                            //existuje radek tak se bude zvysovat jeho pojistne
                            if (as_strzaokrrozd != "")
                            {
                                ls_w2 = as_strzaokrrozd;
                            }
                            else
                            {
                                ls_w2 = anv_data.Rows[li_maxrindex.Value]["str"].SafeString();
                            }

                            if (anv_data.Rows[li_maxrindex.Value]["prac_kateg"] != DBNull.Value)
                                ii_prac_kateg = Convert.ToInt32(anv_data.Rows[li_maxrindex.Value]["prac_kateg"]);

                            if (anv_data.Rows[li_maxrindex.Value]["id_vazby"] != DBNull.Value)
                                inl_id_vazby = Convert.ToInt32(anv_data.Rows[li_maxrindex.Value]["id_vazby"]);

                            if (anv_data.Rows[li_maxrindex.Value]["typ_vazby"] != DBNull.Value)
                                ls_typ_vazby = anv_data.Rows[li_maxrindex.Value]["typ_vazby"].ToString();

                            if (anv_data.Rows[li_maxrindex.Value]["id_vazby2"] != DBNull.Value)
                                inl_id_vazby2 = Convert.ToInt32(anv_data.Rows[li_maxrindex.Value]["id_vazby2"]);

                            if (anv_data.Rows[li_maxrindex.Value]["typ_vazby2"] != DBNull.Value)
                                ls_typ_vazby2 = anv_data.Rows[li_maxrindex.Value]["typ_vazby2"].ToString();

                            if (anv_data.Rows[li_maxrindex.Value]["zp"] != DBNull.Value)
                                ii_zp = Convert.ToInt16(anv_data.Rows[li_maxrindex.Value]["zp"]);
                        }

                        // The leftover row has no os_cislo or cislo_pom and a base of 0. Its
                        // castka is exactly the bucket difference, so the castka values of the
                        // bucket add up to its pojistne.
                        DataRow dr = anv_data.Rows.Add();
                        dr["os_cislo"] = DBNull.Value;
                        dr["cislo_pom"] = DBNull.Value;
                        dr["str"] = ls_w2;

                        if (inl_id_vazby != null)
                            dr["id_vazby"] = inl_id_vazby;

                        if (ls_typ_vazby != null)
                            dr["typ_vazby"] = ls_typ_vazby;

                        if (inl_id_vazby2 != null)
                            dr["id_vazby2"] = inl_id_vazby2;

                        if (ls_typ_vazby2 != null)
                            dr["typ_vazby2"] = ls_typ_vazby2;

                        dr["prac_kateg"] = ii_prac_kateg.Int32OrDbNull();
                        dr["zp"] = ii_zp.Int32OrDbNull();
                        dr["zaklad"] = 0;
                        dr["castka"] = inv_ReportPojZak.Rows[li_jj]["pojistne"].SafeDecimal(0) - inv_ReportPojZak.Rows[li_jj]["rozdeleno"].SafeDecimal(0);
                    }

                }

            }


            //Sprava znamenka pro pojistne typu ss
            if (typ_soc_poj == "ss" && ai_kod == 998)
            {
                // Restores the sign removed from the ss total at the start, including on leftover
                // rows, so the result matches the sign of the booked amounts.
                foreach (DataRow row in anv_data.Rows)
                {
                    row["castka"] = row["castka"].SafeDecimal(0) * -1;
                }
            }

            // Reaching this point means every bucket's leftover has been placed; all failures have
            // already thrown.
            return true;
        }
    }
}
