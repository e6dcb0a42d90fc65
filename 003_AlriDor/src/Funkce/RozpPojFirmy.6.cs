/*
 * Splits an enterprise-level amount, stored in pichacky as an os_cislo 0 row for a given code and
 * month, across employment records, cost centres and optional links, for each valid enterprise in
 * the id_min_podnik..id_max_podnik range. For each enterprise it reads the total to distribute,
 * then builds assessment bases in anv_data from pom_mes, telegram and pichacky. Depending on the
 * method, each base stays on one centre or is split over the centres of the employee's wage items.
 * It then applies the rate to every row and reconciles the rounded sum with the enterprise total,
 * either by adjusting the largest row or by adding a difference row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Extensions;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Exceptions;


namespace AlriDor.Funkce
{
	public partial class RozpPojFirmy
	{
		/// <summary>
		/// Fills anv_data with rows keyed by record, centre, category, insurer, enterprise and
		/// links, each holding a base (zaklad) and its share (castka). It returns true and reports
		/// problems through as_err together with NoticeException.
		/// </summary>
		private bool RozdelNaPPSK_ViceIco(Int32 ai_kod, Int32 ai_zpusob, DateTime ad_datum, bool ab_dlepk, bool ab_dlezp, 
            bool ab_pricistzaokrrozd, string as_strzaokrrozd, ref DataTable anv_data, ref string as_err)
        {
			// These two codes are delegated to RozdelNaPPSKZP_ViceICO with the same arguments, and
			// its result is returned unchanged.
			if (ai_kod == 989 || ai_kod == 999)
			{
				return RozdelNaPPSKZP_ViceICO(ai_kod, ai_zpusob, ad_datum, ab_dlepk, ab_dlezp, ab_pricistzaokrrozd, as_strzaokrrozd,
					ref anv_data, ref as_err);
			}


			decimal ldc_OSC;
			Int16 li_CPom;
			Int16 li_kat;
			decimal ldc_Cast1;
			decimal ?ldc_sum;
			Int32? li_pkat = null;
			Int32? li_zp = null;
			Int32 li_count;
			Int32 li_i;
			Int32? ll_PosMax = null;
			Int32? li_vazb = null;
			Int32? li_vazb2 = null;
			string ls_str;
			string ls_pstr = null;
			string ls_stred = null;
			string ls_druhvazb = null;
			string ls_druhvazb2 = null;
			string ls_sql, ls_sql2;
			string ls_filt;
			decimal? ldc_maxzakl = null;
			decimal ldc_cast, ldc_sazba;
			decimal ldc_sazba1941 = 0;
			decimal? ldc_csum = null;
			decimal? ldc_zakl;

			// The date is normalised with PrvniDen before Init, so every query below compares
			// datum against that normalised value.
			ad_datum = ad_datum.PrvniDen();
			this.Init(ad_datum);

			// A null target centre becomes empty, which later lets the rounding difference go to a
			// row of any centre; otherwise it is trimmed so it can equal the trimmed str values
			// stored in the rows.
			if (as_strzaokrrozd == null)
				as_strzaokrrozd = "";
			else
				as_strzaokrrozd = as_strzaokrrozd.Trim();

            // Any table passed in is disposed and replaced, so rows never carry over between
            // calls.
            anv_data?.Dispose();
            anv_data = new DataTable();
            anv_data.Columns.Add("os_cislo", typeof(decimal));
            anv_data.Columns.Add("cislo_pom", typeof(Int16));
            anv_data.Columns.Add("str", typeof(string));
            anv_data.Columns.Add("prac_kateg", typeof(int));
            anv_data.Columns.Add("zp", typeof(int));
            anv_data.Columns.Add("zaklad", typeof(decimal));
            anv_data.Columns.Add("castka", typeof(decimal));
			anv_data.Columns.Add("id_vazby", typeof(Int32));
			anv_data.Columns.Add("typ_vazby", typeof(string));
			anv_data.Columns.Add("id_vazby2", typeof(Int32));
			anv_data.Columns.Add("typ_vazby2", typeof(string));
            anv_data.Columns.Add("id_podniku", typeof(Int32));

            // The sort applies only to DefaultView; the loops below address anv_data.Rows by index
            // in insertion order, so stored indices such as ll_PosMax stay valid.
            anv_data.DefaultView.Sort = "os_cislo,cislo_pom,str,prac_kateg,zp,id_podniku,id_vazby,typ_vazby,id_vazby2,typ_vazby2";

			foreach (DataRow row in AlriDor.Obecne.ViceIco.PlatnePodniky2().Rows)
			{
				Int32 podnik = Convert.ToInt32(row["id"]);
				// Enterprises outside the id_min_podnik..id_max_podnik bounds are skipped, and
				// IdPodniku is set for each processed one before its queries run.
				if ((id_min_podnik <= podnik) && (podnik <= id_max_podnik))
				{

					IdPodniku = podnik;

					DateTime podnikObdobi = AlriDor.Obecne.ViceIco.ObdobiPodniku(podnik, 0);
					
					
					
					// Reads the total to distribute (ldc_sum) and the count of os_cislo 0 rows
					// holding it for this code, date and enterprise.
					ls_sql = "select sum(castka),count(*)  " +
						 "from pichacky " +
						 "where kod=@kod and datum=@datum and os_cislo = 0 and id_podniku=@podnik ";

					ParametryPrikazu prms = new ParametryPrikazu();
					prms.Add(new VelmeZo("kod", DbType.Int16, ai_kod));
					prms.Add(new VelmeZo("datum", DbType.Date, ad_datum));
					prms.Add(new VelmeZo("podnik", DbType.Int32, podnik));
					li_count = 0;
					ldc_sum = null;
					using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql, prms))
					{
						if (dr.Read())
						{
							ldc_sum = dr.GetDecimal(0, 0);
							li_count = dr.GetInt32(1, 0);
						}
					}
					// With no such row the method returns true at once, which also ends processing
					// of any enterprises not yet visited.
					if (li_count < 1)
						return true;


					// For code 1941 the rate comes from the sazba of that same os_cislo 0 row
					// rather than from an idc_Sazba field, stored as a percentage: 2.5 becomes
					// 0.025.
					if (ai_kod == 1941)
					{
						prms = new ParametryPrikazu();
						prms.Add(new VelmeZo("datum", DbType.Date, ad_datum));
						prms.Add(new VelmeZo("podnik", DbType.Int32, podnik));

						ls_sql = @"select sazba from pichacky where kod = 1941 and datum =@datum and os_cislo = 0 and id_podniku=@podnik";
						ldc_sazba1941 = SqlPrikaz.ExecuteScalar<decimal>(ls_sql, 0, ref prms);
						ldc_sazba1941 = ldc_sazba1941 / 100;
					}


					// Per-record query for methods 3 and 4: sums wage item amounts by centre and
					// both link pairs, limited to item codes below 900, 2800-2900 or 3000-8999 and
					// to items whose ciselnik flag, chosen by the switch, is '1'.
					ls_sql = "select a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2,sum(a.castka) " +
						"from pichacky a, ciselnik b " +
						"where a.kod=b.kod and a.os_cislo=@os_cislo and a.cislo_pom=@cislo_pom and a.datum=@datum and a.id_podniku=@podnik " +
						"and (a.kod<900 or a.kod between 2800 and 2900 or a.kod between 3000 and 8999)";

					// Each code picks its rate, the code (li_kat) of the pichacky row holding each
					// record's base, and the ciselnik flag column. Example: 990 uses
					// idc_SazbaStar, reads bases stored under code 900 and requires
					// zap_star_poj='1'.
					switch (ai_kod)
					{
						case 986:// financ.podpora
							ldc_sazba = idc_SazbaFinancPodpPod;
							li_kat = 986;
							ls_sql = ls_sql + " and b.zap_financ_podp='1'";
							break;
						case 988:
							ldc_sazba = idc_SazbaGar.Value;
							li_kat = 988;
							ls_sql = ls_sql + " and b.zap_gar_poj='1'";
							break;
						case 990:
							ldc_sazba = idc_SazbaStar.Value;
							li_kat = 900;
							ls_sql = ls_sql + " and b.zap_star_poj='1'";
							break;
						case 992:
							ldc_sazba = idc_SazbaInv.Value;
							li_kat = 901;
							ls_sql = ls_sql + " and b.zap_inv_poj='1'";
							break;
						case 994:
							ldc_sazba = idc_SazbaNezam.Value;
							li_kat = 905;
							ls_sql = ls_sql + " and b.zap_nezam_poj='1'";
							break;
						case 996:
							ldc_sazba = idc_SazbaNemoc.Value;
							li_kat = 906;
							ls_sql = ls_sql + " and b.zap_soc='1'";
							break;
						case 997:
							ldc_sazba = idc_SazbaUraz.Value;
							li_kat = 997;
							ls_sql = ls_sql + " and b.zap_uraz_poj='1'";
							break;
						case 998:
							ldc_sazba = idc_SazbaRez.Value;
							li_kat = 998;
							ls_sql = ls_sql + " and b.zap_rez_poj='1'";
							break;
						case 1941:
							ldc_sazba = ldc_sazba1941;
							li_kat = 1941;
							// For 1941 the condition opens a parenthesis that both branches below
							// close; is_pojem_soc_fond and is_pojem_pohotovost are inserted as
							// lists of item codes inside "in (...)" to include or exclude.
							ls_sql = ls_sql + " and ((b.kod<500 and (b.zap_uraz_poj='1' or b.zap_zdrav='1' ))";
							if (is_pojem_soc_fond != null && is_pojem_soc_fond.Length > 0)
							{
								ls_sql = ls_sql + " or b.kod in (" + is_pojem_soc_fond + "))";
							}
							else
							{
								ls_sql = ls_sql + ")";
							}
							if (is_pojem_pohotovost != null && is_pojem_pohotovost.Length > 0)
							{
								ls_sql = ls_sql + " and  b.kod not in (" + is_pojem_pohotovost + ")";
							}
							break;
						// Any other code aborts the whole call, since no rate or base code can be
						// chosen.
						default:
							as_err = "uo_rozd_poj_firmy.of_RozdelNaPP(): Chybný kód mzdové položky. Očekává se 986, 988, 989, 990, 992, 994, 996, 997, 998, 999, nebo 1941.";
							throw new NoticeException(as_err);
					}

					ls_sql = ls_sql + " group by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2 order by a.prac_str,a.id_vazby,a.typ_vazby,a.id_vazby2,a.typ_vazby2";

					// Methods 1 and 2 put each base on one centre, while 3 and 4 split it over
					// wage item centres, with 4 also keeping the link columns; any other value
					// throws.
					if (ai_zpusob != 1 && ai_zpusob != 2 && ai_zpusob != 3 && ai_zpusob != 4)
					{
						as_err = "uo_rozd_poj_firmy.of_RozdelNaPP(): Chybná identifikace způsobu rozpadu na střediska. Očekává se 1, 2, 3, nebo 4.";
						throw new AlriDor.Exceptions.NoticeException(as_err);
					}

					ParametryPrikazu prms2 = new ParametryPrikazu();
					prms2.Add(new VelmeZo("kod", DbType.Int16, li_kat));
					prms2.Add(new VelmeZo("datum", DbType.Date, ad_datum));
					prms2.Add(new VelmeZo("id_podniku", DbType.Int32, podnik));

					// For months before the period returned by ObdobiPodniku, enterprise
					// membership comes from prac_zal rows of that date; otherwise it comes from
					// pracovnici. Both branches read base rows with prizn_aut 'v' and, for 986,
					// only records with financ_podp 'a'.
					if (ad_datum < podnikObdobi)
					{
						ls_sql2 = "select a.os_cislo,a.cislo_pom,c.vym_zaklad,c.zaklad_firma,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj " +
							"from pom_mes a, telegram b, pichacky c, prac_zal d where a.os_cislo=b.os_cislo and a.datum=b.datum " +
							"and a.os_cislo=c.os_cislo and a.cislo_pom=c.cislo_pom and a.datum=c.datum and a.os_cislo=d.os_cislo " +
							"and a.datum=d.datum and d.id_podniku=@id_podniku and a.datum=@datum and a.os_cislo<>0 and c.kod=@kod  and prizn_aut='v' ";
						if (ai_kod == 986)
						{
							ls_sql2 = ls_sql2 + "and a.financ_podp = 'a'";
						}
						ls_sql2 = ls_sql2 + " order by a.os_cislo asc, a.cislo_pom asc";
					}
					else
					{
						ls_sql2 = "select a.os_cislo,a.cislo_pom,c.vym_zaklad,c.zaklad_firma,a.prac_str,a.prac_kateg,b.str,b.zdrav_poj " +
							"from pom_mes a, telegram b, pichacky c, pracovnici d where a.os_cislo=b.os_cislo and a.datum=b.datum " +
							"and a.os_cislo=c.os_cislo and a.cislo_pom=c.cislo_pom and a.datum=c.datum and a.os_cislo=d.os_cislo and d.id_podniku=@id_podniku " +
							"and a.datum=@datum and a.os_cislo<>0 and c.kod=@kod and c.prizn_aut='v'";
						if (ai_kod == 986)
						{
							ls_sql2 = ls_sql2 + "and a.financ_podp = 'a'";
						}
						ls_sql2 = ls_sql2 + " order by a.os_cislo asc, a.cislo_pom asc";
					}



					using (IDataReader dr = SqlPrikaz.ExecuteReader(ls_sql2, prms2))
					{
						while (dr.Read())
						{
							// vym_zaklad goes to ldc_Cast0 and zaklad_firma to ldc_zakl; in
							// methods 3 and 4 item amounts are scaled by ldc_zakl / ldc_Cast0.
							ldc_OSC = dr.GetDecimal(0, 0);
							li_CPom = dr.GetInt16(1, -1);
							decimal ldc_Cast0 = dr.GetDecimal(2, 0);
							ldc_zakl = dr.GetDecimal(3, 0);
							ls_str = dr.GetString(4, "").Trim();
							decimal? tmp00 = GetNullOrData.GetInt16(dr, 5);
							li_pkat = (tmp00 == null) ? null : (int?)tmp00.Value;
							ls_pstr = GetNullOrData.GetString(dr, 6).Trim();
							tmp00 = GetNullOrData.GetInt16(dr, 7);
							li_zp = (tmp00 == null) ? null : (int?)tmp00.Value;
							// Turning off the category or insurer split nulls these keys, so
							// records that differ only there merge into the same anv_data row.
							if (!ab_dlepk)
								li_pkat = null;
							if (!ab_dlezp)
								li_zp = null;

							if (ai_zpusob == 1 || ai_zpusob == 2)//rozpad pouze na jedno stredisko
							{
								// A record with vym_zaklad 0 is not added by methods 1 or 2,
								// because the 3/4 block below is skipped as well.
								if (ldc_Cast0 != 0)
								{
									// Method 1 takes the centre from telegram.str, method 2 from
									// pom_mes.prac_str.
									if (ai_zpusob == 1)
										ls_stred = ls_pstr;
									else
										ls_stred = ls_str;

									// The Select filter uses the same keys the row would get; null
									// keys need "is null" because "=" never matches a null value.
									ls_filt = "os_cislo=" + ldc_OSC.ToString() + " and cislo_pom=" + li_CPom.ToString();

									if (ls_stred == null)
										ls_filt = ls_filt + " and str is null ";
									else
										ls_filt = ls_filt + " and str='" + ls_stred + "'";

									if (li_pkat == null)
										ls_filt = ls_filt + " and prac_kateg is null";
									else
										ls_filt = ls_filt + " and prac_kateg=" + li_pkat.ToString();

									if (li_zp == null)
										ls_filt = ls_filt + " and zp is null";
									else
										ls_filt = ls_filt + " and zp=" + li_zp.ToString();

									ls_filt = ls_filt + " and id_podniku=" + podnik.ToString();

									// A matching row accumulates zaklad; a new row starts with
									// castka 0, which the second pass computes.
									DataRow[] data_rows = anv_data.Select(ls_filt);
									if (data_rows.Length == 0)
									{
										DataRow dr_new = anv_data.Rows.Add();
										dr_new["os_cislo"] = ldc_OSC;
										dr_new["cislo_pom"] = li_CPom;
										dr_new["str"] = ls_stred;
										dr_new["prac_kateg"] = li_pkat.Int32OrDbNull();
										dr_new["zp"] = li_zp.Int32OrDbNull();
										dr_new["zaklad"] = ldc_zakl;
										dr_new["castka"] = 0;
										dr_new["id_podniku"] = podnik;
									}
									else
									{
										DataRow dr_new = data_rows[0];
										dr_new["zaklad"] = dr_new["zaklad"].SafeDecimal(0) + ldc_zakl;
									}
									continue;
								}
							}

							if (ai_zpusob == 3 || ai_zpusob == 4)	// rozpad na vice pracovnich stredisek
							{

								// For each record, ldc_Cast1 sums the distributed parts and
								// ll_PosMax tracks the anv_data index of the largest part, which
								// later absorbs the remainder.
								ldc_Cast1 = 0;
								ll_PosMax = null;
								ldc_maxzakl = null;

								prms = new ParametryPrikazu();
								prms.Add(new VelmeZo("os_cislo", DbType.Decimal, ldc_OSC));
								prms.Add(new VelmeZo("cislo_pom", DbType.Int16, li_CPom));
								prms.Add(new VelmeZo("datum", DbType.Date, ad_datum));
								prms.Add(new VelmeZo("podnik", DbType.Int32, podnik));

								using (IDataReader dr2 = SqlPrikaz.ExecuteReader(ls_sql, prms))
								{
									while (dr2.Read())
									{
										ls_stred = GetNullOrData.GetString(dr2, 0).SafeTrim();
										li_vazb = GetNullOrData.GetInt32(dr2, 1);
										ls_druhvazb = GetNullOrData.GetString(dr2, 2).SafeTrim();
										li_vazb2 = GetNullOrData.GetInt32(dr2, 3);
										ls_druhvazb2 = GetNullOrData.GetString(dr2, 4).SafeTrim();
										ldc_cast = dr2.GetDecimal(5, 0);

										// Only method 4 keeps the link columns; method 3 merges
										// parts across them.
										if (ai_zpusob != 4)
										{
											li_vazb = null;
											ls_druhvazb = null;
											li_vazb2 = null;
											ls_druhvazb2 = null;
										}

										// Items are rescaled when the assigned base differs from
										// the full one. Example: item 6000, zaklad_firma 30000 and
										// vym_zaklad 40000 give 6000 * 0.75 = 4500 after
										// TCastka.Round.
										if (ldc_Cast0 != ldc_zakl && ldc_Cast0 != 0)
											ldc_cast = TCastka.Round(ldc_cast * (ldc_zakl / ldc_Cast0)).GetValueOrDefault();

										ldc_Cast1 = ldc_Cast1 + ldc_cast;

										ls_filt = "os_cislo=" + ldc_OSC.ToString() + " and cislo_pom=" + li_CPom.ToString();

										if (ls_stred == null)
											ls_filt = ls_filt + " and str is null";
										else
											ls_filt = ls_filt + " and str='" + ls_stred + "'";

										if (li_vazb == null)
											ls_filt = ls_filt + " and id_vazby is null";
										else
											ls_filt = ls_filt + " and id_vazby=" + li_vazb.ToString();

										if (ls_druhvazb == null)
											ls_filt = ls_filt + " and typ_vazby is null";
										else
											ls_filt = ls_filt + " and typ_vazby='" + ls_druhvazb + "'";

										if (li_vazb2 == null)
											ls_filt = ls_filt + " and id_vazby2 is null";
										else
											ls_filt = ls_filt + " and id_vazby2=" + li_vazb2.ToString();

										if (ls_druhvazb2 == null)
											ls_filt = ls_filt + " and typ_vazby2 is null";
										else
											ls_filt = ls_filt + " and typ_vazby2='" + ls_druhvazb2 + "'";

										if (li_pkat == null)
											ls_filt = ls_filt + " and prac_kateg is null";
										else
											ls_filt = ls_filt + " and prac_kateg=" + li_pkat.ToString();

										if (li_zp == null)
											ls_filt = ls_filt + " and zp is null";
										else
											ls_filt = ls_filt + " and zp=" + li_zp.ToString();

										ls_filt = ls_filt + " and id_podniku=" + podnik.ToString();

										DataRow[] data_rows = anv_data.Select(ls_filt);
										DataRow dr_new = null;
										if (data_rows.Length == 0)
										{
											dr_new = anv_data.Rows.Add();
											dr_new["os_cislo"] = ldc_OSC;
											dr_new["cislo_pom"] = li_CPom;
											dr_new["str"] = ls_stred;
											if (li_vazb != null)
												dr_new["id_vazby"] = li_vazb;
											if (ls_druhvazb != null)
												dr_new["typ_vazby"] = ls_druhvazb;
											if (li_vazb2 != null)
												dr_new["id_vazby2"] = li_vazb2;
											if (ls_druhvazb2 != null)
												dr_new["typ_vazby2"] = ls_druhvazb2;
											if (li_pkat != null)
												dr_new["prac_kateg"] = li_pkat;
											if (li_zp != null)
												dr_new["zp"] = li_zp;
											dr_new["zaklad"] = ldc_cast;
											dr_new["castka"] = 0;
											dr_new["id_podniku"] = podnik;
										}
										else
										{
											dr_new = data_rows[0];
											dr_new["zaklad"] = dr_new["zaklad"].SafeDecimal(0) + ldc_cast;
										}

										// The strictly-larger test keeps the first of several
										// equal parts as the remainder target.
										if (ldc_maxzakl != null)
										{
											if (ldc_cast <= ldc_maxzakl)
												continue;
										}
										ll_PosMax = anv_data.Rows.IndexOf(dr_new);
										ldc_maxzakl = ldc_cast;
									}
								} //end while

								// With no wage items, the whole base (ldc_Cast1 is still 0) goes
								// to a new row on the pom_mes centre, with no links.
								if (ll_PosMax == null) //while loop is without a single item, create empty
								{
									DataRow dr_new = anv_data.Rows.Add();
									dr_new["os_cislo"] = ldc_OSC;
									dr_new["cislo_pom"] = li_CPom;
									dr_new["str"] = ls_str;
									if (li_pkat != null)
										dr_new["prac_kateg"] = li_pkat;
									if (li_zp != null)
										dr_new["zp"] = li_zp;

									dr_new["zaklad"] = ldc_zakl - ldc_Cast1;
									dr_new["castka"] = 0;
									dr_new["id_podniku"] = podnik;
								}
								else  //adds the rest if any
								{
									// Any rounding or uncovered part goes to the largest part.
									// Example: base 10000 with three items of 3333.33 leaves 0.01,
									// which is added to the first of them.
									if (ldc_Cast1 != ldc_zakl)
									{

										DataRow dr_new = anv_data.Rows[(Int32)ll_PosMax];
										dr_new["zaklad"] = anv_data.Rows[(Int32)ll_PosMax]["zaklad"].SafeDecimal(0) + ldc_zakl - ldc_Cast1;
									}

								}
							} //end if, cond: ai_zpusob (3 or 4)
						} //end of cursor
					}

					// The second pass computes castka for every row currently in anv_data,
					// including rows added for enterprises processed earlier, and picks the row
					// that will take the rounding difference.
					ldc_Cast1 = 0;
					ll_PosMax = null;
					ldc_maxzakl = null;
					for (li_i = 0; li_i < anv_data.Rows.Count; li_i++)
					{
						// Dates before 2009 use TCastka.Nahoru on zaklad times the rate; later
						// dates use TCastka.SocPoj.
						if (ad_datum < new DateTime(2009, 1, 1))
							ldc_cast = TCastka.Nahoru(anv_data.Rows[li_i]["zaklad"].SafeDecimal(0) * ldc_sazba);
						else
						{
							// For 994 from March 2022, the rate is read per record from the
							// sazba_firma of its code 905 row, as a percentage, and rows without
							// os_cislo or cislo_pom get rate 0. ldc_sazba is overwritten, so every
							// later row in this loop also uses a per-record rate.
							if (ai_kod == 994 && ad_datum >= new DateTime(2022, 3, 1))
							{
								if (anv_data.Rows[li_i]["os_cislo"] == DBNull.Value || anv_data.Rows[li_i]["cislo_pom"] == DBNull.Value)
								{
									ldc_sazba = 0;
								}
								else
								{
									ldc_OSC = Convert.ToDecimal(anv_data.Rows[li_i]["os_cislo"]);
									li_CPom = Convert.ToInt16(anv_data.Rows[li_i]["cislo_pom"]);

									ParametryPrikazu prms3 = new ParametryPrikazu();
									prms3.Add(new VelmeZo("ldc_Osc", DbType.Decimal, ldc_OSC));
									prms3.Add(new VelmeZo("li_CPom", DbType.Int16, li_CPom));
									prms3.Add(new VelmeZo("ad_Datum", DbType.Date, ad_datum));
									ldc_sazba = SqlPrikaz.ExecuteScalar<decimal>(
										@"select sazba_firma from pichacky where os_cislo =@ldc_Osc and cislo_pom =@li_CPom and kod = 905 and datum =@ad_Datum and prizn_aut = 'v'",
										0, ref prms3) / 100;
								}
							}

							ldc_cast = TCastka.SocPoj(anv_data.Rows[li_i]["zaklad"].SafeDecimal(0) * ldc_sazba);
						}
						anv_data.Rows[li_i]["castka"] = ldc_cast;
						ldc_Cast1 = ldc_Cast1 + ldc_cast;

						// Only rows on the as_strzaokrrozd centre, or any centre when it is empty,
						// can become the target; among them the first row with the largest castka
						// wins.
						if (ldc_maxzakl != null)
						{
							if (ldc_cast <= ldc_maxzakl)
								continue;
						}
						if (as_strzaokrrozd == "" || as_strzaokrrozd == anv_data.Rows[li_i]["str"].SafeString())
						{
							ll_PosMax = li_i;
							ldc_maxzakl = ldc_cast;
						}
					}
					ldc_csum = ldc_Cast1;
					// Example: total 1000 and shares 333 + 333 + 333 = 999 leave a difference of
					// 1. It is added to the target row when ab_pricistzaokrrozd is set and a
					// target exists; otherwise a new row with zaklad 0 carries it.
					if (ldc_csum != ldc_sum)
					{
						if (ab_pricistzaokrrozd && ll_PosMax != null)
							anv_data.Rows[(Int32)ll_PosMax]["castka"] = anv_data.Rows[(Int32)ll_PosMax]["castka"].SafeDecimal() + ldc_sum - ldc_Cast1;
						else
						{
							// Without a target row, the difference row takes its centre from
							// as_strzaokrrozd or zjistiStr, its category from zjistiPK and its
							// insurer from zjistiZP; each helper's failure throws NoticeException
							// with as_err.
							if (ll_PosMax == null)  //nenasly se zadne radky (pravdepodobne na zadane datum nejsou praconvnici), aby byl zohledneny i rozdily v pripade, ze by byly castky jen na box 9, vytvori se prazdny radek
							{
								if (as_strzaokrrozd != "")
									ls_stred = as_strzaokrrozd;
								else
								{
									if (zjistiStr(ad_datum, ref ls_stred, ref as_err) == false)
										throw new NoticeException(as_err);
								}

								if (ab_dlepk)
								{
									if (zjistiPK(ad_datum, ref li_pkat, ref as_err) == false)
										throw new NoticeException(as_err);
								}
								else
									li_pkat = null;

								if (ab_dlezp && ai_kod == 999)
								{
									if (zjistiZP(ad_datum, ref li_zp, ref as_err) == false)
										throw new NoticeException(as_err);
								}
								else
									li_zp = null;

								li_vazb = null;
								ls_druhvazb = null;
								li_vazb2 = null;
								ls_druhvazb2 = null;
							}
							else
							{
								// Otherwise the difference row copies the target row's keys, but
								// uses as_strzaokrrozd as the centre when it is given.
								if (as_strzaokrrozd != "")
									ls_stred = as_strzaokrrozd;
								else
									ls_stred = anv_data.Rows[(Int32)ll_PosMax]["str"].SafeString();

								li_pkat = anv_data.Rows[(Int32)ll_PosMax]["prac_kateg"].SafeInt16();
								li_vazb = anv_data.Rows[(Int32)ll_PosMax]["id_vazby"].SafeInt32();
								ls_druhvazb = anv_data.Rows[(Int32)ll_PosMax]["typ_vazby"].SafeString();
								li_vazb2 = anv_data.Rows[(Int32)ll_PosMax]["id_vazby2"].SafeInt32();
								ls_druhvazb2 = anv_data.Rows[(Int32)ll_PosMax]["typ_vazby2"].SafeString();
								li_zp = anv_data.Rows[(Int32)ll_PosMax]["zp"].SafeInt16();

							}

							// The difference row has no os_cislo or cislo_pom and zaklad 0, so
							// only castka carries the difference.
							DataRow dr_new = anv_data.Rows.Add();
							dr_new["str"] = ls_stred;

							if (li_vazb != null)
								dr_new["id_vazby"] = li_vazb;
							if (ls_druhvazb != null)
								dr_new["typ_vazby"] = ls_druhvazb;
							if (li_vazb2 != null)
								dr_new["id_vazby2"] = li_vazb2;
							if (ls_druhvazb2 != null)
								dr_new["typ_vazby2"] = ls_druhvazb2;
							if (li_pkat != null)
								dr_new["prac_kateg"] = li_pkat;
							if (li_zp != null)
								dr_new["zp"] = li_zp;

							dr_new["zaklad"] = 0;
							dr_new["castka"] = ldc_sum - ldc_Cast1;
							dr_new["id_podniku"] = podnik;
						}
					}
				}
			}

            // Reached once every enterprise in range has been processed without an early return.
            return true;

		}


	}
}
