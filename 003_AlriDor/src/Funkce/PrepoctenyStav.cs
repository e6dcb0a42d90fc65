/*
 * Computes average headcounts over a range of whole months: registered (evid), converted (prepoc)
 * and outside registration (mimo_evid). The constructor reads payroll parameters once into fields:
 * daily hours, the E3 type, the cycle flag with its schedule table, and the p_dr type list.
 * PoctyPrac then walks the range month by month and picks a source per month. If pom_zal has rows
 * dated that month's first day, it sums the stored per-row values through _pocty_prac_zal.
 * Otherwise _pocty_prac_prac derives day-weighted counts from prac_pom employment records. The
 * monthly results are added up and divided by the number of months.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using System.Security;
using AlriDor.Prava;


namespace AlriDor.Funkce
{
   public class PrepoctenyStav
   {
      /// <summary>
      /// Set true by the constructor; while true, both monthly queries exclude druh_pom 4 and 5.
      /// </summary>
      private bool ib_bez_dohod;
      /// <summary>
      /// Weekly contract hours, daily hours times 5 (8 gives 40); the divisor when cycle hours
      /// convert days in _pocty_prac_prac.
      /// </summary>
      private decimal idc_tyd_uvazek;
      private decimal idc_zak_uvazek;
      /// <summary>
      /// Hours fund of Globals.AktObdobi: days flagged as work day or holiday, times daily hours.
      /// ii_dny_celkem receives that month's day count from dny.
      /// </summary>
      private decimal idc_fond;
      private int ii_dny_celkem = 0;
      private DataTable ids_prpom = new System.Data.DataTable();
      private DataTable ids_abs = new System.Data.DataTable();
      private string is_e3_podm = "";
      /// <summary>
      /// Lowercased, pipe-delimited list of employment types such as "|3|5|". For these types
      /// prepoc comes from punched hours instead of the contract ratio. When it is empty, the "|x|"
      /// search never matches.
      /// </summary>
      private string is_p_dr = "";
      private bool ib_cykl_jinak = false;
      /// <summary>
      /// Weekly hours per schedule, filled by nacti_cykly only when ib_cykl_jinak is true; when
      /// empty, get_tydhod_cyklus returns 0 for every schedule.
      /// </summary>
      private List<str_cykly_hod> istr_tyd = new List<str_cykly_hod>();

      private bool _RadPrava;
      /// <summary>
      /// When true, both monthly readers skip any row that Globals.RadkovePrava.OsCislo rejects for
      /// that person and employment number. The constructor sets it false.
      /// </summary>
      public bool RadkovePrava
      {
         get { return _RadPrava; }
         set { _RadPrava = value; }
      }


      /// <summary>
      /// One schedule's cycle, where hod_tyden is the cycle's average daily hours times 7.
      /// </summary>
      struct str_cykly_hod
      {
         public int cis_roz;
         public int cyklus;
         public decimal hod_tyden;
      }

      public PrepoctenyStav()
      {
         ib_bez_dohod = true;

         RadkovePrava = false;

         // Example: daily hours 8 and 21 counted days in the current period give a fund of 168.
         idc_zak_uvazek = Convert.ToDecimal(ZjistiParMzdy.Get("zak_uvazek"));
         int liPocetDnu = dny(Globals.AktObdobi, ref ii_dny_celkem);
         idc_fond = liPocetDnu * idc_zak_uvazek;
         // E3 bereme pokd je parametr stavy_zam_e3 nastaven na A (ANO)
         if (Parametr_cti.Get("stavy_zam_e3", DateTime.Now).Trim().ToLower() == "a")
            is_e3_podm = "3";
         else
            is_e3_podm = "x";  // at nic nenajdem

         idc_tyd_uvazek = idc_zak_uvazek * 5;

         // cykly pouzivame?
         ib_cykl_jinak = Parametr_cti.Get("stavy_zam_cykly", System.DateTime.Now).Trim().ToLower() == "a";
         if (ib_cykl_jinak)
            nacti_cykly();

         // zatim ano, pak se uvidi az bude priste parametr pouzit
         is_p_dr = Parametr_cti.Get("stavy_zam_p_dr", System.DateTime.Now).Trim().ToLower();
         // Wrapping the list in pipes makes the later Contains a whole-token match: "3,5" becomes
         // "|3|5|", so "|3|" cannot match inside "|13|".
         if (is_p_dr != "")
         {
            is_p_dr = is_p_dr.Replace(",", "|");
            is_p_dr = "|" + is_p_dr + "|";
         }
      }




      /// <summary>
      /// Returns false without computing when from is after to, when from is not the 1st, or when
      /// to is not the last day of its month. The out values are per-month averages.
      /// </summary>
      public bool PoctyPrac(DateTime ad_obd_od, DateTime ad_obd_do, string as_podminka, string as_tabulky,
                            out decimal evid, out decimal prepoc, out decimal mimo_evid, string as_co)
      {

         int li_md_do, li_rk_do;
         int li_md_od, li_rk_od;
         int li_md, li_rk;
         DateTime ldt_od, ldt_do;
         String ls_tab, ls_pom;
         decimal ldc_evid;
         decimal ldc_prepoc;
         decimal ldc_mimo;
         int li_pocet = 0;
         evid = 0;
         prepoc = 0;
         mimo_evid = 0;
         ldc_evid = 0;
         ldc_prepoc = 0;
         ldc_mimo = 0;

         // pokud je datum od vetší než datum do konec
         if (F_DateTime.DaysAfter(ad_obd_od, ad_obd_do) < 0)
            return false;

         if (ad_obd_od.Day != 1 || ad_obd_do != ad_obd_do.PosledniDen())
            return false;

         if (as_podminka == null)
            as_podminka = "";
         if (as_tabulky == null)
            as_tabulky = "";

         li_md_od = ad_obd_od.Month;
         li_rk_od = ad_obd_od.Year;

         li_md = li_md_od;
         li_rk = li_rk_od;

         li_md_do = ad_obd_do.Month;
         li_rk_do = ad_obd_do.Year;

         evid = 0;
         prepoc = 0;
         mimo_evid = 0;

         ldt_od = ad_obd_od;
         // Steps through the first day of each month up to the first day of the end month.
         // November 2014 to February 2015 makes four passes, so li_pocet is 4.
         while (ldt_od <= new DateTime(li_rk_do, li_md_do, 1))
         {
            ldt_do = ldt_od.PosledniDen();

            li_pocet = li_pocet + 1;

            // The snapshot source is chosen when pom_zal holds any row dated exactly this month's
            // first day.
            int pocet_z = (int)SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM pom_zal WHERE datum = " + SqlPrikaz.DateTimeToString(ldt_od)).Value;

            if (pocet_z > 0)
            {
               ls_tab = "prac_pom";
               ls_pom = "pom_zal";
            }
            else
            {
               ls_tab = "pom_zal";
               ls_pom = "prac_pom";
            }

            // Table names in the caller's condition and extra tables are swapped to the chosen
            // source. Because the parameters are reassigned, the swap carries into later months,
            // and a month of the other kind swaps them back.
            if (as_podminka.Length > 0)
               as_podminka = as_podminka.Replace(ls_tab, ls_pom);
            if (as_tabulky.Length > 0)
               as_tabulky = as_tabulky.Replace(ls_tab, ls_pom);

            // "Z" keeps only women by birth number, "M" only persons under 18; any other value
            // counts everyone.
            as_co = as_co.Trim().ToUpper();

            if (pocet_z > 0)
               _pocty_prac_zal(ldt_od, ldt_do, as_podminka, as_tabulky, out ldc_evid, out ldc_prepoc, out ldc_mimo, as_co);
            else
               _pocty_prac_prac(ldt_od, ldt_do, as_podminka, as_tabulky, out ldc_evid, out ldc_prepoc, out ldc_mimo, as_co);

            evid = evid + ldc_evid;
            prepoc = prepoc + ldc_prepoc;
            mimo_evid = mimo_evid + ldc_mimo;
            li_md = li_md + 1;
            if (li_md > 12)
            {
               li_md = 1;
               li_rk = li_rk + 1;
            }
            ldt_od = new DateTime(li_rk, li_md, 1);
         }

         // li_pocet is at least 1, because the checks above guarantee at least one pass.
         evid = evid / li_pocet;
         prepoc = prepoc / li_pocet;
         mimo_evid = mimo_evid / li_pocet;

         return true;


      }

      // pomocny zameceni
      private void _pocty_prac_zal(System.DateTime datOd, System.DateTime datDo, string podminka, string tabulky,
                                   out decimal evid, out decimal prepoc, out decimal mimo_evid, string co)
      {
         // Sums stored prep, evid and mimo values from pom_zal; unlike the prac_pom path, it does
         // no division by days.
         String ls_sql;
         string rc;
         decimal pom;
         RadkovePrava keycheckpom = Globals.RadkovePrava;

         evid = 0;
         prepoc = 0;
         mimo_evid = 0;

         string bezDohod = "";
         if (ib_bez_dohod)
            bezDohod = " AND pom_zal.druh_pom NOT IN('4', '5')";

         if (tabulky == null)
            tabulky = "";
         if (tabulky.Length > 0)
            tabulky = ", " + tabulky;

         // Both ends of BETWEEN use datOd, so only rows dated the month's first day are read;
         // types 0, 6, 7 and 8 are excluded.
         ls_sql = "select prep, evid, mimo, rodne_cislo, pracovnici.os_cislo, pom_zal.cislo_pom from pracovnici, pom_zal" + tabulky +
                  " where pom_zal.os_cislo = pracovnici.os_cislo and pom_zal.datum" +
                  " between " + SqlPrikaz.DateTimeToString(datOd) + " and " + SqlPrikaz.DateTimeToString(datOd) +
                  " and pom_zal.druh_pom <> '0' and pom_zal.druh_pom <> '6' and pom_zal.druh_pom <> '7' and pom_zal.druh_pom <> '8' " + bezDohod;
         if (!string.IsNullOrEmpty(podminka))
            ls_sql += " and " + podminka;

         using (IDataReader reader = SqlPrikaz.ExecuteReader(ls_sql, null))
         {
            while (reader.Read())
            {
               // nejdriv kontrola osobnich cisel
               pom = reader.GetDecimal(4);
               // A null employment number becomes -1 before the rights check.
               int cislo_pom = (int)GetNullOrData.GetInt16(reader, 5, -1);
               if (RadkovePrava && !keycheckpom.OsCislo(pom, (short)cislo_pom))
                  continue;

               rc = GetNullOrData.GetString(reader, 3);
               if (rc == null) rc = "";
               else rc = rc.Trim();

               if (co == "Z" && !F_RodneCislo.Zena(rc)) continue;
               // Age is taken on the month's last day; "M" skips anyone aged 18 or more.
               if (co == "M" && F_RodneCislo.Vek(rc, datDo.PosledniDen()) >= 18) continue;

               // Null columns add zero.
               prepoc += GetNullOrData.GetDecimal(reader, 0) ?? 0;
               evid += GetNullOrData.GetDecimal(reader, 1) ?? 0;
               mimo_evid += GetNullOrData.GetDecimal(reader, 2) ?? 0;

            }
            reader.Close();
         }

      }

      /// <summary>
      /// Counts person-days in one month from employment records overlapping it. Each record's days
      /// in range, minus its Dny_Mimo days, add to evid, and the Dny_Mimo days add to mimo_evid.
      /// prepoc adds days scaled by the contract ratio, or punched hours over the month's hours
      /// fund.
      /// </summary>
      private void _pocty_prac_prac(System.DateTime ad_obd_od, System.DateTime ad_obd_do, string as_podminka, string as_tabulky,
                                    out decimal adc_evid, out decimal adc_prepoc, out decimal adc_mimo_evid, string co)
      {
         System.Nullable<System.DateTime> ldt_dn;
         System.Nullable<System.DateTime> ldt_du;
         decimal ldc_os_cislo;
         System.Nullable<decimal> ldc_zak_uvazek;
         System.Nullable<decimal> ldc_hod_uvazek;
         decimal ldc_fond;
         System.Nullable<decimal> ldc_hodiny;
         System.Nullable<decimal> ldc_zakuv;
         System.Nullable<decimal> ldc_hodden = 0;
         int li_dny_cel;
         System.Nullable<int> li_dny_do_mom;
         int li_dny;
         System.Nullable<int> li_smena;
         System.Nullable<int> li_typ_kal;
         System.Nullable<int> li_cislo_pom;
         string ls_sql;
         string ls_datum;
         string ls_druh_pom;
         string ls_bez_dohod;
         string ls_rc;
         RadkovePrava keycheckpom;

         adc_evid = 0;
         adc_prepoc = 0;
         adc_mimo_evid = 0;

         // A reversed range leaves all three outputs at zero.
         if (ad_obd_do < ad_obd_od)
            return;

         keycheckpom = Globals.RadkovePrava;

         ls_bez_dohod = "";
         if (ib_bez_dohod)
            ls_bez_dohod = " AND prac_pom.druh_pom NOT IN('4', '5')";

         // Days in the period inclusive, e.g. 30 for April; every person-day total is divided by
         // it.
         li_dny_cel = (int)(F_DateTime.DaysAfter(ad_obd_od, ad_obd_do) + 1);

         ls_datum = " BETWEEN " + SqlPrikaz.DateTimeToString(ad_obd_od) + " AND " + SqlPrikaz.DateTimeToString(ad_obd_do);

         // Work days plus holidays in the period; times daily hours this gives the fund used to
         // convert punched hours.
         li_dny_do_mom = SqlPrikaz.ExecuteScalarInt32("SELECT count(*) " +
                                                      "FROM kalendar " +
                                                      "WHERE (prac_den = 'p' OR svatek = 'a') " +
                                                      "AND datum" + ls_datum);
         if (li_dny_do_mom == null)
            li_dny_do_mom = 0;

         ldc_zakuv = Convert.ToDecimal(ZjistiParMzdy.Get("zak_uvazek"));
         if (ldc_zakuv == null) ldc_zakuv = 0;
         ldc_fond = (li_dny_do_mom * ldc_zakuv).Value;

         adc_evid = 0;
         adc_prepoc = 0;
         adc_mimo_evid = 0;

         if (as_tabulky == null)
            as_tabulky = "";
         if (as_tabulky.Length > 0)
            as_tabulky = ", " + as_tabulky;

         // Selects employment that started by the period end and ended on or after its start, or
         // has no end date; types 0, 6, 7 and 8 are excluded.
         ls_sql = "select pracovnici.os_cislo, prac_pom.zak_uvazek, prac_pom.hod_uvazek, prac_pom.datum_nastupu, prac_pom.datum_ukonc, prac_pom.druh_pom, prac_pom.cislo_pom, prac_pom.typ_kal, prac_pom.jkz, prac_pom.smena, pracovnici.rodne_cislo from pracovnici, prac_pom" + as_tabulky +
                  " where prac_pom.os_cislo = pracovnici.os_cislo and prac_pom.datum_nastupu <= " + SqlPrikaz.DateTimeToString(ad_obd_do) +
                  "and (prac_pom.datum_ukonc >= " + SqlPrikaz.DateTimeToString(ad_obd_od) +
                  " or prac_pom.datum_ukonc is null) and prac_pom.druh_pom <> '0' and prac_pom.druh_pom <> '6' and prac_pom.druh_pom <> '7' and prac_pom.druh_pom <> '8' " + ls_bez_dohod;
         if (!string.IsNullOrEmpty(as_podminka))
            ls_sql += "and " + as_podminka;

         using (IDataReader ds_pom = SqlPrikaz.ExecuteReader(ls_sql, null))
         {
            while (ds_pom.Read())
            {
               ldc_os_cislo = ds_pom.GetDecimal(0);
               li_cislo_pom = GetNullOrData.GetInt16(ds_pom, 6);

               // li_cislo_pom.Value throws if the employment number column is null.
               if (RadkovePrava && !keycheckpom.OsCislo(ldc_os_cislo, (short)li_cislo_pom.Value))
                  continue;

               ls_rc = GetNullOrData.GetString(ds_pom, 10);
               if (ls_rc == null) ls_rc = "";
               else ls_rc = ls_rc.Trim();
               if (co == "Z" && !F_RodneCislo.Zena(ls_rc)) continue;
               if (co == "M" && F_RodneCislo.Vek(ls_rc, ad_obd_do) >= 18) continue;

               ldc_zak_uvazek = GetNullOrData.GetDecimal(ds_pom, 1);
               ldc_hod_uvazek = GetNullOrData.GetDecimal(ds_pom, 2);
               ldt_dn = GetNullOrData.GetDateTime(ds_pom, 3);
               ldt_du = GetNullOrData.GetDateTime(ds_pom, 4);
               ls_druh_pom = GetNullOrData.GetString(ds_pom, 5);
               li_typ_kal = GetNullOrData.GetInt16(ds_pom, 7);
               li_smena = GetNullOrData.GetInt16(ds_pom, 9);

               if (ldc_zak_uvazek == null) ldc_zak_uvazek = 0;
               if (ldc_hod_uvazek == null) ldc_hod_uvazek = 0;

               li_dny = Dny_Mimo.Get(ldc_os_cislo, li_cislo_pom.Value, ad_obd_od, ad_obd_do);

               // Clips the employment to the period. A start on 10 April, open-ended, gives 21
               // days in April, and pocet subtracts the Dny_Mimo days from that.
               if ((F_DateTime.DaysAfter(ldt_dn.Value, ad_obd_od)) > 0)
                  ldt_dn = ad_obd_od;
               if (ldt_du == null || (F_DateTime.DaysAfter(ad_obd_do, ldt_du.Value) > 0))
                  ldt_du = ad_obd_do;

               int liPocetDni = (int)(F_DateTime.DaysAfter(ldt_dn.Value, ldt_du.Value) + 1);
               int pocet = liPocetDni - li_dny;

               // Only types 1, 2 and is_e3_podm add to any total; rows of other types are read but
               // contribute nothing.
               if (ls_druh_pom.Trim() == "1" || ls_druh_pom.Trim() == "2" || ls_druh_pom.Trim() == is_e3_podm)
               {
                  adc_evid = adc_evid + pocet;
                  adc_mimo_evid = adc_mimo_evid + li_dny;
                  // s odchodnym doslo ke zruseni pameti s hodinami.. mozna
                  if (ls_druh_pom.Trim() == "5" || ls_druh_pom.Trim() == "7")
                     continue;

                  // Contract hours that are set, for a type not in is_p_dr, scale days by a ratio.
                  // For example, 4 of 8 daily hours over 21 days adds 10.5, and contract hours at
                  // or above daily hours count as full days.
                  if (ldc_hod_uvazek != 0 && !is_p_dr.Contains("|" + ls_druh_pom.Trim() + "|"))
                  {
                     // vypocet 6/12 ci 5/9
                     if (li_typ_kal == 7)
                     {
                        // Calendar type 7 with cycles weights days by schedule weekly hours over
                        // weekly contract: 20 days × 37.5 / 40 adds 18.75. An unknown schedule
                        // adds 0.
                        if (ib_cykl_jinak)
                           adc_prepoc = adc_prepoc + ((decimal)pocet * get_tydhod_cyklus(li_smena) / idc_tyd_uvazek);
                        else
                           adc_prepoc = adc_prepoc + (decimal)pocet;
                     }
                     else if (ldc_hod_uvazek >= ldc_zak_uvazek)
                        adc_prepoc = adc_prepoc + (decimal)pocet;
                     else
                        adc_prepoc = adc_prepoc + ((decimal)pocet * ldc_hod_uvazek.Value / ldc_zak_uvazek.Value);
                  }
                  else
                  {
                     // Otherwise, punched hours with kod below 170, not marked 'o', within the
                     // period, accumulate in ldc_hodden across all such persons.
                     ldc_hodiny = SqlPrikaz.ExecuteScalarDecimal("select sum(hodiny) " +
                                                                 " from pichacky " +
                                                                 " where os_cislo = " + ldc_os_cislo.ToString() +
                                                                 " and cislo_pom = " + li_cislo_pom.ToString() +
                                                                 " and kod < 170 " +
                                                                 " and prizn_aut <> 'o' " +
                                                                 " and datum" + ls_datum);
                     if (ldc_hodiny == null) ldc_hodiny = 0;
                     if (ldc_hodiny > 0)
                        ldc_hodden = ldc_hodden + ldc_hodiny;
                  }
               }
            }
            ds_pom.Close();
         }

         // Turns person-days into an average headcount: 90 person-days in a 30-day April give
         // 3.00.
         adc_evid = adc_evid / li_dny_cel;
         adc_prepoc = adc_prepoc / li_dny_cel;
         adc_mimo_evid = adc_mimo_evid / li_dny_cel;

         // Punched hours become full-time equivalents: 84 hours over a 168-hour fund add 0.5 to
         // prepoc.
         if (ldc_fond > 0 && ldc_hodden > 0)
            adc_prepoc = adc_prepoc + (ldc_hodden.Value / ldc_fond);


      }

      /// <summary>
      /// Linear search that returns the first matching schedule's weekly hours; a null or unknown
      /// schedule number returns 0.
      /// </summary>
      private decimal get_tydhod_cyklus(int? ai_cis_roz)
      {
         int li_i;
         int li_x;
         bool lb_nalezeno = false;
         decimal ldc_hod;

         ldc_hod = 0;

         li_x = istr_tyd.Count;
         for (li_i = 0; li_i < li_x; li_i++)
         {
            if (istr_tyd[li_i].cis_roz == ai_cis_roz)
            {
               lb_nalezeno = true;
               ldc_hod = istr_tyd[li_i].hod_tyden;
               break;
            }
         }

         if (!lb_nalezeno)
            return 0;

         return ldc_hod;
      }

      /// <summary>
      /// Returns the work days plus holidays from ad_datum to its month end, and sets ai_dny_celkem
      /// to the inclusive number of days in that span.
      /// </summary>
      private int dny(System.DateTime ad_datum, ref int ai_dny_celkem)
      {
         int li_dny_do_mom;
         System.DateTime ldt_do;

         ldt_do = ad_datum.PosledniDen();
         ai_dny_celkem = (int)F_DateTime.DaysAfter(ad_datum, ldt_do) + 1;
         li_dny_do_mom = SqlPrikaz.ExecuteScalarInt32(" SELECT count(*) " +
                                                      " FROM kalendar " +
                                                      " WHERE (prac_den = 'p' OR svatek = 'a')" +
                                                      "AND datum" +
                                                      " BETWEEN " + SqlPrikaz.DateTimeToString(ad_datum) +
                                                      " AND " + SqlPrikaz.DateTimeToString(ldt_do)).Value;
         return li_dny_do_mom;

      }

      /// <summary>
      /// Rebuilds istr_tyd by averaging each schedule's cycle-day hours and multiplying by 7. Cycle
      /// days of 12, 12, 0 and 0 average 6, giving 42 weekly hours. Returns the number of schedules
      /// read.
      /// </summary>
      private int nacti_cykly()
      {
         int ll_prac_hod = 7; // je pevne dano !!
         int li_pocet = 0;
         int li_cislo_rozvrh;
         int li_cyklus;

         istr_tyd.Clear();

         using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT cis_roz, cyklus " +
                                                             " FROM cykl_rozvrhy", null))
         {
            while (reader.Read())
            {
               // A null cis_roz or cyklus makes .Value throw InvalidOperationException.
               li_cislo_rozvrh = (int)GetNullOrData.GetInt16(reader, 0).Value;
               li_cyklus = (int)GetNullOrData.GetInt16(reader, 1).Value;
               li_pocet++;

               decimal ldc_pocet_hod;
               ldc_pocet_hod = 0;

               System.Nullable<decimal> ldc_celk_hod;
               ldc_celk_hod = 0;
               decimal ldc_hod;

               int li_crop = 0;

               using (IDataReader reader2 = SqlPrikaz.ExecuteReader(" SELECT hodiny FROM dny_cyklu WHERE cyklus = " + li_cyklus.ToString(), null))
               {
                  while (reader2.Read())
                  {
                     ldc_hod = GetNullOrData.GetDecimal(reader2, 0) ?? 0;
                     li_crop++;
                     ldc_celk_hod = ldc_celk_hod + ldc_hod;
                  }
                  reader2.Close();
               }

               // A cycle with no days stores 0 weekly hours.
               if (li_crop != 0)
               {
                  ldc_pocet_hod = ldc_celk_hod.Value / li_crop;
                  ldc_hod = ll_prac_hod * ldc_pocet_hod;
               }
               else
                  ldc_hod = 0;

               str_cykly_hod lstr_cykly;

               lstr_cykly.cis_roz = li_cislo_rozvrh;
               lstr_cykly.hod_tyden = ldc_hod;
               lstr_cykly.cyklus = li_cyklus;

               istr_tyd.Add(lstr_cykly);
            }
            reader.Close();
         }


         return li_pocet;
      }
   }
}
