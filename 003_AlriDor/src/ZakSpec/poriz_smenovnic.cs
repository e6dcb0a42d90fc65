/*
 * Writes leave and absence requests into smenovnice one day at a time, and undoes leave.
 * ZapisDoSmenovnice walks from datum_od to datum_do. For each day it finds the item set from
 * workplace attribute 990 (GetIdSadyPolozek), maps the request code to an item
 * (GetPolozkuPodleSady) and works out the hours. On calendar 1 it clears or halves the day's rows
 * before inserting the new row. ZrusitDovolenouZeSmenovnice loads the original request through
 * id_vazba, deletes its rows month by month for calendars 6 or 8, then moves the remaining rows to
 * the item from parameter smen_predplneni under the cancelling request's id. A missing item set
 * throws NoticeException partway through, and the days already handled stay written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

namespace AlriDor.ZakSpec
{
    public class Dch_c
    {
        public decimal OsCislo { get; set; }
        public Int16 CisloPom { get; set; }
        public Int32 Kod { get; set; }
        public DateTime Datum { get; set; }
        public decimal Hodiny { get; set; }
        public Int64 Minuty { get; set; }
        public string PracStr { get; set; }
    }

    /// <summary>
    /// Funkce
    /// </summary>
    [Author("JN", "2015-12-17")]
    public class poriz_smenovnic_funkce
    {
        /// <summary>
        /// Returns the item set id, or -1 with a message in error in three cases: no workplace
        /// found for the day, attribute 990 equal to "!", or text that does not parse as a long.
        /// </summary>
        public static long GetIdSadyPolozek(decimal os_cislo, Int16 cislo_pom, DateTime datum, out string error)
        {
            error = String.Empty;
            int idPM = Funkce.Prac_pom.Get_id_mista_den(os_cislo, cislo_pom, datum);
            string hodnota = "";
            if (idPM > 0)
            {
                hodnota = PracovniMista.PracMisto.AtributPM(idPM, 990, datum);
                if (hodnota == "!")
                {
                    error = String.Format("Zaměstnanec {0} nemá pro pracovní npoměr {1} ke dni {2} v pracovním místě id={3} v atributu číslo 990 přiřazenu sadu mzdových položek.", os_cislo.ToString(), cislo_pom.ToString(), datum.ToShortDateString(), idPM.ToString());
                    return -1;
                }

                long id_sady_polozek = -1;
                if (long.TryParse(hodnota, out id_sady_polozek))
                {
                    return id_sady_polozek;
                }
                else
                {
                    error = String.Format("Při získávání id sady položek pro zaměstnance {0} pro pracovní poměr {1} ke dni {2} se z jeho pracovního místa id={3} nepodařilo hodnotu atributu číslo 990 převést z hodnoty '{4}' do platného celého čísla.", os_cislo.ToString(), cislo_pom.ToString(), datum.ToShortDateString(), idPM.ToString(), hodnota);
                    return -1;
                }
            }
            else
            {
                error = String.Format("Pro zaměstnance {0} se pro pracovní poměr {1} nepodařilo ke dni {2} nalézt platné pracovní místo a nebylo tedy možné z něj načíst id sady položek.", os_cislo.ToString(), cislo_pom.ToString(), datum.ToShortDateString());
                return -1;
            }
        }

        /// <summary>
        /// Returns the smen_mzd_pol id for the set and code, or 0 when no row matches.
        /// </summary>
        public static long GetPolozkuPodleSady(long id_sady, Int64 polozka)
        {
            return Data.SqlPrikaz.ExecuteScalarInt64(" select id from smen_mzd_pol " +
                                                     " where id_sady = " + Data.SqlPrikaz.ValueToString(id_sady) +
                                                     " and id_smeny = " + Data.SqlPrikaz.ValueToString(polozka), 0);
        }

        /// <summary>
        /// Looks for a prof_vazba row of type 'k' whose dat_od/dat_do range includes the day, where
        /// a null end counts as open. It returns 0 when there is none.
        /// </summary>
        public static long GetProfVazbu(decimal os_cislo, short cislo_pom, DateTime den)
        {
            return Data.SqlPrikaz.ExecuteScalarInt64("select id from prof_vazba " +
                                                     " where os_cislo=" + Data.SqlPrikaz.ValueToString(os_cislo) +
                                                     " and cislo_pom=" + Data.SqlPrikaz.ValueToString(cislo_pom) +
                                                     " and (dat_od<=" + Data.SqlPrikaz.ValueToString(den) + " or dat_od is null)" +
                                                     " and (dat_do>=" + Data.SqlPrikaz.ValueToString(den) + " or dat_do is null)" +
                                                     " and typ='k'", 0);
        }

        /// <summary>
        /// Changes poz itself: it may fill cislo_pom and datum_do. datum_od must have a value,
        /// because .Value is read here.
        /// </summary>
        public static void ZapisDoSmenovnice(object sender, Pozadavky.Str_pozadavek poz, Int32 kod)
        {
            if (!poz.Hlavicka.cislo_pom.HasValue)
            {
                short la_cislo_pom;
                // When no relation is valid on the start day, cislo_pom stays null, and
                // Convert.ToInt16 then passes 0 to every later call.
                Funkce.Prac_pom.Platny_Pomer_Den(poz.Hlavicka.os_cislo, poz.TeloPozadavku.datum_od.Value, out la_cislo_pom);
                if (la_cislo_pom > -1)
                {
                    poz.Hlavicka.cislo_pom = la_cislo_pom;
                }
            }

            // A request with no end date covers a single day.
            if (!poz.TeloPozadavku.datum_do.HasValue)
            {
                poz.TeloPozadavku.datum_do = poz.TeloPozadavku.datum_od;
            }

            DateTime dt = Convert.ToDateTime(poz.TeloPozadavku.datum_od);
            while (dt <= poz.TeloPozadavku.datum_do)
            {
                string smen_syst;

                long la_id_sady_polozek = GetIdSadyPolozek(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), dt, out smen_syst);
                if (la_id_sady_polozek > 0)
                {
                    long li_poz_kod = GetPolozkuPodleSady(la_id_sady_polozek, kod);
                    decimal ld_hodiny = 0;

                    // For leave, a positive remaining-hours value for the request is used for
                    // every day. Otherwise, including when it is null, the day's planned hours
                    // Prhod are used and halved for pul_den "a" or "d", so 8 becomes 4.
                    if (poz.Hlavicka.typ == "dovol")// dovol
                    {
                        decimal? ld_zbytek_hodin = Pozadavky.Pozadavekdovol.ZbytekHodinRetrieve(poz.Hlavicka.id_poz);
                        var SvatkyPracdny = Funkce.PracdnySvatky.Get(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), dt, dt);
                        if (ld_zbytek_hodin > 0)
                        {
                            ld_hodiny = (decimal)ld_zbytek_hodin;
                        }
                        else
                        {
                            if (SvatkyPracdny.Prhod != null)
                            {
                                ld_hodiny = ld_hodiny + (decimal)SvatkyPracdny.Prhod;
                            }

                            if (poz.TeloPozadavku.pul_den == "a" || poz.TeloPozadavku.pul_den == "d")
                            {
                                ld_hodiny = ld_hodiny / 2;
                            }
                        }
                    }
                    else if (poz.Hlavicka.typ == "absence") //  absence
                    {
                        // The entry method of the code decides the hours. "i" stops the whole
                        // write. "h" turns doba from minutes to hours rounded to two places, so
                        // 100 becomes 1.67.
                        string zp_zadavani = Ciselniky.CisDchKody.GetZpusob(kod);
                        if (zp_zadavani == "i")
                        {
                            throw new Exceptions.NoticeException("U docházkového kódu je zadán nepodporovaný 'způsob zadávání' 'interval'");
                        }
                        else if (zp_zadavani == "h")
                        {
                            ld_hodiny = (decimal)poz.TeloPozadavku.doba / 60;
                            ld_hodiny = Math.Round(ld_hodiny, 2);
                        }
                        else
                        {
                            //zjišťují jenstli na tento den je pracovní den a pokud ano přečtu hodiny jinak předpokládám, že je den svátek
                            if (Pozadavky.Pozadavekabsence.GetDatumy(poz.Hlavicka.id_poz, true).Contains(dt))
                            {
                                var SvatkyPracdny = Funkce.PracdnySvatky.Get(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), dt, dt);
                                if (SvatkyPracdny.Prhod != null)
                                {
                                    ld_hodiny = ld_hodiny + (decimal)SvatkyPracdny.Prhod;
                                }

                                if (zp_zadavani == "p")
                                {
                                    ld_hodiny = ld_hodiny / 2;
                                }
                            }
                        }
                    }

                    // Days with zero hours are skipped, so no row and no cleanup happens for them.
                    if (ld_hodiny > 0)
                    {
                        Int16? la_kalendar;
                        Funkce.Prac_pom.Get_kal(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), dt, out la_kalendar);
                        // Only calendar 1 clears the day first: half days go to PonizitHodiny, and
                        // full days delete all rows of the day. Other calendars add the new row
                        // beside the existing ones.
                        if (la_kalendar == 1)
                        {
                            if (poz.TeloPozadavku.pul_den == "a" || poz.TeloPozadavku.pul_den == "d")
                            {
                                Smenovnice.PonizitHodiny(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), dt.Date, true, ld_hodiny);
                            }
                            else
                            {
                                Smenovnice.OdstranDen(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), dt.Date);
                            }
                        }

                        // Id_vazby is 0 when GetProfVazbu finds no matching link for the day.
                        var ls = new Str_smenovnice
                        {
                            Os_cislo = poz.Hlavicka.os_cislo,
                            Cislo_pom = Convert.ToInt16(poz.Hlavicka.cislo_pom),
                            Id_vazby = GetProfVazbu(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), dt),
                            Id_smen_pol = li_poz_kod,
                            Dny = null,
                            Hodiny = ld_hodiny,
                            Castka = null,
                            Den = dt.Date,
                            Davka = null,
                            Inf = null,
                            Id_poz = poz.Hlavicka.id_poz
                        };
                        Smenovnice.Insert(ls);
                    }
                }
                else
                {
                    // The exception stops the loop, and rows inserted for earlier days stay in
                    // place.
                    throw new Exceptions.NoticeException("Nepodařilo se zjistit id_sady pro den " + dt.ToShortDateString() + ". Zápis byl přerušen. " + smen_syst);
                }

                dt = dt.AddDays(1);
            }
        }

        /// <summary>
        /// poz is the cancelling request; its id_vazba points to the original leave request, whose
        /// header and body are loaded below.
        /// </summary>
        public static void ZrusitDovolenouZeSmenovnice(object sender, Pozadavky.Str_pozadavek poz)
        {
            var wp = new Pozadavky.workfl_body();
            var whp = new Pozadavky.workfl_hl();

            var wph = whp.NaplnStrukturu(poz.TeloPozadavku.id_vazba);
            var wed = wp.NaplnStrukturu(poz.TeloPozadavku.id_vazba);

            DateTime start_dt = (DateTime)wed.datum_od;
            DateTime end_dt = wed.datum_do != null ? (DateTime)wed.datum_do : start_dt;

            DateTime first_day = default(DateTime);
            DateTime last_day = default(DateTime);
            // Steps day by day but acts only when the month changes, so a span over two months
            // deletes twice. The calendar is checked on the first day of each month.
            for (DateTime dt = start_dt; dt <= end_dt; dt = dt.AddDays(1))
            {
                first_day = AlriDor.Extensions.DateTimeExtensions.PrvniDen(dt);

                if (first_day != last_day)
                {
                    if (!wph.cislo_pom.HasValue)
                    {
                        // A missing relation number is filled once, from the first month, and
                        // reused for the later months.
                        wph.cislo_pom = Funkce.Prac_pom.Platny_Pomer(wph.os_cislo, first_day);
                    }

                    Int16? vysledekKalendare;
                    Funkce.Prac_pom.Get_kal(wph.os_cislo, wph.cislo_pom.Value, first_day, out vysledekKalendare);
                    // Rows of the original request are deleted only for calendars 6 and 8; under
                    // other calendars they stay and are reassigned below.
                    if ((vysledekKalendare == 6) || (vysledekKalendare == 8))
                    {
                        Smenovnice.DeletePodleIdPozObdobi(wph.id_poz, first_day);
                    }
                }

                last_day = first_day;
            }

            int kod;
            // Reassignment happens only when parameter smen_predplneni parses as an int; otherwise
            // the remaining rows are left as they are.
            if (int.TryParse(Funkce.Parametr_cti.Get("smen_predplneni"), out kod))
            {
                List<Tuple<long, DateTime>> data = new List<Tuple<long, DateTime>>();
                // Ids and days are collected first, so the reader is closed before the update
                // statements run.
                using (var r = Data.SqlPrikaz.ExecuteReader("select id,den from smenovnice " +
                                             " where os_cislo=" + Data.SqlPrikaz.ValueToString(poz.Hlavicka.os_cislo) +
                                             " and den between " + Data.SqlPrikaz.ValueToString(start_dt) + " and " + Data.SqlPrikaz.ValueToString(end_dt) +
                                             " and id_poz=" + Data.SqlPrikaz.ValueToString(wph.id_poz)))
                {
                    while (r.Read())
                    {
                        data.Add(new Tuple<long, DateTime>(Data.GetNullOrData.GetInt32(r, 0, 0), (DateTime)Data.GetNullOrData.GetDateTime(r, 1)));
                    }
                }

                foreach (var item in data)
                {
                    string err;
                    long id = item.Item1;
                    DateTime den = item.Item2;

                    // The item set is looked up again for each row's own day. A failure throws
                    // after earlier rows have already been moved.
                    long li_id_sady_polozek = GetIdSadyPolozek(wph.os_cislo, Convert.ToInt16(wph.cislo_pom), den, out err);
                    if (li_id_sady_polozek > 0)
                    {
                        long li_poz_kod = GetPolozkuPodleSady(li_id_sady_polozek, kod);
                        // Moves the row from the original request's id to the cancelling request's
                        // id and to the item mapped from smen_predplneni.
                        Smenovnice.UpdateKodIdPoz(wph.id_poz, id, li_poz_kod, poz.Hlavicka.id_poz);
                    }
                    else
                    {
                        throw new Exceptions.NoticeException("Nepodařilo se zjistit id_sady pro den " + den.ToShortDateString() + ". Zápis přerušen. " + err);
                    }
                }
            }
        }
    }
}
