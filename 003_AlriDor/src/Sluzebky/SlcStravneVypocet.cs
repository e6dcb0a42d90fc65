/*
 * Computes the per-day meal allowance, pocket money and the amounts above the statutory limit for
 * one business trip. The constructor reads the trip, the employee's valid employment relation, the
 * job-position attributes and the extended parameters into fields. It also builds the domestic
 * rate table, plus a foreign one for foreign trips, over the trip's dates. The instance methods
 * read those fields, so they need a finished constructor run with a nonzero trip number.
 * of_casVzemichDlePrubehu splits the ordered progress events into per-day and per-country hour
 * rows. of_generujStravneDlePrubehuCesty then merges or moves those hours, prices each row, reads
 * meal-reduction counts back from stored slc_stravne rows, and its one-argument overload replaces
 * the stored rows with the new result.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Server;

using Itenso.TimePeriod;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PB.DataStore;
using AlriDor.PracovniMista;
using AlriDor.Pozadavky;

namespace AlriDor.Sluzebky
{
    /// <summary>
    /// Pomocná třída pro běžné výpočty spojené se služebními cestami
    /// </summary>
    /// <remarks>
    /// <para>objekt třídy se načítá v datawindowu sluz_cesty</para>
    /// <para>je nutné davat pozor na poradi ve funkcich OnLoadRow(atd.) a OnRetrieve, nebo zajistit, aby objekt byl předtím inicializován</para>
    /// </remarks>
    public class SlcStravneVypocet
    {
        /// <summary>
        /// Trip number this instance was built for; it stays 0 until the constructor assigns it and
        /// is later used to look up this trip's meal advances.
        /// </summary>
        private int il_ev_cislo;
        private bool ib_Zahranicni;
        private int il_idPodniku;
        /// <summary>
        /// The plain coefficients scale the computed rate in of_zjistiSazbuStravne, and the _zakon
        /// ones scale the statutory maximum in of_zjistiSazbuStravneMax. All four start at 1; jkz
        /// 11110 sets the domestic pair to 0 and the foreign pair to 0.25, and position attributes
        /// may then override them.
        /// </summary>
        private decimal idc_str_tuz_koef, idc_str_tuz_koef_zakon;
        private decimal idc_str_zahr_koef;
        private decimal idc_str_zahr_koef_zakon;
        /// <summary>
        /// Three sources for the foreign pocket-money percentage, tried in of_kapesne in this
        /// order: the trip's own kapes_proc (CP), job-position attribute 24 (PM), the foreign rate
        /// item, and last the extended parameter kapesne (Param).
        /// </summary>
        private decimal? idc_proc_kapesneZahrParam, idc_proc_kapesneZahrPM, idc_proc_kapesneZahrCP;
        /// <summary>
        /// Domestic pocket-money percentage: the trip's kapes_t_proc, replaced by job-position
        /// attribute 22 when set, else the parameter kapesne_t, else 0, so it is never null once
        /// the constructor finishes.
        /// </summary>
        private decimal? idc_proc_kapesneTuz;
        /// <summary>
        /// True when parameter slc_strVmeneZal equals "a"; together with Zakaznik.IsSR() it makes
        /// foreign rates convert into the currency of the trip's paid meal advances.
        /// </summary>
        private bool ib_strVmeneZal;
        /// <summary>
        /// Passed unchanged to every foreign rate lookup; "0" unless job-position attribute 123
        /// holds a value.
        /// </summary>
        private string is_stravne_typ = "0";

        /// <summary>
        /// Rate tables built for the trip's date range. The foreign one is created only for foreign
        /// trips, and every method that gets a nonempty country dereferences it.
        /// </summary>
        private SazbyStravneTuzemsko io_SazbyStravneTuzemsko;
        private SazbyStravneZahranici io_SazbyStravneZahranici;

        /// <summary>
        /// konstruktor objektu výpočtů k jedné cestě
        /// </summary>
        /// <param name="al_ev_cislo">evidenční číslo cesty</param>
        public SlcStravneVypocet(int al_ev_cislo)
        {
            #region variables
            // Builds the calculation state for trip al_ev_cislo; the locals hold the employee
            // number, the trip dates, the job position and its jkz value while the attributes and
            // parameters are read.
            decimal ldc_os_cislo = 0;
            decimal ldc;
            string ls;
            int f = 0;
            DateTime dat_od = DateTime.Today;
            DateTime dat_do = DateTime.Today;
            int? id_pm = null;
            #endregion
            // The field still holds its initial 0 here, so this early return happens only for trip
            // number 0, which leaves both rate objects null.
            if (al_ev_cislo == il_ev_cislo) return;
            il_ev_cislo = al_ev_cislo;

            this.idc_str_tuz_koef = 1;
            this.idc_str_tuz_koef_zakon = 1;

            this.idc_str_zahr_koef = 1;
            this.idc_str_zahr_koef_zakon = 1;

            this.is_stravne_typ = "0";

            this.idc_proc_kapesneZahrParam = null;
            this.idc_proc_kapesneZahrPM = null;
            this.idc_proc_kapesneZahrCP = null;

            // Joins the trip to its worker to get the company, employee, dates, the trip's own
            // pocket-money percentages and the trip type. If no row exists, the dates stay at
            // today and the other fields keep their defaults.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select z.id_podniku, s.os_cislo, s.dat_od, s.dat_do, s.kapes_proc, s.kapes_t_proc, s.typ from sluz_cesty s, pracovnici z where s.ev_cislo=@ev_cislo and z.os_cislo=s.os_cislo",
                new ParametryPrikazu
                {
                    new VelmeZoInt32("ev_cislo", al_ev_cislo),
                }))
            {
                if (dr.Read())
                {
                    // Nullable .Value throws InvalidOperationException when the company, employee
                    // or a date column is NULL, so such a trip cannot be loaded.
                    this.il_idPodniku = GetNullOrData.GetInt32(dr, 0).Value;
                    ldc_os_cislo = GetNullOrData.GetDecimal(dr, 1).Value;
                    dat_od = GetNullOrData.GetDateTime(dr, 2).Value;
                    dat_do = GetNullOrData.GetDateTime(dr, 3).Value;
                    this.idc_proc_kapesneZahrCP = GetNullOrData.GetInt32(dr, 4);
                    this.idc_proc_kapesneTuz = GetNullOrData.GetInt32(dr, 5);
                    // Only type "z" marks a foreign trip; any other value, including NULL read as
                    // "", is domestic.
                    this.ib_Zahranicni = GetNullOrData.GetString(dr, 6, "").Equals("z");
                }
                dr.Close();
            }

            short cislo_pom = -1;
            // Looks for an employment relation valid on the trip's first day. Only when one is
            // found are its job position and jkz read; otherwise id_pm stays null, f stays 0 and
            // all position attributes are skipped.
            if (Prac_pom.Platny_Pomer_Den(ldc_os_cislo, dat_od, out cislo_pom))
            {
                using (IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader("select id_pracmist, jkz from prac_pom where os_cislo=@os_cislo and cislo_pom=@cislo_pom",
                    new ParametryPrikazu
                    {
                        new VelmeZoOsCislo(ldc_os_cislo),
                        new VelmeZoCisloPom(cislo_pom),
                    }))
                {
                    if (dr.Read())
                    {
                        id_pm = GetNullOrData.GetInt32(dr, 0);
                        f = GetNullOrData.GetInt32(dr, 1, 0);
                    }
                    dr.Close();
                }
            }

            // The jkz special case runs before the attributes, so attributes 21 and 23 can still
            // replace the plain coefficients, while the domestic _zakon coefficient keeps 0.
            if (f == 11110) //čtvrtý stupeň řídící zaměstnanec
            {
                this.idc_str_tuz_koef = 0;
                this.idc_str_tuz_koef_zakon = 0;

                this.idc_str_zahr_koef = 0.25M;
                this.idc_str_zahr_koef_zakon = 0.25M;
            }

            if (id_pm != null && id_pm > 0)
            {

                #region atributTuzKoef
                // Job-position attribute 21, valid on the trip start date, supplies the domestic
                // coefficient. An empty value or "!" means not set; a value that fails StrDecNum,
                // or yields null so .Value throws, is wrapped in an exception quoting the raw
                // text.
                ls = PracovniMista.PracMisto.AtributPM((int)id_pm, 21, dat_od).TrimNoNull();
                if (ls.Length > 0 && ls != "!")
                {
                    try
                    {
                        ldc = ls.StrDecNum().Value;
                        this.idc_str_tuz_koef = ldc;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Chybná hodnota ve vlastnosti " + 21 + "- Tuzemské stravné - koeficient = " + ls, ex);
                    }
                }
                #endregion
                #region atributProcKapesne
                // Attribute 22 takes priority over the trip's kapes_t_proc for the domestic
                // pocket-money percentage.
                ls = PracovniMista.PracMisto.AtributPM((int)id_pm, 22, dat_od).TrimNoNull();
                if (ls.Length > 0 && ls != "!")
                {
                    try
                    {
                        ldc = ls.StrDecNum().Value;
                        this.idc_proc_kapesneTuz = ldc;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Chybná hodnota ve vlastnosti " + 22 + " - Tuzemské kapesné - procento = " + ls, ex);
                    }
                }
                #endregion
                #region AtributZahrVypocty
                // Attributes 23 and 24 are read only for foreign trips; domestic trips never use
                // the foreign coefficients or percentages.
                if (ib_Zahranicni)
                {
                    #region atributZahrKoef
                    ls = PracovniMista.PracMisto.AtributPM((int)id_pm, 23, dat_od).TrimNoNull();
                    if (ls.Length > 0 && ls != "!")
                    {
                        try
                        {
                            ldc = ls.StrDecNum().Value;
                            this.idc_str_zahr_koef = ldc;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Chybná hodnota ve vlastnosti " + 23 + " - Zahraniční stravné - koeficient = " + ls, ex);
                        }

                        // The statutory foreign coefficient changes only when attribute 23 is set
                        // and one of three customer identifiers is current. With jkz 11110 it
                        // becomes 0.35; with jkz 26121 it becomes 3 for one identifier and
                        // otherwise keeps its earlier value; any other jkz gives 1.15.
                        if (Zakaznik.IsCurrent("SENAT") || Zakaznik.IsCurrent("KANCELAR_POSLANECKE_SNEMOVNY") || Zakaznik.IsCurrent("USTAV_SOUD"))
                        {
                            if (f == 11110) //čtvrtý stupeň řídící zaměstnanec
                            {
                                this.idc_str_zahr_koef_zakon = 0.35M;
                            }
                            else if (f == 26121) //poslanec
                            {
                                if (Zakaznik.IsCurrent("USTAV_SOUD"))
                                {
                                    this.idc_str_zahr_koef_zakon = 3;
                                }

                            }
                            else
                            {
                                this.idc_str_zahr_koef_zakon = 1.15M;
                            }

                        }
                    }
                    #endregion
                    #region atributProcKapesneZahr
                    // Attribute 24 fills the position-level foreign percentage, which of_kapesne
                    // uses only when the trip's own kapes_proc was NULL.
                    ls = PracovniMista.PracMisto.AtributPM((int)id_pm, 24, dat_od).TrimNoNull();
                    if (ls.Length > 0 && ls != "!")
                    {
                        try
                        {
                            ldc = ls.StrDecNum().Value;
                            this.idc_proc_kapesneZahrPM = ldc;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Chybná hodnota ve vlastnosti " + 24 + " - Zahraniční kapesné - procento = " + ls, ex);
                        }
                    }
                    #endregion

                }
                #endregion
                #region atributStravneTyp
                // Attribute 123 replaces the default rate type "0" with its trimmed text, without
                // any parsing.
                ls = PracovniMista.PracMisto.AtributPM((int)id_pm, 123, dat_od).TrimNoNull();
                if (ls.Length > 0 && ls != "!")
                    is_stravne_typ = ls;
                #endregion
            }
            #region parametrProcKapesne
            try
            {
                // The kapesne parameter is read for the trip start date and company every time,
                // even when a trip or position percentage will win; a null StrDecNum result simply
                // leaves the last fallback empty.
                this.idc_proc_kapesneZahrParam = Funkce.Parametr_cti.Get("kapesne", dat_od, il_idPodniku).StrDecNum();
            }
            catch (Exception ex)
            {

                throw new Exception("Chybná hodnota v rozšiřujícím parametru kapesne", ex);
            }

            #endregion
            #region parametrProcKapesneTuz
            try
            {
                // kapesne_t is consulted only when neither the trip nor attribute 22 supplied a
                // domestic percentage; the following default of 0 makes domestic pocket money 0
                // when no source has a value.
                if (idc_proc_kapesneTuz == null)
                    idc_proc_kapesneTuz = Funkce.Parametr_cti.Get("kapesne_t", dat_od, il_idPodniku).StrDecNum();
            }
            catch (Exception ex)
            {
                throw new Exception("Chybná hodnota v rozšiřujícím parametru kapesne_t", ex);
            }
            if (idc_proc_kapesneTuz == null)
                idc_proc_kapesneTuz = 0;


            //stravnevmenezal
            ib_strVmeneZal = Funkce.Parametr_cti.Get("slc_strVmeneZal", dat_od, il_idPodniku) == "a";
            #endregion

            // Both rate tables cover the span from the trip's first to last day; later lookups
            // pass a date that should fall in that span.
            io_SazbyStravneTuzemsko = new SazbyStravneTuzemsko(dat_od, dat_do, false);
            if (ib_Zahranicni)
                io_SazbyStravneZahranici = new SazbyStravneZahranici(dat_od, dat_do);

            return;
        }

        /// <summary>
        /// Zjistí sazbu stravného pro zahraničí
        /// </summary>
        /// <param name="ad_datum">platnost sazby</param>
        /// <param name="as_zeme">název země</param>
        /// <param name="adc_hodin">doba pobytu (počet hodin)</param>
        /// <param name="as_mena">kód měny sazby (OUT)</param>
        /// <param name="ab_naroknatuzstr">použije se při návratu ze zahraničí</param>
        /// <returns>Sazba stravného</returns>
        /// <remarks>
        /// <para>při nenalezení země se dohledá REST</para>
        /// </remarks>
        public decimal of_zjistiSazbuStravne(DateTime ad_datum, string as_zeme, decimal adc_hodin, out string as_mena, bool ab_naroknatuzstr)
        {
            // Returns the meal-allowance rate for one row. A null or empty country takes the
            // domestic rate for the hours in the home currency times the domestic coefficient. A
            // country takes the foreign rate and its currency, optionally converted into the
            // advance currency, times the foreign coefficient. Both paths end with
            // TCastka.CestNahrada.
            decimal ldc_slc_strcool;
            string ls_mena, ls_mena_sc;

            as_mena = "";
            ldc_slc_strcool = 0;
            if (as_zeme == null || as_zeme == "")
            {
                as_mena = Globals.KodMeny;
                ldc_slc_strcool = (decimal)io_SazbyStravneTuzemsko.GetSazba(ad_datum, adc_hodin);
                ldc_slc_strcool = (decimal)(ldc_slc_strcool * this.idc_str_tuz_koef);
            }
            else
            {
                ldc_slc_strcool = (decimal)io_SazbyStravneZahranici.GetSazba(ad_datum, as_zeme, adc_hodin, out as_mena, ab_naroknatuzstr, this.il_idPodniku, this.is_stravne_typ);

                if (Zakaznik.IsSR() && ib_strVmeneZal)
                {
                    // Reads the lowest and highest currency code among this trip's paid meal
                    // advances (druh '0st'). Equal codes mean every paid advance uses one
                    // currency; with no paid advances MIN returns NULL and nothing is converted.
                    using (IDataReader dr = SqlPrikaz.ExecuteReader("select min(mena), max(mena) from slc_zalohy where ev_cislo=@ev_cislo and druh='0st' and vypl_dne is not null",
                        new ParametryPrikazu
                        {
                            new VelmeZoInt32("ev_cislo", il_ev_cislo),
                        }))
                    {
                        if (dr.Read())
                        {
                            ls_mena = GetNullOrData.GetString(dr, 0);
                            ls_mena_sc = GetNullOrData.GetString(dr, 1);
                            if (ls_mena != null && !string.IsNullOrEmpty(ls_mena))
                            {
                                if (ls_mena == ls_mena_sc) //všechny zálohy jsou ve stejné měně
                                {
                                    // Example: paid advances all in EUR while the rate is in USD,
                                    // so the rate is converted from USD to EUR at the date from
                                    // ad_datum.PrvniDen() and as_mena reports EUR. Mixed advance
                                    // currencies leave the rate in its own currency.
                                    if (ls_mena != as_mena)
                                    {
                                        ldc_slc_strcool = TCastka.MenaPrevod(ldc_slc_strcool, as_mena, ls_mena, ad_datum.PrvniDen());
                                        as_mena = ls_mena;
                                    }
                                }
                            }
                        }
                        dr.Close();
                    }
                }


                // The coefficient is applied after any currency conversion, so with coefficient
                // 0.25 a converted rate of 40 becomes 10 before rounding.
                ldc_slc_strcool = (decimal)(ldc_slc_strcool * this.idc_str_zahr_koef);
            }
            ldc_slc_strcool = TCastka.CestNahrada(ldc_slc_strcool);
            return ldc_slc_strcool;
        }

        /// <summary>
        /// Same flow as of_zjistiSazbuStravne, but uses the maximum rates and the _zakon
        /// coefficients. as_mena is cleared on entry, so the caller's value is ignored and only the
        /// output matters. A missing domestic item gives 0, and the foreign lookup always passes
        /// false for the return-trip flag.
        /// </summary>
        public decimal of_zjistiSazbuStravneMax(DateTime ad_datum, string as_zeme, decimal adc_hodin, ref string as_mena)
        {
            decimal ldc_slc_strcool;
            string ls_mena, ls_mena_sc;

            as_mena = "";
            ldc_slc_strcool = 0;
            if (as_zeme == null || as_zeme == "")
            {
                as_mena = Globals.KodMeny;
                ldc_slc_strcool = io_SazbyStravneTuzemsko.GetItem(ad_datum)?.SazbaMaxPodleHodin(adc_hodin) ?? 0;
                ldc_slc_strcool = ldc_slc_strcool * this.idc_str_tuz_koef_zakon;
            }
            else
            {
                ldc_slc_strcool = io_SazbyStravneZahranici.GetSazbaMax(ad_datum, as_zeme, adc_hodin, out as_mena, false, this.il_idPodniku, this.is_stravne_typ);
                if (Zakaznik.IsSR() && ib_strVmeneZal)
                {
                    using (IDataReader dr = SqlPrikaz.ExecuteReader("select min(mena), max(mena) from slc_zalohy where ev_cislo=@ev_cislo and druh='0st' and vypl_dne is not null",
                        new ParametryPrikazu
                        {
                            new VelmeZoInt32("ev_cislo", il_ev_cislo),
                        }))
                    {
                        if (dr.Read())
                        {
                            ls_mena = GetNullOrData.GetString(dr, 0);
                            ls_mena_sc = GetNullOrData.GetString(dr, 1);
                            if (ls_mena != null && !string.IsNullOrEmpty(ls_mena))
                            {
                                if (ls_mena == ls_mena_sc) //všechny zálohy jsou ve stejné měně
                                {
                                    if (ls_mena != as_mena)
                                    {
                                        ldc_slc_strcool = TCastka.MenaPrevod(ldc_slc_strcool, as_mena, ls_mena, ad_datum.PrvniDen());
                                        as_mena = ls_mena;
                                    }
                                }
                            }
                        }
                        dr.Close();
                    }
                }
                // The statutory foreign coefficient is applied after the advance-currency
                // conversion, matching the order in of_zjistiSazbuStravne.
                ldc_slc_strcool = (decimal)(ldc_slc_strcool * this.idc_str_zahr_koef_zakon);                
            }
            ldc_slc_strcool = TCastka.CestNahrada(ldc_slc_strcool);
            return ldc_slc_strcool;
        }

        /// <summary>
        /// Pokrátí stravné dle nároku na bezplatné stravování nebo stravování ve vyšším plnění 
        /// </summary>
        /// <param name="ad_datum">datum</param>
        /// <param name="as_zeme">kód země</param>
        /// <param name="adc_hodin">doba pobytu v hodinách</param>
        /// <param name="adc_stravne">původní stravné</param>
        /// <param name="as_mena">Kod měny stravného</param>
        /// <param name="al_snidane">počet nároků na snídani</param>
        /// <param name="al_obed">počet nároků na oběd</param>
        /// <param name="al_vecere">počet nároků na večeři</param>
        /// <param name="al_sov_sum">počet násobitelů (dnů)</param>
        /// <param name="ab_statnisfera">stravování je financováno ze státních funkcí</param>
        /// <returns>
        /// Zbývající pokrácené stravné
        /// </returns>
        /// <remarks>
        /// <para>vykazuje stejné chování, jako dw_sluz_cesta.of_pokratitstravne a volané funkce sluzc_func.f_lslc_kraceni, sluzc_func.f_lslc_kraceni_cool, sluzc_func.of_casdpn_get, sluzc_func.of_casvr_get</para>
        /// </remarks>
        public decimal of_pokratitstravne(DateTime ad_datum, string as_zeme, decimal adc_hodin, decimal adc_stravne, string as_mena,
            int al_snidane, int al_obed, int al_vecere, int al_sov_sum, bool ab_statnisfera)
        {
            decimal ldc_pocetplnehostsazby;
            int li_pasmo;
            int li_kraceni = 0;

            // A zero reduction count returns the amount untouched, without the final CestNahrada
            // rounding.
            if (al_sov_sum == 0) //v posledním dni je stravování vždy zdarma
                return adc_stravne;

            string ls_mena, ls_mena_pl;
            ls_mena = Globals.KodMeny;
            ls_mena_pl = ls_mena;

            if (as_mena == "")
                as_mena = ls_mena;

            // The time band comes from the hours through the domestic or foreign band rules; only
            // bands 3 and 2 get their own percentages below, and every other band uses the last
            // branch.
            if (as_zeme.TrimNoNull() == "")
                li_pasmo = SazbyStravneTuzemsko.PasmoPodleHodin(adc_hodin);
            else
                li_pasmo = SazbyStravneZahranici.PasmoPodleHodin(adc_hodin, false);


            int ldc_sni = 0, ldc_obe = 0, ldc_ve = 0;
            // With state-funded meals the per-meal percentages are fixed. When Zakaznik.IsSR()
            // holds they are 25, 40 and 35 in every band; otherwise they are 25 each in band 3, 35
            // each in band 2 and 70 each in the rest.
            if (ab_statnisfera) //pokud je stravování financováno ze státních funkcí 
            {
                if (li_pasmo == 3) //4-6 hodin
                {
                    if (Zakaznik.IsSR())
                    {
                        ldc_sni = 25; ldc_obe = 40; ldc_ve = 35;
                    }
                    else
                    {
                        ldc_sni = 25; ldc_obe = 25; ldc_ve = 25;
                    }
                }
                else if (li_pasmo == 2) //6-12 hodin
                {
                    if (Zakaznik.IsSR())
                    {
                        ldc_sni = 25; ldc_obe = 40; ldc_ve = 35;
                    }
                    else
                    {
                        ldc_sni = 35; ldc_obe = 35; ldc_ve = 35;
                    }
                }
                else
                {
                    if (Zakaznik.IsSR())
                    {
                        ldc_sni = 25; ldc_obe = 40; ldc_ve = 35;
                    }
                    else
                    {
                        ldc_sni = 70; ldc_obe = 70; ldc_ve = 70;
                    }
                }
            }
            else
            {
                // Without state funding, the per-meal percentages come from the rate table for
                // that date and hours, domestic or foreign by country.
                if (as_zeme.TrimNoNull() == "")//tuzemsko
                    io_SazbyStravneTuzemsko.KraceniSOVDlePoctuHodin(ad_datum, adc_hodin, out ldc_sni, out ldc_obe, out ldc_ve);
                else //zahranici
                    io_SazbyStravneZahranici.KraceniSOVDlePoctuHodin(ad_datum, adc_hodin, out ldc_sni, out ldc_obe, out ldc_ve);
            }
            
            //tuzemsky stat SR
            if (Zakaznik.IsSR())
            {
                decimal ldc_strav = 0;
                if (as_zeme.TrimNoNull() == "")//tuzemsko
                    ldc_strav = (decimal)io_SazbyStravneTuzemsko.GetSazba(ad_datum, 24);
                else //zahranici
                    ldc_strav = (decimal)io_SazbyStravneZahranici.GetSazba(ad_datum, as_zeme, 24, out ls_mena_pl, false, this.il_idPodniku, this.is_stravne_typ);

                li_kraceni = ldc_sni * al_snidane + ldc_obe * al_obed + ldc_ve * al_vecere;
                ldc_pocetplnehostsazby = ldc_strav / 100 * li_kraceni;
                if (ls_mena_pl != as_mena) //pokud se liší mezinárodní a sazba tuzemaka
                    ldc_pocetplnehostsazby = TCastka.MenaPrevod(ldc_pocetplnehostsazby, ls_mena_pl, as_mena, ad_datum.PrvniDen());
            }
            else //ostatni staty
            {
                // Elsewhere the deduction is a share of the given allowance. Example: band 2
                // state-funded, two meals at 35 each give 70, so an allowance of 300 loses 210 and
                // 90 remains.
                li_kraceni = ldc_sni * al_snidane + ldc_obe * al_obed + ldc_ve * al_vecere;
                ldc_pocetplnehostsazby = adc_stravne / 100 * li_kraceni;
            }

            //odecist krace
            adc_stravne -= ldc_pocetplnehostsazby;

            // The percentages can add to more than 100 (three meals at 70 make 210), so the result
            // is clamped to 0 before rounding.
            if (adc_stravne < 0)//u PB navíc ještě podmínka zadane stravne > 0
                adc_stravne = 0;

            adc_stravne = TCastka.CestNahrada(adc_stravne);

            return adc_stravne;
        }

        /// <summary>
        /// vrací čas vzít pro výpočet služební cesty
        /// </summary>
        /// <param name="al_ev_cislo">evidenční číslo služební cesty</param>
        /// <param name="table">výstupní tabulka</param>
        /// <param name="ad_od">(IN a OUT) původní datum a čas od</param>
        /// <param name="ad_do">(IN a OUT) původní datum a čas do</param>
        /// <returns>vrací true při načtení OK</returns>
        public static bool of_casVzemichDlePrubehu(int al_ev_cislo, DataTable table, ref DateTime ad_od, ref DateTime ad_do)
        {
            string ls_udalost;
            decimal ldc_minut;
            string ls_pozn, ls_zeme1, ls_zeme2, ls_dopr, ls_kat, ls_hotel;
            int idx, i, rows;
            // The previous-event date starts at 1900-01-01, but the first event always overwrites
            // it, so that date never reaches a row.
            DateTime ld_old_datum = new DateTime(1900, 1, 1), ld_datum, ld_datum_test, ld_den;
            string ls_cas1, ls_cas2;
            bool zapocitavat = true;
            string ls_zeme_old;

            ls_cas2 = "";
            ld_old_datum = new DateTime(1900, 1, 1, 0, 0, 0);
            ls_zeme_old = null;
            // Progress events come sorted by date, time and sequence number. The left join leaves
            // the transport category empty when the transport code is not in slc_druh_dopr.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT p.udalost, p.datum, p.cas, p.zeme_od, p.zeme_do, p.dopr_prost, d.kat, p.poradi FROM slc_prub p " +
													" LEFT OUTER JOIN slc_druh_dopr d ON p.dopr_prost=d.kod WHERE p.ev_cislo = @ev_cislo ORDER BY p.datum, p.cas, p.poradi",
                new ParametryPrikazu
                {
                    new VelmeZo("ev_cislo", al_ev_cislo),
                }))
            {
                while (dr.Read())
                {
                    // Empty strings from the reader are turned into null for the time and both
                    // countries, so a missing destination country reads as domestic for later
                    // spans.
                    ls_udalost = GetNullOrData.GetString(dr, 0, null, true);

                    ld_datum = GetNullOrData.GetDateTime(dr, 1).Value;
                    ls_cas1 = GetNullOrData.GetString(dr, 2, null, true);
                    if (ls_cas1 == "")
                        ls_cas1 = null;
                    ls_zeme1 = GetNullOrData.GetString(dr, 3,null, true);
                    if (ls_zeme1 == "")
                        ls_zeme1 = null;
                    ls_zeme2 = GetNullOrData.GetString(dr, 4,null, true);
                    if (ls_zeme2 == "")
                        ls_zeme2 = null;
                    ls_dopr = GetNullOrData.GetString(dr, 5, "", true);
                    ls_kat = GetNullOrData.GetString(dr, 6,"", true);

                    // Only the first event sets ad_od; every later event overwrites ad_do. The out
                    // values end as the first and last event dates, and ad_do keeps the caller's
                    // value when there is only one event.
                    if (zapocitavat)
                        ad_od = ld_datum;
                    else
                        ad_do = ld_datum;

                    // Each later event that is not a "U" event closes the span from the previous
                    // event's date and time to its own and credits it, day by day, to the current
                    // country. A "U" event goes to the else branch, so the time before it is not
                    // counted.
                    if (!zapocitavat && ls_udalost != "U")
                    {
                        ld_den = ld_old_datum;
                        do
                        {
                            // The four cases cover: span start and end on this day, only the end
                            // on this day (from 00:00), only the start on this day (to 24:00), and
                            // a whole day of 1440 minutes. Example: from 10th 20:00 to 11th 06:00
                            // gives 240 minutes "20:00-24:00" on the 10th, then 360 minutes
                            // "00:00-06:00" on the 11th.
                            if (ld_den == ld_old_datum && ld_den == ld_datum)
                            {
                                ldc_minut = (decimal)(Cas_na_min.Get(ls_cas1) - Cas_na_min.Get(ls_cas2));
                                ls_pozn = ls_cas2 + "-" + ls_cas1;
                                ld_old_datum = ld_den;
                                ls_cas2 = ls_cas1;
                            }
                            else if (ld_den > ld_old_datum && ld_den == ld_datum)
                            {
                                ldc_minut = (decimal)(Cas_na_min.Get(ls_cas1) - Cas_na_min.Get("0000"));
                                ls_pozn = "00:00" + "-" + ls_cas1;
                                ld_old_datum = ld_den;
                                ls_cas2 = ls_cas1;
                            }
                            else if (ld_den == ld_old_datum && ld_den < ld_datum)
                            {
                                ldc_minut = (decimal)(Cas_na_min.Get("2400") - Cas_na_min.Get(ls_cas2));
                                ls_pozn = ls_cas2 + "-" + "24:00";
                                ld_old_datum = ld_den.AddDays(1);
                                ls_cas2 = "00:00";
                            }
                            else if (ld_den > ld_old_datum && ld_den < ld_datum)
                            {
                                ldc_minut = (decimal)(1440);
                                ls_pozn = "00:00" + "-" + "24:00";
                                ld_old_datum = ld_den.AddDays(1);
                                ls_cas2 = "00:00";
                            }
                            else
                            {
                                ldc_minut = 0;
                                ls_pozn = "chyba";
                            }

                            // Searches backwards for a row of the same day and same current
                            // country, stopping at the first earlier date, so a country revisited
                            // the same day adds to its existing row instead of making a new one.
                            idx = -1;
                            rows = table.Rows.Count;
                            if (rows > 0)
                            {
                                for (i = rows - 1; i >= 0; i--) //kontrola jestli existuje pro konkrétní datum i záznam s danou zemí
                                {
                                    ld_datum_test = (DateTime)table.Rows[i]["datum"];
                                    if (ld_datum_test < ld_den)
                                        break;
                                    if (ld_datum_test == ld_den && (table.Rows[i]["zeme"]).TrimNoNull() == ls_zeme_old.TrimNoNull())
                                    {
                                        idx = i;
                                        ldc_minut = ldc_minut + (decimal)table.Rows[i]["hodin"];
                                        ls_hotel = (table.Rows[i]["pozn"]).TrimNoNull();
                                        // Touching time ranges are joined. Example: stored
                                        // "08:00-12:00" and new "12:00-15:00" (11 characters)
                                        // become "08:00-15:00"; otherwise the new range is
                                        // appended after a comma.
                                        if (ls_pozn.Length > 10 && ls_hotel.Right(5) == ls_pozn.Left(5))
                                            ls_pozn = ls_hotel.Left(ls_hotel.Length - 5) + ls_pozn.Substring(6);
                                        else
                                            ls_pozn = ls_hotel + "," + ls_pozn;

                                        break;
                                    }
                                }
                            }

                            DataRow row;
                            if (idx >= 0)
                            {
                                i = idx;
                                row = table.Rows[i];
                                row["hodin"] = ldc_minut;
                                row["pozn"] = ls_pozn;
                            }
                            else
                            {
                                row = table.NewRow();
                                row["ev_cislo"] = al_ev_cislo;
                                row["datum"] = ld_den;
                                row["hodin"] = ldc_minut;
                                row["zeme"] = ls_zeme_old;
                                row["pozn"] = ls_pozn;
                                table.Rows.Add(row);
                            }
                            ld_den = ld_den.AddDays(1);
                        }
                        while (ld_den <= ld_datum);
                        // Only "O", "P" and "H" events change the country for the next span. An
                        // "O" event with transport category L or P and no destination country
                        // keeps the departure country; all others switch to the destination, which
                        // may be null for domestic.
                        if (ls_udalost == "O" || ls_udalost == "P" || ls_udalost == "H")
                        {
                            if ((ls_kat.Equals("L") || ls_kat.Equals("P")) && (ls_udalost.Equals("O") && string.IsNullOrEmpty(ls_zeme2)))
                            {
                                ls_zeme_old = ls_zeme1;
                            }
                            else
                            {
                                ls_zeme_old = ls_zeme2;
                            }
                        }
                    }
                    else
                    {
                        // The first event, and each "U" event, adds no hours; it only sets the
                        // start date and time of the next span and, for O/P/H, its country.
                        zapocitavat = false;
                        ls_cas2 = ls_cas1;
                        ld_old_datum = ld_datum;

                        if (ls_udalost == "O" || ls_udalost == "P" || ls_udalost == "H")
                        {
                            ls_zeme_old = ls_zeme2;
                        }
                    }
                }
            }

            // Rows hold minutes until here; they become hours rounded to two decimals, so 240
            // minutes become 4.00 and 100 minutes become 1.67.
            rows = table.Rows.Count;
            for (i = 0; i < rows; i++)
            {
                ldc_minut = (decimal)table.Rows[i]["hodin"];
                ldc_minut = TMath.Round(ldc_minut / 60, 2);
                table.Rows[i]["hodin"] = ldc_minut;
            }

            // Always returns true; a trip without events leaves the table unchanged.
            return true;
        }

        /// <summary>
        /// OBDOBNÁ FUNKCE (K EVIDENČNÍMU ČÍSLU) K of_GenerujStravneDlePrubehuCesty, viz dokumentace
        /// </summary>
        public bool of_generujStravneDlePrubehuCesty(int al_ev_cislo, ref DataTableSlcStravne datatable)
        {
            #region variables
            // Thresholds compared with row hours: 5 hours in both branches guarded by
            // Zakaznik.IsSR(), and 1 hour for combining same-day foreign trips in the other
            // branch.
            int ldc_hodin_dlzka = 5;
            int lim_cas = 1;
            decimal? ldc_os_cislo = 0;
            string ls_mena;
            DateTime ld_dtod, ld_dtdo;
            string ls_typ = string.Empty;
            int li_rows, linr, i;
            decimal ldc_slc_hodin, ldc_slc_hodin_s, ldc_slc_hodin_v, ldc_slc_hodin_trvanicesty, ldc_old_slc_hodin;
            string ls_zeme, ls_old_zeme, ls_old_pozn, ls_kratsim, ls_pozn;
            DateTime? ld_dat, ld_old_dat;
            DateTime ld_od_c, ld_do_c;
            string ls_zeme_max;
            DataTableSlcStravne idw_c;
            int kratsi, kraceni, kraceni_s, kraceni_o, kraceni_v;
            decimal ldec_strav_pred_kra, ldec_strav_po_kra, ldec_strav_zvys, ldec_kapesne, ldec_kapes_zvys;
            decimal ldec_slc_strakor, ldec_slc_strakor_s;
            decimal ldc_hodin;
            string ls_zaloha_stravne, ls_mena_1, ls_zeme_odjezd;
            bool kratsim;
			#endregion
            ld_dtod = DateTime.MinValue;
            ld_dtdo = DateTime.MinValue;
            ld_old_dat = null;
            ls_old_zeme = null;
            ls_mena = Globals.KodMeny;
            // Reads the employee, type and dates of the trip. If the trip is missing, the dates
            // stay DateTime.MinValue and the type stays empty rather than becoming "t".
            string ls = @"select os_cislo, typ, dat_od, cas_od, dat_do, vyuct_dne from sluz_cesty where ev_cislo = @ev_cislo";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(ls, new ParametryPrikazu { new VelmeZo("ev_cislo", al_ev_cislo) }))
            {
                if (dr.Read())
                {
                    ldc_os_cislo = GetNullOrData.GetDecimal(dr, 0);
                    ls_typ = GetNullOrData.GetString(dr, 1);
                    ld_dtod = GetNullOrData.GetDateTime(dr, 2).Value;
                    GetNullOrData.GetString(dr, 3);
                    ld_dtdo = GetNullOrData.GetDateTime(dr, 4).Value;
                    GetNullOrData.GetDateTime(dr, 5);
                }
                dr.Close();
            }

            if (ls_typ == null)
                ls_typ = "t";
            // Appends the per-day hour rows to the caller's table. It also replaces ld_dtod and
            // ld_dtdo with the first and last event dates, which the two-day rule and the same-day
            // checks below compare.
            of_casVzemichDlePrubehu(al_ev_cislo, datatable, ref ld_dtod, ref ld_dtdo);

            ldc_old_slc_hodin = 0;
            ldc_hodin = 0;
            ls_zeme_max = "";
            ldc_slc_hodin_v = 0;
            ls_old_pozn = "";
            kratsim = false;

            kratsi = 0;

            li_rows = datatable.RowCount();
            #region slucovani polozek s nulovou delkou
            // For foreign trips, walks the rows from last to first and merges consecutive foreign
            // rows of the same date into the lower-numbered row. kratsi holds the index of the
            // last foreign row seen. Deleting that higher row while moving downward keeps the
            // lower indexes valid, and a domestic row between them stops the merge.
            if (li_rows > 1 && ls_typ == "z")
            {
                ls_kratsim = "";
                for (linr = li_rows; linr >= 1; linr--)
                {
                    ld_dat = datatable.GetItemDate(linr, "datum");
                    ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr, "zeme"));
                    ldc_slc_hodin = datatable.GetItemDecimal(linr, "hodin").GetValueOrDefault();
                    ls_pozn = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr, "pozn"));

                    if (kratsi > 0)
                    {
                        if (ld_dat == ld_old_dat && ls_zeme.Length > 1 && ls_old_zeme.Length > 1)
                        {
                            if (ls_kratsim.Length == 0)
                            {
                                ls_kratsim = ls_old_zeme + " " + ls_old_pozn;
                            }
                            ls_kratsim = ls_zeme + " " + ls_pozn + "," + ls_kratsim;
                            // The merged row takes the country with the most single-row hours; on
                            // a tie the country with the higher computed rate wins. Example: rows
                            // A 2h and B 5h on one date become one row of 7h for B with note "A
                            // ...,B ...".
                            if (ldc_slc_hodin > ldc_hodin)
                            {
                                ldc_hodin = ldc_slc_hodin;
                                ls_zeme_max = ls_zeme;
                            }
                            else if (ldc_slc_hodin == ldc_hodin)
                            {
                                decimal ldc_strav_tr1 = of_zjistiSazbuStravne(ld_dat.Value, ls_zeme, ldc_slc_hodin, out ls_mena, false);
                                decimal ldc_strav_tr2 = of_zjistiSazbuStravne(ld_old_dat.Value, ls_old_zeme, ldc_old_slc_hodin, out ls_mena, false);
                                if (ldc_strav_tr1 > ldc_strav_tr2)
                                    ls_zeme_max = ls_zeme;
                                else
                                    ls_zeme_max = ls_old_zeme;
                            }
                            ldc_slc_hodin_v += ldc_slc_hodin;
                            datatable.SetItem(linr, "hodin", ldc_slc_hodin_v);
                            datatable.SetItem(linr, "zeme", ls_zeme_max);
                            datatable.DeleteRow(kratsi);
                            datatable.SetItem(linr, "pozn", ls_kratsim);
                        }
                        else
                        {
                            if (ls_zeme.Length > 1)
                            {
                                ls_zeme_max = ls_zeme;
                                ldc_hodin = ldc_slc_hodin;
                                ldc_slc_hodin_v = ldc_slc_hodin;
                                ls_kratsim = "";
                            }
                        }
                    }
                    else if (ls_zeme.Length > 1)
                    {
                        ls_zeme_max = ls_zeme;

                        ldc_hodin = ldc_slc_hodin;

                        ldc_slc_hodin_v = ldc_slc_hodin;

                        ls_kratsim = "";
                    }

                    if (ls_zeme.Length > 1)
                    {
                        kratsi = linr;
                        ld_old_dat = ld_dat;
                        ls_old_zeme = ls_zeme;

                        ldc_old_slc_hodin = ldc_slc_hodin;
                        ls_old_pozn = ls_pozn;
                    }
                }
            }
            #endregion

            ls_zaloha_stravne = null;
            // When Zakaznik.IsSR() holds, the trip's cstzmprac value "1" enables the two
            // combination rules guarded below; any other value skips them.
            if (Zakaznik.IsSR())
            {
                ls_zaloha_stravne = AlriDor.Data.SqlPrikaz.ExecuteScalar1P<string>("select cstzmprac from sluz_cesty where ev_cislo = @ev_cislo", new VelmeZo("ev_cislo", al_ev_cislo));
            }

            li_rows = datatable.RowCount();
            // Applies only to a trip of exactly two rows on consecutive days where both rows are
            // domestic. It decides whether the two days are priced as one stay credited to the
            // second day, with the first day set to 0 hours.
            if (li_rows == 2 && ld_dtod.AddDays(1) == ld_dtdo)
            {
                ld_old_dat = datatable.GetItemDate(1, "datum");
                ls_old_zeme = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(1, "zeme"));
                ldc_old_slc_hodin = datatable.GetItemDecimal(1, "hodin").GetValueOrDefault();
                ld_dat = datatable.GetItemDate(2, "datum");
                ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(2, "zeme"));
                ldc_slc_hodin = datatable.GetItemDecimal(2, "hodin").GetValueOrDefault();
                ldc_slc_hodin_v = ldc_old_slc_hodin + ldc_slc_hodin;
                if (ls_old_zeme == "" && ls_zeme == "")
                {
                    if (!Zakaznik.IsSR())
                    {
                        decimal ldc_a;
                        decimal ldc_b;
                        decimal ldc_c;
                        // Prices each day alone (a and b, each reduced by that day's stored meal
                        // counts) and the combined hours once (c, reduced by counts summed over
                        // the whole trip). Only a larger c switches to combining, and kratsim
                        // makes the final pass also sum reductions over the trip.
                        ldc_a = of_zjistiSazbuStravne(ld_old_dat.Value, ls_old_zeme, ldc_old_slc_hodin, out ls_mena, false);
                        of_getKraceni(al_ev_cislo, ld_old_dat.Value, ld_old_dat.Value, ls_old_zeme, out kraceni, out kraceni_s, out kraceni_o, out kraceni_v);
                        ldc_a = of_pokratitstravne(ld_dtod, ls_old_zeme, ldc_old_slc_hodin, ldc_a, ls_mena, kraceni_s, kraceni_o, kraceni_v, kraceni, false);
                        ldc_b = of_zjistiSazbuStravne(ld_dat.Value, ls_zeme, ldc_slc_hodin, out ls_mena, false);
                        of_getKraceni(al_ev_cislo, ld_dat.Value, ld_dat.Value, ls_zeme, out kraceni, out kraceni_s, out kraceni_o, out kraceni_v);
                        ldc_b = of_pokratitstravne(ld_dtod, ls_zeme, ldc_slc_hodin, ldc_b, ls_mena, kraceni_s, kraceni_o, kraceni_v, kraceni, false);
                        ldc_c = of_zjistiSazbuStravne(ld_dat.Value, ls_zeme, ldc_slc_hodin_v, out ls_mena, false);
                        of_getKraceni(al_ev_cislo, ld_dtod, ld_dtdo, ls_zeme, out kraceni, out kraceni_s, out kraceni_o, out kraceni_v);
                        ldc_c = of_pokratitstravne(ld_dtod, ls_zeme, ldc_slc_hodin_v, ldc_c, ls_mena, kraceni_s, kraceni_o, kraceni_v, kraceni, false);
                        if (ldc_c > ldc_a + ldc_b) //pokud by se jednalo o dvě jednodenní cesty jejichž trvání se skládá na 48 hodin a jsou v jeden den přijmou nárok jako na cestu, která trvá 48 hodin a přijde tak na stravné pro 2 dny
                        {
                            datatable.SetItem(1, "hodin", 0);
                            datatable.SetItem(2, "hodin", ldc_slc_hodin_v);
                            datatable.SetItem(2, "pozn", ldc_old_slc_hodin.ToString("0.0#")+"h a "+ldc_slc_hodin.ToString("0.0#")+"h za 2 dny dle §163 (4)");
                            kratsim = true;
                        }
                    }
                    else if (Zakaznik.IsSR() && ls_zaloha_stravne == "1") //SR - od 16.5.15 (§5 odsek 4)
                    {
                        //ak v pracovnu cesta za 1 dni presahova dlzku 5 hodin, tak nie je mozne poslat dni na cestu spolu a naopak
                        //dn 23.3 je cesta 3.9 hodin, dn 24.3 je cesta 4.8, dohromady máme 8.7 hodin
                        //dn 23.3 je cesta 4.8 hodin, dn 24.3 je cesta 7, dohromady máme 11.8 hodin
                        if (ldc_old_slc_hodin < ldc_hodin_dlzka && ldc_slc_hodin < ldc_hodin_dlzka && ldc_slc_hodin_v >= ldc_hodin_dlzka)
                        {
                            datatable.SetItem(1, "hodin", 0);
                            datatable.SetItem(2, "hodin", ldc_slc_hodin_v);
                            datatable.SetItem(2, "pozn", ldc_old_slc_hodin.ToString("0.0#") + "h a " + ldc_slc_hodin.ToString("0.0#") + "h za 2 dny dle §5 (4) b)");
                        }
                    }
                }
            }

            int ev_cislo_m = 0;
            List<int> ev_cisla = new List<int>();
            if (Zakaznik.IsSR() && ls_zaloha_stravne == "1")
            {
                // Applies to a one-day domestic trip under 5 hours. It gathers the employee's
                // single-day domestic trips on that date, ordered by start time, and sums the
                // domestic hours of those that are not cancelled and stay under 5 hours each; this
                // trip is one of them.
                if (li_rows == 1 && ld_dtod.Equals(ld_dtdo))
                {
                    linr = 1;
                    ld_dat = datatable.GetItemDate(linr, "datum");
                    ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr, "zeme"));
                    ldc_slc_hodin = datatable.GetItemDecimal(linr, "hodin").GetValueOrDefault();

                    if (ls_zeme == "")
                    {
                        if ((ldc_slc_hodin < ldc_hodin_dlzka))
                        {
                            ldc_slc_hodin_v = 0;
                            ldc_slc_hodin_trvanicesty = 0;
                            using (IDataReader dr = SqlPrikaz.ExecuteReader("select ev_cislo, cas_od from sluz_cesty where os_cislo=@os_cislo and dat_od=dat_do and dat_od=@dat_od and typ='t' order by cas_od",
                                new ParametryPrikazu
                                {
                                    new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                                    new VelmeZo("dat_od", DbType.DateTime, ld_dat)
                                }))
                            {
                                while (dr.Read())
                                {
                                    int ev_cislo = dr.GetInt32(0);
                                    if (!Pozadaveksluzc.CestaJeStornovana(ev_cislo))
                                    {
                                        idw_c = new DataTableSlcStravne();
                                        ld_od_c = ld_do_c = ld_dat.Value;
                                        of_casVzemichDlePrubehu(ev_cislo, idw_c, ref ld_od_c, ref ld_do_c);
                                        // A same-day trip without progress rows cannot be
                                        // measured, so an error note asking to fill its progress
                                        // is written on this row and that trip adds nothing.
                                        if (idw_c.RowCount() == 0)
                                        {
                                            datatable.SetItem(linr, "pozn", "chyba: doplň průběh u CP " + SlcFunkce.EvCisloToCisloSC(ev_cislo) + " a pak dej Přepočíst");
                                        }
                                        else if (ld_od_c == ld_do_c)
                                        {
                                            ldc_slc_hodin_trvanicesty = of_casVtuzemsku(idw_c, ld_dat.Value, ld_dat.Value);
                                            if (ldc_slc_hodin_trvanicesty < ldc_hodin_dlzka)
                                            {
                                                ldc_slc_hodin_v = ldc_slc_hodin_v + ldc_slc_hodin_trvanicesty;
                                                ev_cisla.Add(ev_cislo);
                                            }
                                        }
                                        idw_c.Clear();
                                    }
                                }
                                dr.Close();
                            }
                            // When the gathered hours reach 5, they are all credited to the last
                            // qualifying trip by start time. Example: trips of 2h at 08:00, 1.5h
                            // (this one) at 12:00 and 2h at 15:00 sum to 5.5h, so this row gets 0
                            // hours and a note naming the 15:00 trip.
                            if (ldc_slc_hodin_v >= ldc_hodin_dlzka)
                            {
                                ev_cislo_m = ev_cisla[ev_cisla.Count - 1];
                                if (ev_cislo_m == al_ev_cislo) //zapocitava se na tuto cestu
                                {
                                    datatable.SetItem(linr, "hodin", ldc_slc_hodin_v);
                                    ls_kratsim = "";
                                    for (i = 0; i < ev_cisla.Count; i++)
                                    {
                                        if (ev_cisla[i] != al_ev_cislo)
                                        {
                                            if (ls_kratsim != "")
                                            {
                                                ls_kratsim = ls_kratsim + ",";
                                            }
                                            ls_kratsim = ls_kratsim + SlcFunkce.EvCisloToCisloSC(ev_cisla[i]);
                                        }
                                    }

                                    ls_kratsim = ldc_slc_hodin.ToString("0.0#") + "h a hodiny z CP " + ls_kratsim + " dle §5 (4) a)";
                                    datatable.SetItem(linr, "pozn", ls_kratsim);
                                }
                                else //nezapocitava se na tuto cestu
                                {
                                    datatable.SetItem(linr, "hodin", 0);
                                    ls_kratsim = ldc_slc_hodin.ToString("0.0#") + " h bude započítáno do CP " + SlcFunkce.EvCisloToCisloSC(ev_cislo_m) + " dle §5 (4) a)";
                                    datatable.SetItem(linr, "pozn", ls_kratsim);
                                }
                            }
                        }
                    }
                }
            }

            decimal ldec_cas = 0, ldec_maxcas = 0;
            ls_zeme_odjezd = "";
            ev_cislo_m = 0;
            // Outside Zakaznik.IsSR(), foreign rows of at least 1 hour that fall on the trip's
            // first or last date are checked against the employee's other foreign trips starting
            // or ending that day.
            if (!Zakaznik.IsSR() && ls_typ == "z")
            {
                li_rows = datatable.RowCount();
                for (linr = 1; linr <= li_rows; linr++)
                {
                    ld_dat = datatable.GetItemDate(linr, "datum");
                    ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr, "zeme"));
                    ldc_slc_hodin = datatable.GetItemDecimal(linr, "hodin").GetValueOrDefault();
                    if (ls_zeme != "")
                    {
                        if (ldc_slc_hodin >= lim_cas)
                        {
                            if (ld_dat != ld_dtod && ld_dat != ld_dtdo)
                                continue;
                            ev_cisla.Clear();
                            ldc_slc_hodin_v = 0;
                            ldec_maxcas = 0;
                            using (IDataReader dr = SqlPrikaz.ExecuteReader("select ev_cislo, cas_od from sluz_cesty where os_cislo=@os_cislo and typ='z' and (dat_od=@dat_od or dat_do=@dat_do) order by cas_od", new ParametryPrikazu
                            {
                                new VelmeZo("os_cislo", DbType.Decimal, ldc_os_cislo),
                                new VelmeZo("dat_od", DbType.DateTime, ld_dat),
                                new VelmeZo("dat_do", DbType.DateTime, ld_dat),
                            }))
                            {
                                while (dr.Read())
                                {
                                    int ev_cislo = dr.GetInt32(0);
                                    if (!Pozadaveksluzc.CestaJeStornovana(ev_cislo))
                                    {
                                        idw_c = new DataTableSlcStravne();
                                        ld_od_c = ld_do_c = ld_dat.Value;
                                        of_casVzemichDlePrubehu(ev_cislo, idw_c, ref ld_od_c, ref ld_do_c);
                                        if (idw_c.RowCount() == 0)
                                        {
                                            datatable.SetItem(linr, "pozn", "chyba: doplň průběh u CP " + SlcFunkce.EvCisloToCisloSC(ev_cislo) + " a pak dej Přepočíst");
                                        }
                                        else if (ld_od_c == ld_do_c)
                                        {
                                            // For each non-cancelled trip whose progress lies
                                            // within that single date, the foreign hours that day
                                            // are summed. The trip holding the largest
                                            // single-country stretch becomes the one credited;
                                            // ties go to the later trip because of >=.
                                            ldc_slc_hodin_trvanicesty = of_casVzahranici(idw_c, ld_dat.Value, ld_dat.Value, out ldec_cas, out ls_zeme_odjezd);
                                            if (ldc_slc_hodin_trvanicesty >= lim_cas)
                                            {
                                                ldc_slc_hodin_v = ldc_slc_hodin_v + ldc_slc_hodin_trvanicesty;
                                                ev_cisla.Add(ev_cislo);
                                                if (ldec_cas >= ldec_maxcas) //potřebuju zjistit, kde strávil nejvíce času v 24 hodinách
                                                {
                                                    ldec_maxcas = ldec_cas;
                                                    ev_cislo_m = ev_cislo;
                                                }
                                            }
                                        }
                                        idw_c.Clear();
                                    }
                                }
                                dr.Close();
                            }
                            // Only when at least two trips share the day are the hours moved. The
                            // credited trip's row gets the total and a note listing the others;
                            // each other trip's row gets 0 hours and a note naming the credited
                            // trip.
                            if (ev_cisla.Count > 1)
                            {
                                if (al_ev_cislo == ev_cislo_m) //zapocitava se na tuto cestu
                                {
                                    datatable.SetItem(linr, "hodin", ldc_slc_hodin_v);
                                    ls_kratsim = "";
                                    for (i = 0; i < ev_cisla.Count; i++)
                                    {
                                        if (ev_cisla[i] != al_ev_cislo)
                                        {
                                            if (ls_kratsim != "")
                                            {
                                                ls_kratsim = ls_kratsim + ",";
                                            }
                                            ls_kratsim = ls_kratsim + SlcFunkce.EvCisloToCisloSC(ev_cisla[i]);
                                        }
                                    }

                                    ls_kratsim = ldc_slc_hodin.ToString("0.0#") + "h a hodiny z CP " + ls_kratsim + " dle §170 (4)";

                                    datatable.SetItem(linr, "pozn", ls_kratsim);
                                }
                                else //nezapocitava se na tuto cestu
                                {
                                    datatable.SetItem(linr, "hodin", 0);

                                    ls_kratsim = ldc_slc_hodin.ToString("0.0#") + "h budou započítány do CP " + SlcFunkce.EvCisloToCisloSC(ev_cislo_m) + " dle §170 (4)";
                                    datatable.SetItem(linr, "pozn", ls_kratsim);
                                }
                            }
                        }
                    }
                }
            }

            // Domestic rows are priced first, using the trip's start date rather than the row
            // date, with no reduction. The next pass reads their strav_pred_krac, so this order
            // matters.
            li_rows = datatable.RowCount();
            for (linr = 1; linr <= li_rows; linr++)
            {
                ld_dat = datatable.GetItemDate(linr, "datum");
                ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr, "zeme"));
                ldc_slc_hodin = datatable.GetItemDecimal(linr, "hodin").GetValueOrDefault();
                ls_mena = "";
                if (!(ls_zeme.Length > 1))
                {
                    ldec_slc_strakor = of_zjistiSazbuStravne(ld_dtod, ls_zeme, ldc_slc_hodin, out ls_mena, false);
                    datatable.SetItem(linr, "mena", ls_mena);
                    datatable.SetItem(linr, "strav_pred_krac", ldec_slc_strakor);
                    datatable.SetItem(linr, "kraceni", 0);
                    datatable.SetItem(linr, "strav_po_krac", ldec_slc_strakor);
                }
            }

            linr = 1;
            while (linr <= li_rows) //kontrola, že je na tuzemské cestě
            {
                ld_dat = datatable.GetItemDate(linr, "datum");
                ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr, "zeme"));
                ldc_slc_hodin = datatable.GetItemDecimal(linr, "hodin").GetValueOrDefault();
                ls_mena = "";
                if (ls_zeme.Length > 1)
                {
                    bool jElimitnavratbezstrav = false;
                    // The return flag is set when a neighbouring row on the same date is domestic
                    // with a positive rate; it goes to the foreign lookup as ab_naroknatuzstr.
                    if (((linr > 1 && AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr - 1, "zeme")) == "") &&
                                        (((decimal)datatable.GetItemDecimal(linr - 1, "strav_pred_krac") > 0) &&
                                        (((DateTime)datatable.GetItemDate(linr - 1, "datum") == ld_dat))))
                                        || (linr < li_rows && AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr + 1, "zeme")) == "" && ((decimal)datatable.GetItemDecimal(linr + 1, "strav_pred_krac") > 0 && (DateTime)datatable.GetItemDate(linr + 1, "datum") == ld_dat)))
                    {
                        jElimitnavratbezstrav = true;
                    }

                    ldec_slc_strakor = of_zjistiSazbuStravne(ld_dtod, ls_zeme, ldc_slc_hodin, out ls_mena, jElimitnavratbezstrav);
                    datatable.SetItem(linr, "mena", ls_mena);

                    if (!Zakaznik.IsSR())
                    {
                        // Outside Zakaznik.IsSR(), a foreign row with hours but a zero rate hands
                        // its hours to each adjacent domestic row of the same date. That row is
                        // repriced as domestic for the summed hours and gets a note. Both
                        // neighbours can receive the full foreign hours.
                        if (ldec_slc_strakor == 0 && ldc_slc_hodin > 0)
                        {
                            if (linr > 1 && AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr - 1, "zeme")) == "" && ((DateTime)datatable.GetItemDate(linr - 1, "datum") == ld_dat))
                            {
                                ldc_slc_hodin_s = (decimal)datatable.GetItemDecimal(linr - 1, "hodin");
                                ldc_slc_hodin_v = ldc_slc_hodin + ldc_slc_hodin_s;
                                datatable.SetItem(linr - 1, "hodin", ldc_slc_hodin_v);
                                ldec_slc_strakor_s = of_zjistiSazbuStravne(ld_dtod, "", ldc_slc_hodin_v, out ls_mena, false);
                                datatable.SetItem(linr - 1, "strav_pred_krac", ldec_slc_strakor_s);
                                datatable.SetItem(linr - 1, "strav_po_krac", ldec_slc_strakor_s);
                                datatable.SetItem(linr - 1, "pozn", ldc_slc_hodin_s.ToString("0.0#") + "h tuz. a "
                                        + ldc_slc_hodin.ToString("0.0#") + "h zahr. bez nároku dle §170 (4)");
                            }
                            if (linr < li_rows && AlriDor.Funkce.F_String.TrimNoNull(datatable.GetItemString(linr + 1, "zeme")) == "" && ((DateTime)datatable.GetItemDate(linr + 1, "datum") == ld_dat))
                            {
                                ldc_slc_hodin_s = (decimal)datatable.GetItemDecimal(linr + 1, "hodin");
                                ldc_slc_hodin_v = ldc_slc_hodin + ldc_slc_hodin_s;
                                datatable.SetItem(linr + 1, "hodin", ldc_slc_hodin_v);
                                ldec_slc_strakor_s = of_zjistiSazbuStravne(ld_dtod, "", ldc_slc_hodin_v, out ls_mena, false);
                                datatable.SetItem(linr + 1, "strav_pred_krac", ldec_slc_strakor_s);
                                datatable.SetItem(linr + 1, "strav_po_krac", ldec_slc_strakor_s);
                                datatable.SetItem(linr + 1, "pozn", ldc_slc_hodin_s.ToString("0.0#") + "h tuz. a "
                                        + ldc_slc_hodin.ToString("0.0#") + "h zahr. bez nároku dle §170 (4)");
                            }
                        }
                    }
                    datatable.SetItem(linr, "strav_pred_krac", ldec_slc_strakor);
                    datatable.SetItem(linr, "kraceni", 0);
                    datatable.SetItem(linr, "strav_po_krac", ldec_slc_strakor);
                }
                linr++;
            }

            // Final pass for every row: reduction counts, the reduced allowance, the excess over
            // the statutory maximum, pocket money and its excess. The country is used untrimmed
            // here, and of_getKraceni treats null and empty alike.
            linr = 1;
            while (linr <= li_rows)
            {
                ld_dat = datatable.GetItemDate(linr, "datum");
                ls_zeme = (string)(datatable.GetItemString(linr, "zeme"));
                ldc_slc_hodin = datatable.GetItemDecimal(linr, "hodin").GetValueOrDefault();
                ldec_strav_pred_kra = (decimal)datatable.GetItemDecimal(linr, "strav_pred_krac");
                ls_mena_1 = (string)(datatable.GetItemString(linr, "mena"));

                //kraceni
                if (kratsim)
                {
                    // The counts are read from rows already stored in slc_stravne, not from the
                    // table being built. When kratsim is set they are summed over the whole trip
                    // so the combined second day is reduced for both days.
                    of_getKraceni(al_ev_cislo, ld_dtod, ld_dtdo, ls_zeme, out kraceni, out kraceni_s, out kraceni_o, out kraceni_v);
                }
                else
                {
                    of_getKraceni(al_ev_cislo, ld_dat.Value, ld_dat.Value, ls_zeme, out kraceni, out kraceni_s, out kraceni_o, out kraceni_v);
                }
                // The summed count goes in as al_sov_sum; a count of 0 skips of_pokratitstravne,
                // so the amount before reduction is kept without rounding.
                if (kraceni > 0)
                    ldec_strav_po_kra = of_pokratitstravne(ld_dtod, ls_zeme, ldc_slc_hodin, ldec_strav_pred_kra, ls_mena_1, kraceni_s, kraceni_o, kraceni_v, kraceni, false);
                else
                    ldec_strav_po_kra = ldec_strav_pred_kra;

                //nadlimit    

                ldec_strav_zvys = of_nadlimit_stravne(ld_dtod, ls_zeme, ldc_slc_hodin, ldec_strav_po_kra, ls_mena_1, kraceni_s, kraceni_o, kraceni_v, kraceni, ld_dtod);


                // After the reduction is computed, kratsim rereads the counts for this day alone,
                // so the stored flags and count describe the row's own date.
                if (kratsim) //pokud je kraceni za obe dny, tak je totiz v tomto okamziku mozne upravit az ted, kdy dojde na hodnoty navratu, aby to diky pnosu mohlo byt spravne spocitane
                {
                    of_getKraceni(al_ev_cislo, ld_dat.Value, ld_dat.Value, ls_zeme, out kraceni, out kraceni_s, out kraceni_o, out kraceni_v);
                }

                datatable.SetItem(linr, "kraceni", kraceni);
                // Convert.ToBoolean on an int gives true for any nonzero count, so a summed count
                // of 2 stores as true.
                datatable.SetItem(linr, "kraceni_s", Convert.ToBoolean(kraceni_s));
                datatable.SetItem(linr, "kraceni_o", Convert.ToBoolean(kraceni_o));
                datatable.SetItem(linr, "kraceni_v", Convert.ToBoolean(kraceni_v));
                datatable.SetItem(linr, "strav_po_krac", ldec_strav_po_kra);
                datatable.SetItem(linr, "strav_zvys", ldec_strav_zvys);

                // Pocket money is a percentage of the allowance before reduction, not of the
                // reduced amount.
                ldec_kapesne = of_kapesne(ld_dtod, ls_zeme, ldec_strav_pred_kra);

                ldec_kapesne = TCastka.CestNahrada(ldec_kapesne); //zaokrouhlime po sčítání
                datatable.SetItem(linr, "kapesne", ldec_kapesne);

                ldec_kapes_zvys = of_nadlimit_kapesne(ls_zeme, ldec_kapesne, ldec_strav_pred_kra);
                datatable.SetItem(linr, "kapes_zvys", ldec_kapes_zvys);
                linr++;
            }

            return true;
        }

        /// <summary>
        /// Computes the rows into a new table and then replaces the trip's stored slc_stravne rows.
        /// The delete comes after the computation because of_getKraceni reads the old stored
        /// reduction counts. The result is the computation's return value; the delete and inserts
        /// are not checked.
        /// </summary>
        public bool of_generujStravneDlePrubehuCesty(int al_ev_cislo)
        {
            DataTableSlcStravne datatable = new DataTableSlcStravne();

            bool ret = this.of_generujStravneDlePrubehuCesty(al_ev_cislo, ref datatable);
            SlcStravne.DeleteAll(al_ev_cislo);

            int rows = datatable.RowCount();
            for (int i = 1; i <=rows; i++)
            {
                DateTime? datum = datatable.GetItemDate(i, "datum");
                string zeme = datatable.GetItemString(i, "zeme");
                // The final pass sets every priced column on every row, since each row is either
                // domestic or foreign; these .Value reads throw only if a column was left NULL.
                decimal hodin = datatable.GetItemDecimal(i, "hodin").Value;
                decimal strav_pred_krac = datatable.GetItemDecimal(i, "strav_pred_krac").Value;
                string mena = datatable.GetItemString(i, "mena");
                string pozn = datatable.GetItemString(i, "pozn");
                if (pozn != null && pozn.Length > 60)
                    pozn = pozn.Substring(0, 60); //pozn je v tabulce Varchar(60)
                bool kraceni_s = datatable.GetItemBool(i, "kraceni_s").Value;
                bool kraceni_o = datatable.GetItemBool(i, "kraceni_o").Value;
                bool kraceni_v = datatable.GetItemBool(i, "kraceni_v").Value;
                decimal strav_po_krac = datatable.GetItemDecimal(i, "strav_po_krac").Value;
                decimal strav_zvys = datatable.GetItemDecimal(i, "strav_zvys").Value;
                decimal kapesne = datatable.GetItemDecimal(i, "kapesne").Value;
                decimal kapes_zvys = datatable.GetItemDecimal(i, "kapes_zvys").Value;

                SlcStravne.Insert(al_ev_cislo, datum, hodin, zeme, mena, strav_pred_krac, kraceni_s, kraceni_o, kraceni_v, strav_po_krac, strav_zvys, kapesne,kapes_zvys, pozn);
            }

            return ret;
        }

        /// <summary>
        /// Reads stored reduction counts for a trip: the row of a single date when both dates are
        /// equal, otherwise the sums over the inclusive range. All four outputs start at 0, so a
        /// missing row, or SUM over no rows giving NULLs, yields zeros.
        /// </summary>
        public static void of_getKraceni(int ev_cislo, DateTime dat_beg, DateTime dat_end, string zeme, out int kraceni, out int kraceni_s, out int kraceni_o, out int kraceni_v)
        {
            string cmd;

            if (dat_beg.Equals(dat_end))
            {
                cmd = "select kraceni, kraceni_s, kraceni_o, kraceni_v " +
                                "	from slc_stravne" +
                                "	where ev_cislo=@ev_cislo and datum=@dat_beg ";
            }
            else
            {
                cmd = "select sum(kraceni), sum(kraceni_s), sum(kraceni_o), sum(kraceni_v) " +
                                "	from slc_stravne" +
                                "	where ev_cislo=@ev_cislo and (datum>=@dat_beg and datum<=@dat_end)";
            }


            // A null or empty country selects rows whose country is NULL or empty; @zeme is always
            // added as a parameter but used only in the other case.
            if (zeme == null || string.Empty.Equals(zeme))
            {
                cmd = cmd + " and (zeme IS NULL OR zeme='')";
            }
            else
                cmd = cmd + " and zeme = @zeme";

            ParametryPrikazu input = new ParametryPrikazu { new VelmeZo("ev_cislo", DbType.Int32, ev_cislo), new VelmeZo("dat_beg", DbType.DateTime, dat_beg), new VelmeZo("dat_end", DbType.DateTime, dat_end),new VelmeZo("zeme", DbType.String, zeme)};
            kraceni = 0;
            kraceni_s = 0;
            kraceni_o = 0;
            kraceni_v = 0;
            using (IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader(cmd, input))
            {
                // For a single date only the first matching row is read if several share the date
                // and country.
                if (dr.Read())
                {
                    kraceni = GetNullOrData.GetInt32(dr, 0,0);
                    kraceni_s = GetNullOrData.GetInt32(dr, 1, 0);
                    kraceni_o = GetNullOrData.GetInt32(dr, 2, 0);
                    kraceni_v = GetNullOrData.GetInt32(dr, 3, 0);
                }
                dr.Close();
            }

            return;
        }

        /// <summary>
        /// FUNKCE NIC NEVRACÍ (ještě) V žádné datové tabulce!
        /// </summary>
        /// <param name="auo_data">SLUZ_CESTY_PRUBEH</param>
        public static decimal of_casVtuzemsku(DataTable auo_data, DateTime ad_od, DateTime ad_do)
        {
            // Sums the hours of rows with an empty trimmed country whose date lies in the
            // inclusive range. A null date fails both comparisons and is skipped, and an empty
            // table gives 0.
            string ls_zeme;
            DateTime? ld_datum;
            decimal ldc_sum;
			#region variables
			int rows, i;
            decimal? ldc_minut_tmp;
            #endregion
            ldc_sum = 0;
            for (rows = auo_data.RowCount(), i = 1; i <= rows; i++)
            {
                ld_datum = auo_data.GetItemDate(i, "datum");
                ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(auo_data.GetItemString(i, "zeme"));
                ldc_minut_tmp = auo_data.GetItemDecimal(i, "hodin");
                if (ld_datum >= ad_od && ld_datum <= ad_do)
                {
                    if (ls_zeme == "")
                        ldc_sum = ldc_sum + ldc_minut_tmp.GetValueOrDefault();
                }
            }

            return ldc_sum;
        }

        /// <summary>
        /// FUNKCE NIC NEVRACÍ (ještě) V žádné datové tabulce!
        /// </summary>
        public static decimal of_casVzahranici(DataTable auo_data, DateTime ad_od, DateTime ad_do, out decimal adc_max_hodin, out string as_zeme_max)
        {
            // Sums the foreign-country hours in the inclusive date range and reports the largest
            // single row with its country. Ties go to the later row because of >=, and a row with
            // null hours adds 0 and never becomes the maximum.
            string ls_zeme;
            DateTime? ld_datum;
            String ls_zeme_max;
            decimal ldc_sum;
            decimal ldc_max_hodin;
			#region variables
			int rows, i;
            decimal? ldc_minut_tmp;
            #endregion
            ldc_sum = 0;
            ldc_max_hodin = 0;
            ls_zeme_max = "";
            ldc_max_hodin = 0;
            for (rows = auo_data.RowCount(), i = 1; i <= rows; i++)
            {
                ld_datum = auo_data.GetItemDate(i, "datum");

                ls_zeme = AlriDor.Funkce.F_String.TrimNoNull(auo_data.GetItemString(i, "zeme"));
                ldc_minut_tmp = auo_data.GetItemDecimal(i, "hodin");
                if (ld_datum >= ad_od && ld_datum <= ad_do)
                {
                    if (ls_zeme != "")
                    {
                        ldc_sum = ldc_sum + ldc_minut_tmp.GetValueOrDefault();
                        if (ldc_minut_tmp >= ldc_max_hodin)
                        {
                            ldc_max_hodin = ldc_minut_tmp.Value;
                            ls_zeme_max = ls_zeme;
                        }
                    }
                }
            }
            adc_max_hodin = ldc_max_hodin;
            as_zeme_max = ls_zeme_max;

            return ldc_sum;
        }

        /// <summary>
        /// Computes pocket money as a percentage of the allowance before reduction. A zero
        /// allowance returns 0 at once, and no percentage found means 0.
        /// </summary>
        public decimal of_kapesne(DateTime ad_datum, string as_zeme, decimal adc_strav_pred_krac)
        {
            decimal ldc_kapeszahr;
            decimal? ldc;

            ldc = null;
            ldc_kapeszahr = 0;

            if (adc_strav_pred_krac == 0)
                return 0;

            // Domestic rows use the constructor's domestic percentage. Foreign rows try the trip,
            // then the job position, then the foreign rate item for the date and country, and last
            // the kapesne parameter.
            if (string.IsNullOrEmpty(as_zeme))//tuzemsko
                ldc = idc_proc_kapesneTuz;
            else //zahranici
            {
                if (this.idc_proc_kapesneZahrCP != null) //atribut cesty
                    ldc = idc_proc_kapesneZahrCP;
                else if (this.idc_proc_kapesneZahrPM != null) //atribut PM
                    ldc = idc_proc_kapesneZahrPM;
                else
                {
                    SazbyStravnehoZahraniciItem sazba = io_SazbyStravneZahranici.GetItem(ad_datum, as_zeme, this.il_idPodniku, this.is_stravne_typ);
                    if (sazba != null && sazba.kapesne != null) //rest vracel null
                        ldc = (decimal?)sazba.kapesne;
                    else
                        ldc = this.idc_proc_kapesneZahrParam;
                }
            }

            if (ldc != null)
            {
                // Example: allowance 45 and percentage 40 give 45 / 100 * 40 = 18, then
                // TCastka.CestNahrada is applied.
                ldc_kapeszahr = ((decimal)adc_strav_pred_krac) / 100 * (decimal)ldc;
                ldc_kapeszahr = TCastka.CestNahrada(ldc_kapeszahr);
            }
            return ldc_kapeszahr;
        }

        /// <summary>
        /// Returns the part of pocket money above a threshold. Domestic rows have a threshold of 0,
        /// so all domestic pocket money counts; foreign rows allow 40 percent of the allowance
        /// before reduction.
        /// </summary>
        public static decimal of_nadlimit_kapesne(string as_zeme, decimal adc_kapesne, decimal adc_strav_pred_krac)
        {
            decimal ldc_zvysene_kapesne, ldc_ucel;
            ldc_zvysene_kapesne = 0;

            if (adc_kapesne == 0)
                return 0;

            if (string.IsNullOrEmpty(as_zeme))//tuzemsko
                ldc_ucel = 0;
            else
                ldc_ucel = adc_strav_pred_krac / 100 * 40;
            // Example: allowance 50 and pocket money 25 give a threshold of 20 and an excess of 5,
            // passed through TCastka.Nahoru with 2 decimals; pocket money at or under the
            // threshold gives 0.
            if (adc_kapesne > ldc_ucel)
            {
                ldc_zvysene_kapesne = adc_kapesne - ldc_ucel;
                ldc_zvysene_kapesne = TCastka.Nahoru(ldc_zvysene_kapesne, 2);
            }
            else
                ldc_zvysene_kapesne = 0;

            return ldc_zvysene_kapesne;
        }

        /// <summary>
        /// Zjistí jestli je stravné přes notmální limit pro daný den
        /// </summary>
        /// <param name="ad_dat_od">datum odjezdu</param>
        /// <param name="as_zeme">země</param>
        /// <param name="adc_hodin">doba pobytu v hodinách</param>
        /// <param name="adc_strav_po_krac">skutečně vyplacené stravné</param>
        /// <param name="as_mena">kód měny vyplaceného stravného</param>
        /// <param name="al_snidane">počet nároků na snídani</param>
        /// <param name="al_obed">počet nároků na oběd</param>
        /// <param name="al_vecere">počet nároků na večeři</param>
        /// <param name="al_sov_sum">počet (dnů)</param>
        /// <param name="ad_kurzkeDni">kurz k tomuto dni</param>
        /// <returns>rozdíl oproti normálu</returns>
        public decimal of_nadlimit_stravne(DateTime ad_dat_od, string as_zeme, decimal adc_hodin, decimal adc_strav_po_krac, string as_mena, int al_snidane, int al_obed, int al_vecere, int al_sov_sum, DateTime ad_kurzkeDni)
        {
            decimal adc_sazba_max, ldc_strav_zvys;
            String as_mena_sazbyzahr;

            ldc_strav_zvys = 0;

            if (adc_strav_po_krac == 0)
                return 0;

            string ls_mena;
            ls_mena = Globals.KodMeny;
            if (as_mena == "")
                as_mena = ls_mena;


            as_mena_sazbyzahr = "";
            // The statutory maximum for the same hours comes with its own currency; ad_dat_od is
            // used for the lookup, and ad_kurzkeDni only for the exchange rate.
            adc_sazba_max = of_zjistiSazbuStravneMax(ad_dat_od, as_zeme, adc_hodin, ref as_mena_sazbyzahr);

            // The maximum is reduced with the fixed state-funded meal percentages (last argument
            // true), so the comparison is made against a limit already lowered for provided meals.
            if (al_sov_sum > 0)  //v posledním dni je stravování vždy zdarma
                adc_sazba_max = of_pokratitstravne(ad_dat_od, as_zeme, adc_hodin, adc_sazba_max, as_mena_sazbyzahr, al_snidane, al_obed, al_vecere, al_sov_sum, true);

            // When the maximum's currency differs from the payout currency, the maximum is
            // converted into the payout currency and rounded before comparing. Example: paid 60
            // and maximum 45 in the same currency give an excess of 15.
            if (as_mena_sazbyzahr.TrimNoNull() != as_mena.TrimNoNull())
            {
                adc_sazba_max = TCastka.MenaPrevod(adc_sazba_max, as_mena_sazbyzahr, as_mena, ad_kurzkeDni);
                adc_sazba_max = TCastka.CestNahrada(adc_sazba_max);
            }

            if (adc_strav_po_krac > adc_sazba_max)
                ldc_strav_zvys = adc_strav_po_krac - adc_sazba_max;
            else
                ldc_strav_zvys = 0;


            return ldc_strav_zvys;
        }
    }
}
