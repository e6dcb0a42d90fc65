/*
 * Generates and maintains break records in a shift plan held as lists of dch_zaznam, either flat
 * or as a Hashtable of per-day lists keyed by short date string. The monthly pass reads a
 * start-date parameter. For each working record whose code allows generated breaks, it calls
 * pridejPrestavkyDoZaznamu, which recursively places a break every interval, reuses breaks already
 * present, and accumulates break minutes in the original record's pr. Generated breaks carry g = 1
 * so odstranGenerovanePrestavky can strip them, and absences built from attendance rows carry g =
 * 2. zaznamToSpan turns a record into a duration by its zp mode and is used throughout.
 */
using AlriDor.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        /// <summary>
        /// Runs the five-argument zaznamToSpan overload on each record that OmezitPlanZamce yields
        /// for d_od–d_do with the break codes, then returns the same list instance so the call can
        /// be chained.
        /// </summary>
        private static List<dch_zaznam> pridejUvazek(this List<dch_zaznam> list, DateTime d_od, DateTime d_do, List<dch_kod> dchKody, List<StrPracPomValues> pom_zal_values, ParDoch model)
        {
            foreach(dch_zaznam z in OmezitPlanZamce(list, d_od, d_do, dchKody.FindAll(d => d.prestavka)))
            {
                zaznamToSpan(z, dchKody, pom_zal_values, list, model);
            }
            
            return list;
        }

        /// <summary>
        /// Hashtable form of the monthly pass: flattens the day lists, runs the list overload, then
        /// replaces the caller's planSmen with a table rebuilt from the break and work-plan codes.
        /// </summary>
        private static void pridejPrestavkyDoMesice(ref Hashtable planSmen, ParDoch model, decimal os_cislo, Int16 cislo_pom, List<dch_kod> dchKodyGenPr, List<dch_kod> dchKodyBreak, List<dch_kod> dchKodyWorkPlan, Boolean nadstavDelkuSmeny)
        {
            List<dch_zaznam> list = SmenaHashToList(planSmen);
            pridejPrestavkyDoMesice(ref list, model, os_cislo, cislo_pom, dchKodyGenPr, dchKodyBreak, dchKodyWorkPlan, nadstavDelkuSmeny);
            planSmen = SmenaListToHash(list, dchKodyBreak, dchKodyWorkPlan);
        }

        private static void pridejPrestavkyDoMesice(ref List<dch_zaznam> list, ParDoch model, decimal os_cislo, Int16 cislo_pom, List<dch_kod> dchKodyGenPr, List<dch_kod> dchKodyBreak, List<dch_kod> dchKodyWorkPlan, Boolean nadstavDelkuSmeny = false)
        {
            DateTime dat;
            // Nothing is generated unless the parameter plan_smen_gen_prest parses as a date, and
            // records dated before that date are left untouched.
            if (DateTime.TryParse(Parametry.ParametrCti("plan_smen_gen_prest"), out dat))
            {
                // Sorting by start places breaks in time order. FindAll iterates a snapshot, so
                // breaks added to list inside the loop are not visited themselves.
                list = list.OrderBy(x => x.hod_od).ToList();
                foreach(dch_zaznam zaznam in list.FindAll(x => (x.zp == "i" || x.zp == "h") && dchKodyGenPr.Exists(y => y.kod == x.kod)))
                {
                    if (dat <= zaznam.hod_od.Value.Date)
                    {
                        pridejPrestavkyDoZaznamu(zaznam, ref list, model, os_cislo, cislo_pom, dchKodyGenPr, dchKodyBreak, nadstavDelkuSmeny, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Places breaks into one working record and adds them to den. Each recursive call with
        /// iterace + 1 handles the next break until the remaining span fits in one interval. The
        /// first break uses Interval1/Delka1, later ones Interval/Delka.
        /// </summary>
        public static void pridejPrestavkyDoZaznamu(dch_zaznam zaznam, ref List<dch_zaznam> den, ParDoch model, decimal os_cislo, Int16 cislo_pom, List<dch_kod> dchKodyGenPr, List<dch_kod> dchKodyBreak, Boolean nadstavDelkuSmeny, Int16 opravSmenu = 0, dch_kod prestavka = null, Int32 iterace = 1, dch_kod work = null)
        {
            var datum = zaznam.hod_od.Value.Date.PrvniDen();
            // Without a passed model, the model is resolved for the first day of the record's
            // month. A zero interval or a zero length disables generation entirely.
            model = model ?? _getModel(datum, _getModelPd(datum, os_cislo, cislo_pom));
            if (model.Prestavka.Interval == 0 || model.Prestavka.Delka == 0) { return; }
            // zaznam becomes a private cursor whose hod_od walks forward without touching den.
            // zaznam_orig keeps the guid used to find the real record in den.
            zaznam = (dch_zaznam)zaznam.Clone();
            dch_zaznam zaznam_orig = (dch_zaznam)zaznam.Clone();
            if (work == null)
            {
                // Only codes flagged prestavka in dchKodyGenPr may receive breaks. pl is then set
                // from whether that code carries ident 11, and the break code must agree with the
                // record on both zp and ident 11.
                work = dchKodyGenPr.FirstOrDefault(x => x.kod == zaznam.kod && x.prestavka == true);
                if (work == null) { return; }
            }
            zaznam.pl = (Int16)(work.idents.Contains(11) ? 1 : 0);
            Int32 interval = model.Prestavka.Interval;
            // A zero Interval1 or Delka1 falls back to Interval or Delka, so the first break then
            // follows the general rule.
            Int32 interval1 = model.Prestavka.Interval1 == 0 ? interval : model.Prestavka.Interval1;
            Int32 delka = model.Prestavka.Delka;
            Int32 delka1 = model.Prestavka.Delka1 == 0 ? delka : model.Prestavka.Delka1;
            if (prestavka == null)
            {
                prestavka = dchKodyBreak.FirstOrDefault(x => x.zpusob == zaznam.zp && (x.idents.Contains(11) ? zaznam.pl == 1 : zaznam.pl == 0));
                if (prestavka == null) { return; }
            }
            // The match is checked again because prestavka may arrive already set on recursive
            // calls.
            if (prestavka != null && prestavka.zpusob == zaznam.zp && (prestavka.idents.Contains(11) ? zaznam.pl == 1 : zaznam.pl == 0))
            {
                if (zaznamToSpan(zaznam).TotalMinutes > (iterace == 1 ? interval1 : interval))
                {
                    // přidání přestávek na začátek mimosměny nebo směny
                    if (zaznam.zp == "h")
                    {
                        zaznam.zp = "i";
                        zaznam.hod_od = zaznam.hod_od.Value.Date.AddMinutes(model.Zac_smeny);
                        zaznam.hod_do = zaznam.hod_od.Value.AddHours(zaznam.hod).AddMinutes(zaznam.min);
                        
                        DateTime d_od = zaznam.hod_od.Value;
                        List<dch_zaznam> breaks = den.FindAll(x => x.zp == "h" && dchKodyBreak.Exists(y => y.kod == x.kod));
                        while (zaznamToSpan(zaznam).TotalMinutes > (iterace == 1 ? interval1 : interval))
                        {
                            dch_zaznam pr = null;
                            if (breaks.Count >= (iterace))
                            {
                                // An existing h break at position iterace - 1 is counted in place
                                // of a new one.
                                pr = breaks[iterace -1];
                            }
                            if (pr == null)
                            {
                                dch_zaznam break_new = new dch_zaznam(prestavka, zaznam.hod_od.Value.AddMinutes(iterace == 1 ? interval1 : interval), iterace == 1 ? delka1 : delka);
                                break_new.g = 1;
                                den.Add(break_new);
                                // The cursor advances by the interval alone, not by the break
                                // length.
                                zaznam.hod_od = zaznam.hod_od.Value.AddMinutes(iterace == 1 ? interval1 : interval);
                            }
                            else
                            {
                                zaznam.hod_od = zaznam.hod_od.Value.AddMinutes(iterace == 1 ? interval1 : interval);
                            }
                            iterace++;
                        }

                        return;
                    }

                    if (zaznam.zp == "i")
                    {
                        Boolean prOdPocSmeny = false;
                        // Takes the earliest matching i break that starts within one interval of
                        // the cursor, so an existing break is reused instead of duplicated.
                        dch_zaznam prOd = den
                            .FindAll(x =>
                            x.zp == "i" && dchKodyBreak.Exists(y => y.kod == x.kod && (y.idents.Contains(11) ? zaznam.pl == 1 : zaznam.pl == 0)) && x.hod_od >= zaznam.hod_od && x.hod_od <= zaznam.hod_od.Value.AddMinutes((iterace == 1 ? interval1 : interval))
                            )
                            .OrderBy(x => x.hod_od)
                            .FirstOrDefault();
                        if (prOd == null)
                        {
                            dch_zaznam break_new = new dch_zaznam(prestavka, zaznam.hod_od.Value.AddMinutes(iterace == 1 ? interval1 : interval), iterace == 1 ? delka1 : delka);
                            break_new.g = 1;
                            // With nadstavDelkuSmeny the shift may grow, so only a break starting
                            // after the shift end is rejected; otherwise the break must end before
                            // the shift does. A rejected break ends the recursion, and with
                            // opravSmenu > 0 the shift is cut back to where that break would
                            // start.
                            if (nadstavDelkuSmeny ? break_new.hod_od > zaznam.hod_do : break_new.hod_do >= zaznam.hod_do)
                            {
                                // nedá se nadstavit prestavka na pocatek smeny - break
                                if (!nadstavDelkuSmeny) { if (opravSmenu > 0) { zaznam.hod_do = break_new.hod_od; } }
                                prOdPocSmeny = true;
                            }
                            else
                            {
                                // Example without extension: for 06:00–14:30 with interval1 240
                                // and delka1 30, the break 10:00–10:30 is added, the cursor moves
                                // to 10:30 and pr becomes 30. The next call sees 240 minutes left
                                // and stops. With extension, the end also moves by the break
                                // length, so 14:00 becomes 14:30.
                                den.Add(break_new);
                                if (nadstavDelkuSmeny) { zaznam.hod_do = zaznam.hod_do.Value.AddMinutes(iterace == 1 ? delka1 : delka); }
                                zaznam.hod_od = break_new.hod_do;
                                // pr is reset on the first iteration so a repeated run does not
                                // add onto an earlier total.
                                if (iterace == 1)
                                {
                                    den.FindAll(x => x.guid == zaznam_orig.guid).FirstOrDefault().pr = 0;
                                }
                                den.FindAll(x => x.guid == zaznam_orig.guid).FirstOrDefault().pr += (Int16)(iterace == 1 ? delka1 : delka);
                            }
                        }
                        else
                        {
                            // A reused break moves the cursor to its end, and its actual length is
                            // added to pr.
                            zaznam.hod_od = prOd.hod_do;
                            if (iterace == 1)
                            {
                                den.FindAll(x => x.guid == zaznam_orig.guid).FirstOrDefault().pr = 0;
                            }
                            den.FindAll(x => x.guid == zaznam_orig.guid).FirstOrDefault().pr += (Int16)zaznamToSpan(prOd).TotalMinutes;
                        }
                        // Copies the cursor's end back to the record in den, which is how
                        // extension or truncation reaches the plan.
                        den.FindAll(x => x.guid == zaznam_orig.guid).FirstOrDefault().hod_do = zaznam.hod_do;
                        if (!prOdPocSmeny)
                        {
                            pridejPrestavkyDoZaznamu(zaznam, ref den, model, os_cislo, cislo_pom, dchKodyGenPr, dchKodyBreak, nadstavDelkuSmeny, opravSmenu, prestavka, iterace + 1, work);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears pr on every record and deletes the generated breaks (g = 1), while absences with
        /// g = 2 stay. Mutates and returns the same list.
        /// </summary>
        public static List<dch_zaznam> odstranGenerovanePrestavky(List<dch_zaznam> list)
        {
            list.ForEach(x => x.pr = 0);
            list.RemoveAll(x => x.g == 1);

            return list;
        }

        /// <summary>
        /// Recomputes pr for every day list in the month table.
        /// </summary>
        private static void vypoctiDelkuPrestavekVIntervalechVMesici(Hashtable mesic, List<dch_kod> dchKodyWork, List<dch_kod> dchKodyBreak)
        {
            foreach (String key in mesic.Keys)
            {
                vypoctiDelkuPrestavekVIntervalechVeDni((List<dch_zaznam>)mesic[key], dchKodyWork, dchKodyBreak);
            }
        }

        /// <summary>
        /// For each i work record, pr becomes the total minutes of i break records that start
        /// within the work record (both ends inclusive), whose pr is null, and whose code agrees
        /// with the work record on ident 11. The double sum is cast to Int16.
        /// </summary>
        private static void vypoctiDelkuPrestavekVIntervalechVeDni(List<dch_zaznam> den, List<dch_kod> dchKodyWork, List<dch_kod> dchKodyBreak)
        {
            foreach(dch_zaznam worki in den.FindAll(x => x.zp == "i" && dchKodyWork.Exists(y => y.kod == x.kod)))
            {
                dch_kod work_kod = dchKodyWork.First(x => x.kod == worki.kod);
                List<dch_zaznam> breaki = den.FindAll(x => x.zp == "i" && x.hod_od >= worki.hod_od && x.hod_od <= worki.hod_do && x.pr == null && dchKodyBreak.Exists(y => y.kod == x.kod && (y.idents.Contains(11) ? worki.pl == 1 : worki.pl == 0)));
                worki.pr = (Int16)breaki.Sum(a => zaznamToSpan(a).TotalMinutes);
            }
        }

        private static void pridejAbsenceZPozadavkuDoMesice(ref List<dch_zaznam> planSmen, decimal os_cislo, Int16 cislo_pom, Dch_Casy dch_Casy, DateTime datum_od, DateTime datum_do, List<dch_kod> dchKodyAll, ParDoch model)
        {
            // datum_od is raised to the ps_genAbsenceZPozadavku date, or to a fixed early default
            // when that parameter does not parse. An empty range adds nothing.
            DateTime genAbsenceZPozadavku = Parametry.ParametrCti("ps_genAbsenceZPozadavku").TryParse<Nullable<DateTime>>() ?? new DateTime(2000, 1, 1);
            datum_od = datum_od > genAbsenceZPozadavku ? datum_od : genAbsenceZPozadavku;
            if (datum_od > datum_do) { return; }

            List <Dch_Casy.Str_Dch_Casy> sumace = dch_Casy.ReturnedData.FindAll(x => x.Os_cislo == os_cislo && x.Cislo_pom == cislo_pom && x.Cas.Date >= datum_od && x.Cas.Date <= datum_do);

            Int32 index = 0;
            foreach (Dch_Casy.Str_Dch_Casy sumac in sumace)
            {
                // Each row is passed along with the next filtered row, or null for the last one,
                // so DchCasyToZaznam can use it as the end of an open absence. Accepted records
                // are marked g = 2.
                dch_zaznam zaznam = DchCasyToZaznam(sumac, sumace.Count <= (index + 1) ? null : (Nullable<Dch_Casy.Str_Dch_Casy>)sumace[index + 1], dchKodyAll, model);
                if (zaznam != null) { zaznam.g = 2; planSmen.Add(zaznam); }
                index++;
            }
        }

        /// <summary>
        /// Creates the table on first use and appends the record under its day's ToShortDateString
        /// key, which follows the current culture's format.
        /// </summary>
        private static void addDchZaznamToHashMesic(ref Hashtable ret, dch_zaznam zaznam)
        {
            ret = ret ?? new Hashtable();

            var key = zaznam.hod_od.Value.Date.ToShortDateString();
            if (ret.ContainsKey(key))
            {
                ((List<dch_zaznam>)ret[key]).Add(zaznam);
            }
            else
            {
                List<dch_zaznam> list = new List<dch_zaznam>();
                list.Add(zaznam);
                ret.Add(key, list);
            }
        }

        /// <summary>
        /// Returns null for unknown codes and for codes carrying ident 3. Otherwise it builds a
        /// record from the code, a start time and a length in minutes.
        /// </summary>
        private static dch_zaznam DchCasyToZaznam(Dch_Casy.Str_Dch_Casy sumace, Nullable<Dch_Casy.Str_Dch_Casy> sumace_end, List<dch_kod> dchKody, ParDoch model)
        {
            dch_zaznam zaznam = null;

            dch_kod d = dchKody.FirstOrDefault(x => x.kod == sumace.Kod);
            double sekund = 0;
            if (d != null)
            {
                if (!dchKody.Where(x => x.idents.Contains(3)).Select(x => x.kod).ToList().Contains((Int16)sumace.Kod))
                {
                    DateTime cas_od;
                    // výjmou z docházky
                    if (!String.IsNullOrEmpty(sumace.Doba))
                    {
                        // With Doba filled, the length is DobaHod * 60 + DobaMin, or the time of
                        // day of Cas when both are null, so sekund holds minutes; for example, 2
                        // and 15 give 135. Codes in mode i start Zac_smeny minutes after Cas.
                        cas_od = sumace.Cas;
                        if (d.zpusob == "i") { cas_od = cas_od.AddMinutes(model.Zac_smeny); }
                        var hod = sumace.DobaHod == null && sumace.DobaMin == null ? sumace.Cas.Hour : sumace.DobaHod.Value;
                        var min = sumace.DobaHod == null && sumace.DobaMin == null ? sumace.Cas.Minute : sumace.DobaMin.Value;
                        sekund = hod * 60 + min;
                    }
                    else
                    {
                        // Without Doba, the start is one second before Cas. The length runs to the
                        // next row only if that row has the same person, the same employment and
                        // code 3; otherwise it stays 0.
                        cas_od = sumace.Cas.AddSeconds(-1);
                        // pokud je konec zaznamu evidence volna, je nutne zmensit cas konce absence k zamezi overlap casu, overlap mos nemusi byt, ale nehlidame
                        DateTime? sumace_end_datetime = sumace_end?.Os_cislo == sumace.Os_cislo && sumace_end?.Cislo_pom == sumace.Cislo_pom && sumace_end?.Kod == 3 ? sumace_end?.Cas : null;

                        if (sumace_end_datetime != null)
                        {
                            sekund = ((DateTime)sumace_end_datetime).Subtract(cas_od).TotalMinutes;
                        }
                    }
                    zaznam = new dch_zaznam(d, cas_od, sekund);
                }
            }

            return zaznam;
        }

        /// <summary>
        /// uv, when set, overrides the mode and is read as minutes. Modes h and c use hod:min,
        /// while c and p give zero when both parts are zero. Any unlisted mode, or an i record
        /// missing either end, gives a zero span.
        /// </summary>
        public static TimeSpan zaznamToSpan(dch_zaznam zaznam)
        {
            TimeSpan ts = new TimeSpan();
            if (zaznam.uv != null)
            {
                // ostatní pl
                return TimeSpan.FromMinutes((Int32)zaznam.uv);
            }
            switch (zaznam.zp)
            {
                case "h":
                    return new TimeSpan((Int32)zaznam.hod, (Int32)zaznam.min, 0);
                case "i":
                    if (zaznam.hod_od != null && zaznam.hod_do != null)
                    {
                        // Both ends are converted to UTC first, so the difference follows any
                        // change in local offset between them.
                        return ((DateTime)zaznam.hod_do).ToUniversalTime().Subtract(((DateTime)zaznam.hod_od).ToUniversalTime());
                    }
                    break;
                case "c":
                    if (zaznam.hod != 0 || zaznam.min != 0)
                    {
                        ts = new TimeSpan((Int32)zaznam.hod, (Int32)zaznam.min, 0);
                    }
                    return ts;
                case "p":
                    if (zaznam.hod != 0 || zaznam.min != 0)
                    {
                        // poměrná pl je jen jeden záznam na comp, mzda se pocita a pak se pulci
                        ts = new TimeSpan((Int32)zaznam.hod, (Int32)zaznam.min, 0);
                        // Halves the stored time, for example 7:30 gives 3:45.
                        ts = new TimeSpan(ts.Ticks / 2);
                    }
                    return ts;
            }
            return ts;
        }
    }
}
