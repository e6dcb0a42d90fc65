/*
 * Collects Saturday surcharge entries for the period _od to _do into a caller-supplied list, and
 * only when the Saturday surcharge setting grants entitlement. Each worked interval of a Saturday
 * shift with positive worked time becomes one entry. With IsEltavel and SpecModelyPriplatky both
 * set, it adds break-free intervals from IntervalyPoPulnociEltavel for Friday shifts and from
 * IntervalPredNocniSmenouEltavel for Sunday shifts. Saturday intervals from the same two helpers
 * then trim entries already in the list, so the adding loops must run first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Itenso.TimePeriod;
using DocumentFormat.OpenXml.Spreadsheet;
using System.ComponentModel.Design;
namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Only appends to or edits entries in pripl_so; nothing is removed, and entries the caller
        /// put in beforehand can also be trimmed.
        /// </summary>
        private void _pripl_so(ref List<DchCistyVykazD4> pripl_so)
        {
            if (PriplatkyVikendoveSettings.PriplatekSobotaSettings.Narok)
            {
                // A null DenPrislSmeny makes the lifted comparisons false, so the cast to DateTime
                // is never reached for it.
                foreach (var aa in DataPrimarni.Where(aa => aa.Odpracovano > TimeSpan.Zero && _do >= (DateTime?)aa.DenPrislSmeny && _od <= (DateTime?)aa.DenPrislSmeny && ((DateTime)aa.DenPrislSmeny).DayOfWeek == DayOfWeek.Saturday))
                {
                    foreach (var interval in aa.OdpracovanoIntervaly)
                    {
                        // A Saturday with two worked intervals yields two entries.
                        pripl_so.Add(new DchCistyVykazD4(aa, new TimeRange(interval.Start, interval.End, false), DchCistyVykazTyp.psobota));
                    }
                }
                if (IsEltavel && SpecModelyPriplatky)
                {
                    // Computed once and reused by the Friday and Saturday loops.
                    var poPulnoci = IntervalyPoPulnociEltavel(true);
                    foreach (var aa in poPulnoci.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Friday))
                    {
                        IntervaloveD4 itpp = new IntervaloveD4()
                        {
                            DenPrislSmeny = aa.DenPrislSmeny, /// Konzistence .DenPrislSmeny
                            Doba = TimeSpan.FromMinutes(aa.DobaBezPrestavek),
                            Interval = aa.IntervalBezPrestavek,
                            PracStr = aa.PracStr
                        };
                        pripl_so.Add(new DchCistyVykazD4(itpp, aa.IntervalBezPrestavek, DchCistyVykazTyp.psobota));
                    }
                    var predNocni = IntervalPredNocniSmenouEltavel();
                    foreach (var aa in predNocni.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday))
                    {
                        IntervaloveD4 itpp = new IntervaloveD4()
                        {
                            DenPrislSmeny = aa.DenPrislSmeny, /// Konzistence .DenPrislSmeny
                            Doba = TimeSpan.FromMinutes(aa.DobaBezPrestavek),
                            Interval = aa.IntervalBezPrestavek,
                            PracStr = aa.PracStr
                        };
                        pripl_so.Add(new DchCistyVykazD4(itpp, aa.IntervalBezPrestavek, DchCistyVykazTyp.psobota));
                    }

                    foreach (var aa in predNocni.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday))
                    {
                        IntervaloveD4 itpp = new IntervaloveD4
                        {
                            DenPrislSmeny = aa.DenPrislSmeny, /// Konzistence .DenPrislSmeny
                            Doba = TimeSpan.FromMinutes(aa.DobaBezPrestavek),
                            Interval = aa.IntervalBezPrestavek,
                            PracStr = aa.PracStr
                        };
                        // Only the first entry with the same start is trimmed; with no match
                        // nothing changes.
                        var pripad = pripl_so.FirstOrDefault(x => x.Interval.Start == itpp.Interval.Start);
                        if (pripad != null)
                        {
                            // Example: entry 14:00–22:00 and interval 14:00–18:00 leave the entry
                            // at 18:00–22:00, edited in place.
                            pripad.Interval.Start = itpp.Interval.End;
                        }
                    }
                    foreach (var aa in poPulnoci.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday))
                    {
                        IntervaloveD4 itpp = new IntervaloveD4
                        {
                            DenPrislSmeny = aa.DenPrislSmeny, /// Konzistence .DenPrislSmeny
                            Doba = TimeSpan.FromMinutes(aa.DobaBezPrestavek),
                            Interval = aa.IntervalBezPrestavek,
                            PracStr = aa.PracStr
                        };
                        // Matched by equal end; only the first match is changed.
                        var pripad = pripl_so.FirstOrDefault(x => x.Interval.End == itpp.Interval.End);
                        if (pripad != null)
                        {
                            // Example: entry 22:00–06:00 and interval 00:00–06:00 leave the entry
                            // at 22:00–00:00.
                            pripad.Interval.End = itpp.Interval.Start;
                        }
                    }
                }
            }
        }
    }
}
