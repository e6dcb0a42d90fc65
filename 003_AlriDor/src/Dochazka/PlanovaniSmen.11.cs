/*
 * Calculates time spans for attendance planning and defines the data types used to plan shifts.
 * Two extension methods work on Itenso.TimePeriod collections: one merges overlapping periods, and
 * one cuts periods at every boundary. The zaznamToSpan overloads compute the length of a
 * dch_zaznam from its mode zp ("h", "i", "c" or "p"). The calendar-aware overload also gets the
 * shift window from ToTimeSpan and writes the minutes into the record's uv. The nested classes
 * hold code definitions, person/employment keys and plan rows (PlanSmen) with per-day values, and
 * PlanSmen can serialize its day records to JSON. Helpers at the end turn colour names into
 * System.Drawing.Color and error numbers into localized texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Obecne;
using AlriDor.Extensions;
using Newtonsoft.Json;
using System.Drawing;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        #region extension Datasource objects
        /// <summary>
        /// Merges periods with a sweep line: each non-empty period adds +1 at its start and -1 at
        /// its end, and a merged range is emitted each time the coverage falls back to zero.
        /// Example: [8:00,10:00], [9:00,11:00] and [13:00,14:00] give [8:00,11:00] and
        /// [13:00,14:00]. Touching periods such as [8:00,10:00] and [10:00,12:00] become one range,
        /// [8:00,12:00], because of the sort order below.
        /// </summary>
        public static TimePeriodCollection Sjednoceni(this ITimePeriodCollection timePeriods)
        {
            //... sjednocení překrývajících se intervalů do jednoho.
            TimePeriodCollection result = new TimePeriodCollection();
            // Null or empty input returns an empty collection rather than throwing.
            if (timePeriods == null || timePeriods.Count == 0)
            {
                return result;
            }

            List<(DateTime bod, int typ)> events = new List<(DateTime bod, int typ)>();
            foreach (var ip in timePeriods)
            {
                // Zero-length and inverted periods add no events, so they never appear in the
                // result.
                if (ip.Start < ip.End)
                {
                    events.Add((ip.Start, 1));
                    events.Add((ip.End, -1));
                }
            }

            // Every period was degenerate, so there is nothing to merge.
            if (events.Count == 0)
            {
                return result;
            }

            // Sorts by time, and at equal times b.typ.CompareTo(a.typ) puts starts (1) before ends
            // (-1). Coverage therefore never drops to zero at a shared boundary, so touching
            // periods join. If ends came first, [8,10] and [10,12] would come out as two ranges.
            events.Sort((a, b) =>
            {
                int cmp = a.bod.CompareTo(b.bod);
                if (cmp != 0)
                {
                    return cmp;
                }
                // typ: start (1) dříve ukončení (-1) – při shodných časech
                return b.typ.CompareTo(a.typ);
            });

            // pokryti counts how many input periods cover the current instant.
            int pokryti = 0;
            DateTime? krokStart = null;
            foreach (var u in events)
            {
                int pred = pokryti;
                pokryti += u.typ;
                // Coverage rising from 0 to 1 opens a merged range at this instant.
                if (pred == 0 && pokryti == 1)
                {
                    krokStart = u.bod;
                }
                else if (pred == 1 && pokryti == 0 && krokStart.HasValue)
                {
                    // Coverage falling from 1 to 0 closes the open range; krokStart is cleared so
                    // the next 0→1 step starts a new range.
                    result.Add(new TimeRange(krokStart.Value, u.bod));
                    krokStart = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Rozloží daná období na menší intervaly podle všech jejich začátků a konců.
        /// </summary>
        public static TimePeriodCollection RozpadNaMikrointervaly(this ITimePeriodCollection timePeriods)
        {
            // Splits the periods at every distinct start and end into consecutive pieces. Example:
            // [8,12] and [10,14] give the points 8, 10, 12, 14 and the pieces [8,10], [10,12],
            // [12,14].
            TimePeriodCollection result = new TimePeriodCollection();
            // Holds the distinct boundary instants in ascending order.
            List<DateTime> list;
            
            //... převzetí dat do bodového souboru
            list = timePeriods.Select(p => p.Start)
                        .Union(timePeriods.Select(p => p.End))
                        .Distinct()
                        .OrderBy(x => x).ToList();

            //... přičlenění středních intervalů
            if (timePeriods.HasGaps())
            {
                // With gaps, a point opens a piece only while some period returned by
                // IntersectionPeriods(x) ends later than x, so the gaps are not covered. Example:
                // [8,10] and [12,14]. At 10 the piece [8,10] closes, and because the latest end
                // there is 10, nothing opens. At 12 a piece opens, so the gap [10,12] is never
                // emitted.
                TimeRange iP = null;
                foreach (DateTime x in list)
                {
                    if (iP == null)
                    {
                        if (timePeriods.IntersectionPeriods(x).End > x)
                        {
                            iP = new TimeRange(x);
                        }
                    }
                    else
                    {
                        // Closes the current piece at x, and then reopens at x unless every period
                        // touching x ends exactly there.
                        iP.End = x;
                        result.Add(iP);
                        iP = timePeriods.IntersectionPeriods(x).End == x ? null : new TimeRange(x);
                    }
                }
            }
            else
            {
                // Without gaps, every pair of neighbouring points becomes a piece.
                TimeRange iP = null;
                foreach (DateTime x in list)
                {
                    if (iP == null)
                    {
                        iP = new TimeRange(x);
                    }
                    else
                    {
                        iP.End = x;
                        result.Add(iP);
                        // The piece opened at the last point is never added, so n points give n-1
                        // pieces.
                        iP = new TimeRange(x);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Vrací délku záznamu jako časový interval
        /// </summary>
        /// <param name="den">List záznamů v rámci právě ukládaného dne</param>
        /// <param name="model">Kontrola omezení dané kódem</param>
        public static TimeSpan zaznamToSpan(dch_zaznam zaznam, List<dch_kod> dchKody, List<StrPracPomValues> pom_zal_values, List<dch_zaznam> den, ParDoch model = null)
        {
            // If the record already has uv and a start, this returns the single-argument
            // zaznamToSpan result. The calendar is not read and uv is not recalculated.
            if (zaznam.uv!=null && zaznam.HasStart)//pokud je v záznamu uv
            {
                return zaznamToSpan(zaznam);
            }
            // result stays zero for unknown zp values and for intervals without ends. zakZaznam
            // holds the shift length from the calendar, and uvazek_od/uvazek_do hold the shift
            // window when the calendar gives a start.
            TimeSpan result = new TimeSpan();
            TimeSpan zakZaznam = new TimeSpan();
            DateTime? uvazek_od = null, uvazek_do = null;

            // The record counts as a contract code when its code definition has an ident between
            // 500 and 582 inclusive; idents never contains 0.
            bool jeZak = dchKody.Exists(y => y.kod == zaznam.kod && y.idents.Any(i=> i>=500 && i<= 582));
            // These modes need the calendar shift, so hod_od must have a value here, or .Value
            // throws InvalidOperationException. Mode "h" reads the calendar only for contract
            // codes or when a model is passed.
            if (jeZak || zaznam.zp == "c" || zaznam.zp == "p" || (model!=null && zaznam.zp == "h"))
            {//je zakázka
                AlriDor.Funkce.StrDelkySmen str = _getUvazekZKalendaru(zaznam.hod_od.Value, pom_zal_values);
                // If the calendar returns no entry, ?. skips ToTimeSpan, zakZaznam stays zero and
                // both window bounds stay null.
                zakZaznam = (str?.ToTimeSpan(den, out uvazek_od, out uvazek_do)).GetValueOrDefault();
                // zakZaznam.Ticks > 0 implies str was not null. On a holiday, the shift length is
                // set to zero when the employment valid on that date has typ_kal 1, 2 or 6.
                if (jeZak && zakZaznam.Ticks>0 && str.Svatek) 
                {// svátek u vybraných typů kalendáře – úvazek se nezapočítává
                    var prac_po = getPracPomValuesByDate(pom_zal_values, zaznam.hod_od.Value);
                    if (new short[3] { 1, 2, 6 }.Contains(prac_po.typ_kal)) { zakZaznam = default; } 
                }    
            }
            switch (zaznam.zp)
            {
                // Mode "h" is a plain duration from hod and min, capped at the shift length for
                // contract codes, and uv gets the minutes. Example: 9 h 30 recorded with an 8 h
                // shift gives 8 h and uv = 480.
                case "h":
                    TimeSpan zakSpan = new TimeSpan(zaznam.hod, zaznam.min, 0);
                    result = zakSpan;
                    if (jeZak && zakSpan > zakZaznam) result = zakZaznam;
                    zaznam.uv = (int)result.TotalMinutes;
                    break;
                case "i":
                    // For contract intervals with a known shift window, only the overlap of the
                    // record and the window counts. Example: a record from 6:00 to 15:00 and a
                    // window from 7:00 to 15:30 give 8 h. This branch reads hod_do.Value without a
                    // check, and no overlap leaves result and uv at zero.
                    if (jeZak)
                    {
                        if (zaznam.hod_od.HasValue && uvazek_do.HasValue && uvazek_od.HasValue)
                        {
                            AlriDor.Funkce.F_DateTime.PrunikCasovychIntervalu(zaznam.hod_od.Value, zaznam.hod_do.Value, uvazek_od.Value, uvazek_do.Value, out DateTime zakOd, out DateTime zakDo);
                            // Both ends are converted to UTC before subtracting, so a
                            // daylight-saving change inside the interval does not add or lose an
                            // hour.
                            if(zakOd < zakDo) result = zakDo.ToUniversalTime().Subtract(zakOd.ToUniversalTime());
                            zaznam.uv = (int)result.TotalMinutes;
                        }
                        else if(zaznam.hod_od.HasValue && zaznam.hod_do.HasValue)
                        {
                            // Without a shift window, the raw length is capped at the shift
                            // length. If the calendar gave no length, zakZaznam is zero, so both
                            // result and uv become zero.
                            result = zaznam.hod_do.Value.ToUniversalTime().Subtract(zaznam.hod_od.Value.ToUniversalTime());
                            if (result > zakZaznam) result = zakZaznam;
                            zaznam.uv = (int)result.TotalMinutes;
                        }
                    }
                    else if (zaznam.hod_od.HasValue && zaznam.hod_do.HasValue)
                    {
                        // For codes that are not contract codes, the returned span includes the
                        // break, but uv subtracts pr. Example: 6:00 to 14:30 with pr = 30 returns
                        // 8 h 30 and sets uv = 480.
                        result = zaznam.hod_do.Value.ToUniversalTime().Subtract(zaznam.hod_od.Value.ToUniversalTime());
                        zaznam.uv = (int)result.TotalMinutes - zaznam.pr;
                    }
                    break;
                case "c":
                    // A whole day counts as the full shift length, or zero when the calendar gave
                    // none.
                    result = zakZaznam;
                    zaznam.uv = (int)zakZaznam.TotalMinutes;
                    break;
                case "p":
                    // A half day is half the shift in ticks. Example: an 8 h shift gives 4 h and
                    // uv = 240.
                    result = new TimeSpan(zakZaznam.Ticks / 2);
                    zaznam.uv = (int)result.TotalMinutes;

                    break;
            }
            if (model != null)
            {
                // Runs only with a model. It passes the shift start (which may be null) and the
                // employment values for the date from hod_od.Value.PrvniDen(), so hod_od must be
                // set here as well.
                zaznam.SetUpInterval(model, uvazek_od, getPracPomValuesByDate(pom_zal_values, zaznam.hod_od.Value.PrvniDen()));
            }
            return result;
        }



        /// <summary>
        /// Converts the calendar's decimal length Delka into a TimeSpan and, when a start is known,
        /// builds the shift window. Example: Zacatek = 420 with an 8 h length gives 7:00 to 15:00
        /// on Datum; 30 break minutes in the day's intervals move the end to 15:30. It returns
        /// null, and both windows stay null, when Delka has no value.
        /// </summary>
        public static TimeSpan? ToTimeSpan(this AlriDor.Funkce.StrDelkySmen str, List<dch_zaznam> den, out DateTime? uvazek_od, out DateTime? uvazek_do)
        {
            TimeSpan? result = null;
            uvazek_od = null;
            uvazek_do = null;
            // Locals are used because a lambda cannot capture out parameters, and the FindAll
            // predicate below needs the window; they are copied into the outs at the end.
            DateTime? u_od = uvazek_od, u_do = uvazek_do;
            if (str.Delka.HasValue)
            {//interval zakázky
                int h = 0, m = 0;
                AlriDor.Funkce.F_DateTime.DobaDecNaHodMin((decimal)str.Delka, ref h, ref m);
                result = new TimeSpan(h, m, 0);
                // A null start and -1 both mean no start, so the length is returned without a
                // window.
                if (str.Zacatek!=null && str.Zacatek != -1)
                {
                    u_od = str.Datum.Date.AddMinutes(str.Zacatek.Value);
                    u_do = u_od + result;

                    if (den != null)
                    {
                        // Sums pr of the "i" records that strictly overlap the window. Records
                        // that only touch it at an edge are not counted, and the test uses the
                        // window before it is extended.
                        int minutyPrestavek = den.FindAll(x => {
                            if (x.zp == "i" && (x.hod_od < u_do && x.hod_do > u_od))
                            {
                                return (x.pr > 0);
                            }
                            return false;
                        }).Sum(x => x.pr);
                        // The window is extended once by the total break minutes; a record reached
                        // only by the extension does not add more.
                        u_do = u_do?.AddMinutes(minutyPrestavek);
                    }
                }
            }
            uvazek_od = u_od;
            uvazek_do = u_do;
            return result;
        }

        /// <summary>
        /// Computes the length from a shift length supplied by the caller. Unlike the
        /// calendar-aware overload, it never writes uv, and it ignores breaks and contract caps.
        /// </summary>
        public static TimeSpan zaznamToSpan(dch_zaznam zaznam, TimeSpan uvazek)
        {
            TimeSpan result = new TimeSpan();
            switch (zaznam.zp)
            {
                case "h"://Doba výkonu
                    return new TimeSpan(zaznam.hod, zaznam.min, 0);
                case "i"://interval
                    if (zaznam.hod_od.HasValue && zaznam.hod_do.HasValue)
                    {
                        return zaznam.hod_do.Value.ToUniversalTime().Subtract(zaznam.hod_od.Value.ToUniversalTime());
                    }
                    // An "i" record missing either end falls through and returns zero, as do
                    // unknown zp values.
                    break;
                case "c"://celý den
                    return uvazek;
                case "p"://půlden
                    return new TimeSpan(uvazek.Ticks / 2);
            }
            return result;
        }

        #endregion

        #region Zdroje statického typu
        public class dch_kod
        {
            public short kod { get; set; }
            public short? mzd_kod { get; set; }
            public string zkratka { get; set; }
            public string zpusob { get; set; }
            public short ident { get; set; }
            public short? ident2 { get; set; }
            public short? ident3 { get; set; }
            /// <summary>
            /// Builds a new set from ident, ident2 and ident3 on each read, dropping nulls and
            /// zeros. Example: ident = 500, ident2 = 0 and ident3 = null give {500}. The contract
            /// check in zaznamToSpan tests this set.
            /// </summary>
            public HashSet<short> idents { get { var list = new List<short>() { ident }; if (ident2 != null) { list.Add((short)ident2); }  if (ident3 != null) { list.Add((short)ident3); } list.RemoveAll(x => x==0); return new HashSet<short>(list); } }
            public short poradi { get; set; }
            public bool plan { get; set; }
            public string back_color { get; set; }
            public string fore_color { get; set; }
            public string nazev { get; set; }
            public bool prestavka { get; set; }
        }

        /// <summary>
        /// Holds one row of employee and employment data with a validity period and calendar
        /// settings.
        /// </summary>
        private class _itemTypKal
        {
            public string jmeno { get; set; }
            public string prijmeni { get; set; }
            public string source { get; set; }
            public decimal os_cislo { get; set; }
            public short cislo_pom { get; set; }
            public DateTime? platnost_od { get; set; }
            public DateTime? platnost_do { get; set; }
            public DateTime? datum_nastupu { get; set; }
            public DateTime? datum_ukonc { get; set; }
            /// <summary>
            /// A missing validity bound becomes DateTime.MinValue or DateTime.MaxValue, so open
            /// periods can be intersected like closed ones. Setting the property writes both
            /// bounds.
            /// </summary>
            public TimeRange i { get => new TimeRange(platnost_od.HasValue ? platnost_od.Value : DateTime.MinValue, platnost_do.HasValue ? platnost_do.Value : DateTime.MaxValue); set { platnost_od = value.Start; platnost_do = value.End; } }
            public short? typ_kal { get; set; }
            public short? smena { get; set; }
            public short? homeof_typ_kal { get; set; }
            public int? homeof_smena { get; set; }
            public string model_pd { get; set; }
            public decimal? hod_uvazek { get; set; }
            public decimal? zak_uvazek { get; set; }
        }

        /// <summary>
        /// Groups the attendance records of one person and employment with name and calendar text;
        /// its members are visible only inside the assembly.
        /// </summary>
        public class kalendarZamItem
        {
            internal List<dch_zaznam> dch_Zaznamy { get; set; }
            internal decimal os_cislo { get; set; }
            internal short cislo_pom { get; set; }
            internal string prijmeni { get; set; }
            internal string jmeno { get; set; }
            internal string kalendar { get; set; }
        }
        
        /// <summary>
        /// Identifies a person by os_c together with an employment number c_p. It orders by os_c
        /// first and then by c_p, and it is equal only when both parts match.
        /// </summary>
        public class os_c_key :IEquatable<os_c_key>,IComparable<os_c_key>, System.Collections.Generic.IEqualityComparer<os_c_key>
        {
            public os_c_key()
            {
                os_c = Decimal.Zero;
                c_p = 0;
            }
            public os_c_key(decimal os_cislo, short cislo_pom)
            {
                os_c = os_cislo;
                c_p = cislo_pom;
            }
            /// <summary>
            /// Parses a key split on '_', with the personal number first and the employment number
            /// second. Example: "1234_2" gives os_c = 1234 and c_p = 2. The string must contain at
            /// least two numeric parts.
            /// </summary>
            public os_c_key(string key)
            {
                var data = key.SplitToList<decimal>('_');
                os_c = data[0];
                c_p = Convert.ToInt16(data[1]);
            }
            public decimal os_c{ get; set; }
            public short c_p { get; set; }

            public int CompareTo(os_c_key other)
            {
                if (os_c.Equals(other.os_c))
                {
                    return c_p.CompareTo(other.c_p);
                }
                else
                {
                    return os_c.CompareTo(other.os_c);
                }
            }

            public bool Equals(os_c_key other)
            {
                if (os_c.Equals(other.os_c))
                {
                    return c_p.Equals(other.c_p);
                }
                return false;
            }

            public bool Equals(os_c_key x, os_c_key y)
            {
                if (x.os_c.Equals(y.os_c))
                {
                    return x.c_p.Equals(y.c_p);
                }
                return false;
            }

            public int GetHashCode(os_c_key obj)
            {
                // Hashes the text "os_c_c_p", so two keys with the same printed values get the
                // same hash, in line with Equals.
                return (obj.os_c.ToString() + "_" + obj.c_p.ToString()).GetHashCode();
            }
        }
        /// <summary>
        /// Provides the same equality, hash and ordering rules as a separate comparer object, for
        /// collections that take an IEqualityComparer or IComparer.
        /// </summary>
        public class os_c_key_EqualityComparer : IEqualityComparer<os_c_key>, IComparer<os_c_key>
        {
            public int Compare(os_c_key x, os_c_key y)
            {
                return x.CompareTo(y);
            }

            public bool Equals(os_c_key x, os_c_key y)
            {
                if (x.os_c.Equals(y.os_c))
                {
                    return x.c_p.Equals(y.c_p);
                }
                return false;
            }

            public int GetHashCode(os_c_key obj)
            {
                return (obj.os_c.ToString() + "_" + obj.c_p.ToString()).GetHashCode();
            }
        }
        /// <summary>
        /// Holds one row of the shift plan for a person and employment: organisation fields, fund
        /// values, the per-day day records in dny_kody and the decimals mes and d1 to d31.
        /// </summary>
        public class PlanSmen : ICloneable
        {
            public int id_podniku
            {
                get; set;
            }

            public decimal os_cislo { get; set; }
            public short cislo_pom
            {
                get; set;
            }
            public int? id_pracmist
            {
                get; set;
            }
            public string hierarchie
            {
                get; set;
            }
            public string cis_pracmist
            {
                get; set;
            }
            public string naz_pracmist
            {
                get; set;
            }
            public string skup_prac
            {
                get; set;
            }
            public string skup_pracujicich { get; set; }
            public string druh_pom_j { get; set; }
            public string druh_pom { get; set; }
            public string jmeno
            {
                get; set;
            }
            public string kmen_str
            {
                get; set;
            }
            public string kmen_str_t { get; set; }
            public string prac_str
            {
                get; set;
            }
            public string prac_str_t { get; set; }
            public int? skup_str
            {
                get; set;
            }
            public string skup_str_t { get; set; }
            public int? divize
            {
                get; set;
            }
            public string divize_t { get; set; }
            public DateTime? nastup
            {
                get; set;
            }
            public DateTime? datum_ukonc
            {
                get; set;
            }

            /// <summary>
            /// Maps day keys to their values. serializujData turns each value that is a
            /// List&lt;dch_zaznam&gt; into JSON in dny_kody_json under the same key.
            /// </summary>
            public Hashtable dny_kody
            {
                get; set;
            }
            public Hashtable dny_kody_json
            {
                get; set;
            }
            public int? konflikty
            {
                get; set;
            }
            public int? legislativa
            {
                get; set;
            }
            public decimal? fond
            {
                get; set;
            }

            public decimal? mesicni_fond
            {
                get; set;
            }
            public decimal? fond_mzdy
            {
                get; set;
            }
            public decimal? plan_fond
            {
                get; set;
            }

            public decimal? fond_mzdyVO
            {
                get; set;
            }
            public decimal? skutecnost
            {
                get; set;
            }
            public decimal? vyrovnani
            {
                get; set;
            }



            public decimal? vyrovnani_fond_mzdy
            {
                get; set;
            }
            public decimal? vyrovnani_plan_fond
            {
                get; set;
            }

            /// <summary>
            /// Null parts count as zero. Example: fond = 160 and mesicni_fond = null give 160.
            /// </summary>
            public decimal? rozdil {
                get
                {
                    return (fond??Decimal.Zero) - (mesicni_fond??Decimal.Zero);
                }
            }

            /// <summary>
            /// Also treats nulls as zero, here subtracting fond_mzdy from fond.
            /// </summary>
            public decimal? rozdil_fond_mzdy
            {
                get
                {
                    return (fond??Decimal.Zero) - (fond_mzdy??Decimal.Zero);
                }
            }

            public bool jeVO
            {
                get; set;
            }
            public DateTime? zacatekVO
            {
                get; set;
            }
            public DateTime? konecVO
            {
                get; set;
            }
            public DateTime? skutecnoctDo
            {
                get; set;
            }
            public DateTime? aktMzdObdobi
            {
                get; set;
            }
            public DateTime? aktDchObdobi
            {
                get; set;
            }
            public DateTime? dataOd
            {
                get; set;
            }
            public DateTime? dataDo
            {
                get; set;
            }
            public DateTime? planOd
            {
                get; set;
            }
            public DateTime? planDo
            {
                get; set;
            }
            public decimal hod_uvazek
            {
                get; set;
            }

            public decimal zak_uvazek { get; set; }

            public decimal? dpp
            {
                get; set;
            }
            public decimal? dpp_hod
            {
                get; set;
            }
            public bool MightBeVisible { get; set; }
            public string proc_error
            {
                get; set;
            }
            public short typ_kal { get; set; }
            public short? smena { get; set; }

            public decimal? planVO { get; set; }
            public decimal? fondVO { get; set; }
            public decimal? skutecnostVO { get; set; }
            public decimal? zbylyFondVO { get; set; }
            public decimal? proplPrescacVO { get; set; }


            /// <summary>
            /// Makes a shallow copy. dny_kody is the same Hashtable instance in both objects, so a
            /// change to a day entry shows in both. Properties not named in the initializer, such
            /// as os_cislo and dny_kody_json, keep their defaults in the copy.
            /// </summary>
            public virtual object Clone()
            {
                return new PlanSmen()
                {
                    cislo_pom = this.cislo_pom,
                    id_pracmist = this.id_pracmist,
                    hierarchie = this.hierarchie,
                    skup_pracujicich = this.skup_pracujicich,
                    druh_pom_j = this.druh_pom_j,
                    jmeno = this.jmeno,
                    kmen_str = this.kmen_str,
                    prac_str = this.prac_str,
                    skup_str = this.skup_str,
                    divize = this.divize,
                    nastup = this.nastup,
                    datum_ukonc = this.datum_ukonc,
                    dny_kody = this.dny_kody,
                    konflikty = this.konflikty,
                    fond = this.fond,
                    mesicni_fond = this.mesicni_fond,
                    fond_mzdy = this.fond_mzdy,
                    fond_mzdyVO = this.fond_mzdyVO,
                    skutecnost = this.skutecnost,
                    vyrovnani = this.vyrovnani,
                    vyrovnani_fond_mzdy = this.vyrovnani_fond_mzdy,
                    jeVO = this.jeVO,
                    zacatekVO = this.zacatekVO,
                    konecVO = this.konecVO,
                    hod_uvazek = this.hod_uvazek,
                    typ_kal = this.typ_kal,
                    planVO = this.planVO,
                    fondVO = this.fondVO,
                    skutecnostVO = this.skutecnostVO,
                    zbylyFondVO = this.zbylyFondVO,
                    proplPrescacVO = this.proplPrescacVO,
                    MightBeVisible = this.MightBeVisible,
                    legislativa = this.legislativa,
                    model_pd = this.model_pd,

                    mes = this.mes,
                    d1 = this.d1, d2 = this.d2, d3 = this.d3, d4 = this.d4, d5 = this.d5, d6 = this.d6, d7 = this.d7,
                    d8 = this.d8, d9 = this.d9, d10 = this.d10, d11 = this.d11, d12 = this.d12, d13 = this.d13, d14 = this.d14,
                    d15 = this.d15, d16 = this.d16, d17 = this.d17, d18 = this.d18, d19 = this.d19, d20 = this.d20, d21 = this.d21,
                    d22 = this.d22, d23 = this.d23, d24 = this.d24, d25 = this.d25, d26 = this.d26, d27 = this.d27, d28 =
                    this.d28, d29 = this.d29, d30 = this.d30, d31 = this.d31
                };
            }

            /// <summary>
            /// For each day whose value is a record list, stores the records sorted by hod_od as
            /// JSON; records without hod_od sort first. Sorting builds a new list, so dny_kody
            /// itself is left unchanged.
            /// </summary>
            public void serializujData()
            {
                if (dny_kody != null)
                {
                    foreach (var key in dny_kody.Keys)
                    {
                        var val = dny_kody[key];
                        // Values of other types are skipped and get no JSON entry.
                        if (val != null && val is List<dch_zaznam>)
                        {
                            var den = (List<dch_zaznam>)val;
                            den = den.OrderBy(y => y.hod_od).ToList();
                            // Creates the JSON table lazily on the first list. Hashtable.Add
                            // throws for a key that is already present, so a second call with the
                            // same keys fails unless dny_kody_json is reset.
                            dny_kody_json = dny_kody_json ?? new Hashtable();
                            dny_kody_json.Add(key, JsonConvert.SerializeObject(den));
                        }
                    }
                }
            }

            public string model_pd { get; set; }
            public decimal mes { get; set; }
            public decimal d1 { get; set; }
            public decimal d2 { get; set; }
            public decimal d3 { get; set; }
            public decimal d4 { get; set; }
            public decimal d5 { get; set; }
            public decimal d6 { get; set; }
            public decimal d7 { get; set; }
            public decimal d8 { get; set; }
            public decimal d9 { get; set; }
            public decimal d10 { get; set; }
            public decimal d11 { get; set; }
            public decimal d12 { get; set; }
            public decimal d13 { get; set; }
            public decimal d14 { get; set; }
            public decimal d15 { get; set; }
            public decimal d16 { get; set; }
            public decimal d17 { get; set; }
            public decimal d18 { get; set; }
            public decimal d19 { get; set; }
            public decimal d20 { get; set; }
            public decimal d21 { get; set; }
            public decimal d22 { get; set; }
            public decimal d23 { get; set; }
            public decimal d24 { get; set; }
            public decimal d25 { get; set; }
            public decimal d26 { get; set; }
            public decimal d27 { get; set; }
            public decimal d28 { get; set; }
            public decimal d29 { get; set; }
            public decimal d30 { get; set; }
            public decimal d31 { get; set; }
        }
        #endregion

        /// <summary>
        /// A static flag shared by every caller in the process; it defaults to false.
        /// </summary>
        public static bool TrasujPlanSmen = false;

        #region private funkce převodu barva
        /// <summary>
        /// Trims the name, and null or blank input returns the default Color. Any other text goes
        /// to Color.FromName; a name that is not a known colour gives a colour with that name and
        /// an ARGB value of 0.
        /// </summary>
        private static System.Drawing.Color AplikujBarvu(string name)
        {
            if (name != null) name = name.Trim();
            if (String.IsNullOrEmpty(name)) return new System.Drawing.Color();
            return System.Drawing.Color.FromName(name);
        }
        #endregion

        #region Error Texty
        /// <summary>
        /// Maps legislation error numbers 1 to 4 to their texts. Any other number, including 0,
        /// gets the general legislation text. Each text passes through
        /// ReadGlobalResource.ZmenaTextu in its [% %] form.
        /// </summary>
        public static string getLegChybaText(int chyba)
        {
            switch (chyba)
            {
                case 1:
                    return ReadGlobalResource.ZmenaTextu("[%Není dodrženo minimální volno mezi směnami%]");
                case 2:
                    return ReadGlobalResource.ZmenaTextu("[%Není dodrženo volno v rámci týdne%]");
                case 3:
                    return ReadGlobalResource.ZmenaTextu("[%Je překročena maximální délka směny%]");
                case 4:
                    return ReadGlobalResource.ZmenaTextu("[%Je překročeno maximum pro DPP%]");
                default:
                    return ReadGlobalResource.ZmenaTextu("[%Není dodržena legislativa%]");
            }
        }
        /// <summary>
        /// Maps conflict numbers 1 to 6 to their texts. Any other number gets the general conflict
        /// text.
        /// </summary>
        public static string getKonfliktChybaText(int chyba)
        {
            switch (chyba)
            {
                case 1:
                    return ReadGlobalResource.ZmenaTextu("[%Celodenní záznam vylučuje přítomnost ostatních záznamů%]");
                case 2:
                    return ReadGlobalResource.ZmenaTextu("[%Dva půldenní záznamy vylučují přítomnost ostatních záznamů%]");
                case 3:
                    return ReadGlobalResource.ZmenaTextu("[%Intervaly záznamů se překrývají%]");
                case 4:
                    return ReadGlobalResource.ZmenaTextu("[%Přestávka je mimo interval odpracované doby%]");
                case 5:
                    return ReadGlobalResource.ZmenaTextu("[%Záznam má nulovou délku%]");
                case 6:
                    return ReadGlobalResource.ZmenaTextu("[%Intervaly záznamů jednoho typu se překrývají nebo na sebe navazují. Vložte jako jeden interval.%]");
                default:
                    return ReadGlobalResource.ZmenaTextu("[%Kód je v konfliktu s jiným kódem%]");
            }
        }
        #endregion

    }
}
