/*
 * Collects the Sunday-surcharge (pnedele) intervals for the period _od.._do into the list passed
 * in, but only when the Sunday surcharge settings grant a claim. Each worked interval of a primary
 * record whose shift day is a Sunday becomes one entry. When IsEltavel and SpecModelyPriplatky
 * both hold, results of IntervalPredNocniSmenouEltavel and IntervalyPoPulnociEltavel are then
 * either added or used to trim entries already in the list. The plain Sunday pass must therefore
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using System.Data.SqlTypes;
using System.Data;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        private void _pripl_ne(ref List<DchCistyVykazD4> pripl_ne)
        {
            if (PriplatkyVikendoveSettings.PriplatekNedeleSettings.Narok)
            {
                // A null shift day is dropped because lifted comparisons with null are false and
                // && stops before .Value is read; records with zero worked time are skipped too.
                var A = DataPrimarni.Where(a => { return (a.Odpracovano > TimeSpan.Zero && a.DenPrislSmeny <= _do && a.DenPrislSmeny >= _od && a.DenPrislSmeny.Value.DayOfWeek == DayOfWeek.Sunday); });
                foreach (var b in A)
                {
                    // One entry per worked interval, so a Sunday shift split by a break yields
                    // several entries.
                    foreach (ITimePeriod c in b.OdpracovanoIntervaly)
                    {
                        pripl_ne.Add(new DchCistyVykazD4(b, new TimeRange(c.Start, c.End), DchCistyVykazTyp.pnedele));
                    }
                }
                if (IsEltavel && SpecModelyPriplatky)
                {
                    var patek_po_pulnoci = IntervalPredNocniSmenouEltavel();
                    // Members are read through dynamic, so a missing property fails only at run
                    // time; DobaBezPrestavek is taken as minutes.
                    foreach (dynamic p in patek_po_pulnoci.Where(aa => { return aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Monday; }))
                    {
                        var iiis = new IntervaloveD4()
                        {
                            DenPrislSmeny = p.DenPrislSmeny,
                            Doba = TimeSpan.FromMinutes(p.DobaBezPrestavek),
                            Interval = p.IntervalBezPrestavek,
                            PracStr = p.PracStr
                        };
                        pripl_ne.Add(new DchCistyVykazD4(iiis, p.IntervalBezPrestavek, DchCistyVykazTyp.pnedele));
                    }
                    foreach (dynamic p in patek_po_pulnoci.Where(aa => { return aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday; }))
                    {
                        var iiis = new IntervaloveD4()
                        {
                            DenPrislSmeny = p.DenPrislSmeny,
                            Doba = TimeSpan.FromMinutes(p.DobaBezPrestavek),
                            Interval = p.IntervalBezPrestavek,
                            PracStr = p.PracStr
                        };
                        // Only the first entry with the same start is trimmed, and its Interval is
                        // changed in place: an entry 00:00–08:00 and a result 00:00–02:00 leave
                        // 02:00–08:00.
                        DchCistyVykazD4 toto_smaz = pripl_ne.FirstOrDefault(x => { return x.Interval.Start == iiis.Interval.Start; });
                        if (toto_smaz != null)
                        {
                            toto_smaz.Interval.Start = iiis.Interval.End;
                        }
                    }
                    var po_pulnoci = IntervalyPoPulnociEltavel(true);
                    // Results whose shift day is Saturday are added as new Sunday entries, while
                    // Sunday ones below only trim existing entries.
                    foreach (dynamic p in po_pulnoci.Where(aa => { return aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday; }))
                    {
                        var iiis = new IntervaloveD4()
                        {
                            DenPrislSmeny = p.DenPrislSmeny,
                            Doba = TimeSpan.FromMinutes(p.DobaBezPrestavek),
                            Interval = p.IntervalBezPrestavek,
                            PracStr = p.PracStr
                        };
                        pripl_ne.Add(new DchCistyVykazD4(iiis, p.IntervalBezPrestavek, DchCistyVykazTyp.pnedele));
                    }
                    foreach (dynamic p in po_pulnoci.Where(aa => { return aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday; }))
                    {
                        var iiis = new IntervaloveD4()
                        {
                            DenPrislSmeny = p.DenPrislSmeny,
                            Doba = TimeSpan.FromMinutes(p.DobaBezPrestavek),
                            Interval = p.IntervalBezPrestavek,
                            PracStr = p.PracStr
                        };
                        // Mirrors the start trim above: the first entry ending where the result
                        // ends is cut back to the result's start, so 14:00–23:00 with 21:00–23:00
                        // becomes 14:00–21:00.
                        DchCistyVykazD4 toto_smaz = pripl_ne.FirstOrDefault(x => { return x.Interval.End == iiis.Interval.End; });
                        if (toto_smaz != null)
                        {
                            toto_smaz.Interval.End = iiis.Interval.Start;
                        }
                    }
                }
            }
        }
    }
}
