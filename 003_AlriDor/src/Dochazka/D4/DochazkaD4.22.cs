/*
 * Turns a shift day's attendance records into sorted display intervals and provides summaries that
 * are built once and then cached. _cistelIntervaly and _cistelIntervalySekundarni read CistyVykaz
 * when UseDbCistyVykaz is set and otherwise read DataPrimarni or DataSekundarni; they look up code
 * labels in DchKody. DPPRekapitulace and DPCRekapitulace build their objects only when their
 * switches are on and keep them in _rekapitulaceDPP and _rekapitulaceDPC. The standby helpers
 * measure how much of each standby interval is not covered by worked primary time. They add that
 * remainder per code into PohotovostiRozsirenePodleKodu, so repeated calls keep accumulating into
 * it.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using RestSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Builds the day's primary interval list from records of the shifts belonging to adDen,
        /// sorted by Start. From the DB clean report when UseDbCistyVykaz is set, otherwise from
        /// DataPrimarni with adjacent same-code pieces merged and breaks optionally added.
        /// </summary>
        private List<PruchodD4> _cistelIntervaly(DateTime adDen, bool pridat_prestavky, 
                                                    List<int> aKodyPulDny, TimeSpan ts_fond)
        {
            // Collects the unsorted pieces; in the record-based path they are sorted and merged
            // afterwards.
            var mlPrim = new List<PruchodD4>();

            if(UseDbCistyVykaz)
            {
                // ToList snapshots the day's records before the loop. A record with a Kod gets
                // only start-code labels and keeps the default end code.
                foreach(var vec in CistyVykaz.Where(aa=> aa.DenPrislSmeny == adDen).ToList())
                {
                    var ld = new PruchodD4
                    {
                        Start = vec.Interval.Start
                        ,
                        End = vec.Interval.End
                    };
                    if(vec.Kod != null)
                    {
                        ld.KodStart = (int)vec.Kod;
                        // Takes the first DchKody entry with a matching Vyr_kod. With no match the
                        // short label stays null, while the full name falls back to "".
                        ld.KodStartNazev = DchKody.Where(aa => aa.Vyr_kod == ld.KodStart)
                                                .Select(aa => aa.Chr_znacka)
                                                .FirstOrDefault();
                        ld.KodStartCelyNazev = DchKody.Where(aa => aa.Vyr_kod == ld.KodStart)
                                                .Select(aa => aa.Nazev)
                                                .FirstOrDefault() ?? "";

                    }
                    else if(vec.Prizn == DchCistyVykazTyp.prestavka)
                    {
                        // Breaks carry fixed codes 0 and 2 and fixed labels, the same values the
                        // record-based path uses when pridat_prestavky is set.
                        ld.KodStart = 0;
                        ld.KodStartNazev = "Přs";
                        ld.KodStartCelyNazev = "Přestávka";
                        ld.KodKonec = 2;
                        ld.KodKonecNazev = "";
                        ld.KodKonecCelyNazev = "Konec";
                    }
                    else
                        continue;
                    // Reached only for coded records and breaks; records that are neither were
                    // skipped above. With external terminals enabled, a record whose ExtTerminal
                    // does not contain the configured terminal is dropped unless its code is an
                    // absence code.
                    if(ExterniTerminalSettings.Enabled && vec.ExtTerminal.HasValue()
                        && !vec.ExtTerminal.Contains(ExterniTerminalSettings.Terminal) && !DchKodyAbsence.Contains((int)vec.Kod))
                        continue;
                    mlPrim.Add(ld);
                }                

                // This path returns without merging or adding breaks, so pridat_prestavky and
                // aKodyPulDny have no effect here.
                return mlPrim.OrderBy(aa => aa.Start).ToList();
            }

            // Each primary record is split into its break-free sub-intervals, and each
            // sub-interval becomes its own piece with both start and end labels.
            var pulDnyV = DataPrimarni.Where(aa => aa.DenPrislSmeny == adDen).ToList();
            foreach(var vec in pulDnyV)
            {

                foreach (var x in vec.BezPrestavekIntervaly)
                {
                    var ld = new PruchodD4
                    {
                        KodStart = vec.KodStart

                        ,
                        KodStartNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodStart)
                                                .Select(bb => bb.Chr_znacka)
                                                .FirstOrDefault()
                        ,
                        KodStartCelyNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodStart)
                                                .Select(bb => bb.Nazev)
                                                .FirstOrDefault() ?? ""
                        ,
                        KodKonec = vec.KodKonec
                        ,
                        KodKonecNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodKonec)
                                                .Select(bb => bb.Chr_znacka)
                                                .FirstOrDefault()
                        ,
                        KodKonecCelyNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodKonec)
                                                .Select(bb => bb.Nazev)
                                                .FirstOrDefault() ?? ""
                        ,
                        Start = x.Start
                        ,
                        End = x.End
                    };
                    mlPrim.Add(ld);
                    // Only pieces whose start code is in aKodyPulDny are length-checked. The piece
                    // is already in mlPrim, so setting the flag changes the listed object.
                    if (!aKodyPulDny.Contains(ld.KodStart))
                        continue;

                    // The length must equal exactly half the fund. With an 8 h fund the target is
                    // 240 minutes, so a 3 h 59 min piece is flagged as PuldenniVykazNesplnen.
                    if(ld.End.Value - ld.Start.Value != TimeSpan.FromMinutes(ts_fond.TotalMinutes / 2))
                        ld.TypChyby = PruchodZobrazeniD4.PruchodD4TypChyby.PuldenniVykazNesplnen;
                }
            }

            var mlPomW = new List<PruchodD4>();
            // Sorting first lets the merge compare each piece only with the last kept piece.
            mlPrim = mlPrim.OrderBy(aa => aa.Start).ToList();
            for (int i = 0; i < mlPrim.Count; i++)
            {
                if (i == 0)
                    mlPomW.Add(mlPrim[i]);
                else
                {                    
                    // Joins a piece to the previous one only when both codes match and it starts
                    // exactly where the previous one ends. For example, 8:00–10:00 and 10:00–12:00
                    // with the same codes become 8:00–12:00, while a piece starting at 10:01 stays
                    // separate.
                    if (mlPomW[mlPomW.Count - 1].KodStart == mlPrim[i].KodStart && mlPomW[mlPomW.Count - 1].KodKonec == mlPrim[i].KodKonec
                        && mlPomW[mlPomW.Count - 1].End == mlPrim[i].Start)
                    {
                        // Extends the kept object in place and drops the absorbed piece, so only
                        // the first piece's TypChyby survives the merge.
                        mlPomW[mlPomW.Count - 1].End = mlPrim[i].End;
                        continue;
                    }

                    mlPomW.Add(mlPrim[i]);
                }
            }

            // Breaks are added after merging, so they never join work pieces. The list is then
            // re-sorted so the breaks fall into time order.
            if (pridat_prestavky)
            {
                foreach (var x in DataPrimarni.Where(aa => aa.DenPrislSmeny == adDen).ToList())
                {
                    foreach (var y in x.PrestavkyIntervaly)
                    {
                        var ld = new PruchodD4
                        {
                            KodStart = 0

                            ,
                            KodStartNazev = "Přs"
                            ,
                            KodStartCelyNazev = "Přestávka"
                            ,
                            KodKonec = 2
                            ,
                            KodKonecNazev = ""
                            ,
                            KodKonecCelyNazev = "Konec"
                            ,
                            Start = y.Start
                            ,
                            End = y.End
                        };
                        mlPomW.Add(ld);
                    }
                }

                mlPomW = mlPomW.OrderBy(aa => aa.Start).ToList();

            }

            return mlPomW;
        }
        /// <summary>
        /// Returns an empty list when external terminals are disabled. The DB path takes every
        /// record for the day with start-code labels only and returns them in CistyVykaz order. The
        /// other path uses each DataSekundarni record's whole Interval without splitting or
        /// merging, then sorts by Start.
        /// </summary>
        public List<PruchodD4> _cistelIntervalySekundarni(DateTime adDen)
        {
            var minulyInterval= new List<PruchodD4>();
            if (!ExterniTerminalSettings.Enabled)
                return minulyInterval;

            if (UseDbCistyVykaz)
            {  
                foreach (var vec in CistyVykaz.Where(aa => aa.DenPrislSmeny == adDen).ToList())
                {
                    var ld = new PruchodD4
                    {
                        Start = vec.Interval.Start
                        ,
                        End = vec.Interval.End
                    };

                    ld.KodStart = (int)vec.Kod;
                    ld.KodStartNazev = DchKody.Where(aa => aa.Vyr_kod == ld.KodStart)
                                            .Select(aa => aa.Chr_znacka)
                                            .FirstOrDefault();
                    ld.KodStartCelyNazev = DchKody.Where(aa => aa.Vyr_kod == ld.KodStart)
                                            .Select(aa => aa.Nazev)
                                            .FirstOrDefault() ?? "";                    
                    minulyInterval.Add(ld);
                }
                return minulyInterval;
            }

            var pulDnyV = DataSekundarni.Where(aa => aa.DenPrislSmeny == adDen);
            foreach (var vec in pulDnyV)
            {               
                var ld = new PruchodD4
                {
                    KodStart = vec.KodStart

                    ,
                    KodStartNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodStart)
                                            .Select(bb => bb.Chr_znacka)
                                            .FirstOrDefault()
                    ,
                    KodStartCelyNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodStart)
                                            .Select(bb => bb.Nazev)
                                            .FirstOrDefault() ?? ""
                    ,
                    KodKonec = vec.KodKonec
                    ,
                    KodKonecNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodKonec)
                                            .Select(bb => bb.Chr_znacka)
                                            .FirstOrDefault()
                    ,
                    KodKonecCelyNazev = DchKody.Where(bb => bb.Vyr_kod == vec.KodKonec)
                                            .Select(bb => bb.Nazev)
                                            .FirstOrDefault() ?? ""
                    ,
                    Start = vec.Interval.Start
                    ,
                    End = vec.Interval.End
                };
                minulyInterval.Add(ld);                

            }
            minulyInterval = minulyInterval.OrderBy(aa => aa.Start).ToList();
            return minulyInterval;

        }

        /// <summary>
        /// Codes with Strava equal to 1; the list is recomputed from DchKody on every get.
        /// </summary>
        public List<DchKod> DchKodyProStravu
        {
            get
            {
                return DchKody.Where(aa => aa.Strava == 1).ToList();
            }
        }
        /// <summary>
        /// The Vyr_kod numbers of the meal-relevant codes, also rebuilt on each access.
        /// </summary>
        public List<int> DchKodyProStravu2
        {
            get
            {
                return DchKodyProStravu.Select(aa => aa.Vyr_kod).ToList();
            }
        }
        /// <summary>
        /// Looks at raw times from 12 hours before ke_dni up to ke_dni.PosledniMinuta() and returns
        /// the latest one by Cas, or null when that window is empty.
        /// </summary>
        public Dch_Casy.Str_Dch_Casy? GetPosledniPruchod(DateTime ke_dni)
        {
            var list = (_ist_casy.Where(aa => aa.Cas <= ke_dni.PosledniMinuta() && aa.Cas >= ke_dni.AddHours(-12)).OrderBy(aa => aa.Cas).Select(aa => aa) ?? new List<Dch_Casy.Str_Dch_Casy>());                               
            if (list.Count() > 0)
                return list.Last();
            else
                return null;
        }

        public NabidkaVlozeniPoslOdchoduD4 NabidkaVlozeniPoslOdchodu { get; set; }

        public bool PrepocetPrescasuACistehoVykazu { get; set; }
        /// <summary>
        /// Only this class can replace the list; callers read it, and _cistelIntervaly filters it
        /// by DenPrislSmeny.
        /// </summary>
        public List<DchCistyVykazD4> CistyVykaz { get; private set; }

        /// <summary>
        /// NAplni to zmenna kde jeji roky jsou ve formatu yyyy MM
        /// </summary>
        public RekapitulaceDPPD4 DPPRekapitulace
        {
            get
            {
                // Returns null while the switch is off. Once built, the cached value is returned
                // on every later get without being rebuilt.
                if (this.DPPRekapitulaceZapnuti)
                {
                    if (_rekapitulaceDPP != null)
                        return _rekapitulaceDPP;
                    _rekapitulaceDPP = new RekapitulaceDPPD4(DchZpracovani.OdpracovanoDPPKObdobi(this.OsCislo, Obdobi));
                    return _rekapitulaceDPP;
                }
                return null;
            }
        }

        public RekapitualaceDPCD4 DPCRekapitulace
        {
            get
            {
                if (this.DPCRekapitulaceZapnuti)
                {
                    if (_rekapitulaceDPC != null)
                        return _rekapitulaceDPC;

                    // The window opens TydnyProDPC weeks before the period's last day; with 4
                    // weeks it opens 28 days earlier.
                    var datumPocatku = Obdobi.PosledniDen().AddWeeks(-1 * ParametryDochazky.TydnyProDPC);
                    // The same parameter set is passed by ref to both queries, which filter on
                    // os_cislo and the period's last day.
                    var ps = new ParametryPrikazu { new VelmeZoOsCislo(OsCislo), new VelmeZoDatum("datum_nastupu", Obdobi.PosledniDen()) };
                    // Earliest start date for relationship kinds '5' and '7' before the last day,
                    // queried separately from pom_zal and prac_pom.
                    var prvniDendpcZPom_zal = SqlPrikaz.ExecuteScalar<DateTime?>("select min(datum_nastupu) " + 
                                                                " from pom_zal " +
                                                                " where os_cislo=@os_cislo and druh_pom in('5','7') " + 
                                                                " and datum_nastupu<@datum_nastupu", ref ps);

                    var prvniDendpcZDruhy = SqlPrikaz.ExecuteScalar<DateTime?>("select min(datum_nastupu) " +
                                                                " from prac_pom " +
                                                                " where os_cislo=@os_cislo and druh_pom in('5','7')" +
                                                                " and datum_nastupu<@datum_nastupu", ref ps);

                    // With no start date in either table, no DPC summary is returned and nothing
                    // is cached.
                    if(!prvniDendpcZPom_zal.HasValue && !prvniDendpcZDruhy.HasValue)
                        return null;

                    // Starts from DateTime.MaxValue so whichever query has a value wins, and the
                    // earlier one wins when both have values.
                    var datumKonce = DateTime.MaxValue;
                    if (prvniDendpcZPom_zal.HasValue)
                        datumKonce = prvniDendpcZPom_zal.Value;
                    if(prvniDendpcZDruhy.HasValue && prvniDendpcZDruhy.Value < datumKonce)
                            datumKonce = prvniDendpcZDruhy.Value;

                    // If the window would open four weeks back but the earliest start is only two
                    // weeks back, the window opens at that start instead.
                    if(datumKonce > datumPocatku) // nedavat militsu,protoze vznikne null v DC sloupci DPP
                        datumPocatku = datumKonce;

                    // The weekly DPC workload is converted to hours. The hours worked are counted
                    // from the adjusted start to the period's last day.
                    _rekapitulaceDPC = new RekapitualaceDPCD4(TimeSpan.FromHours((double)Zamestnanec.PracPom.TydenniStanovenyUvazekDPC)
                                                              , DchZpracovani.OdpracovanoDPCKObdobi(OsCislo, datumPocatku, Obdobi.PosledniDen())
                                                              , datumPocatku
                                                              , Obdobi.PosledniDen()
                                                              ); 
                    return _rekapitulaceDPC;
                }
                return null;
            }
        }

        /// <summary>
        /// Gives the calendar date of the standby start. DateTime.MinValue marks a standby with an
        /// unset bound or an end not after its start.
        /// </summary>
        private DateTime DenPohotovosti(Pohotovosti.Pohotovost pohotovost)
        {
            if(pohotovost.CasOd == DateTime.MinValue || pohotovost.CasDo == DateTime.MinValue || pohotovost.CasDo <= pohotovost.CasOd)
                return DateTime.MinValue;
            return pohotovost.CasOd.Date;
        }

        /// <summary>
        /// For each standby interval, the remainder is its length minus the worked overlap, floored
        /// at zero. A 480-minute standby with 90 worked minutes adds 390. The remainder also goes
        /// into PohotovostiRozsirenePodleKodu when the code is positive, creating the key at zero
        /// first.
        /// </summary>
        private TimeSpan PohotovostRozsirenaProDenZpracovat(IEnumerable<Pohotovosti.Pohotovost> intervaly)
        {
            var respThres = 0d;
            foreach (var inter in intervaly)
            {
                var duration = (inter.CasDo - inter.CasOd).TotalMinutes;
                var respDone = OdpracovanoVPohotovosti(inter);

                var respToDo = Math.Max(0d, duration - respDone);
                respThres += respToDo;
                if (inter.Kod.HasValue)
                {
                    if (inter.Kod.Value > 0)
                    {
                        var kod = inter.Kod.Value;
                        if (!PohotovostiRozsirenePodleKodu.ContainsKey(kod))
                            PohotovostiRozsirenePodleKodu[kod] = TimeSpan.Zero;
                        PohotovostiRozsirenePodleKodu[kod] += TimeSpan.FromMinutes(respToDo);
                    }
                }
            }
            return TimeSpan.FromMinutes(respThres);
        }

        /// <summary>
        /// Sums, in minutes, how much each non-standby break-free primary interval overlaps the
        /// standby, after clipping both ends to the standby window. Work from 20:00 to 23:00
        /// against standby from 22:00 to 06:00 gives 60 minutes.
        /// </summary>
        private double OdpracovanoVPohotovosti(Pohotovosti.Pohotovost pohotovost)
        {
            return DataPrimarni.Where(aa => aa.TypZaznamu != TypDchZaznamu.POHOTOVOST)
                               .SelectMany(aa => aa.BezPrestavekIntervaly)
                               .Sum(aa =>
                               {

                                   // Later start and earlier end of the two intervals; a zero or
                                   // negative result means no overlap and counts as 0.
                                   var start = aa.Start > pohotovost.CasOd ? aa.Start : pohotovost.CasOd;
                                   var end = aa.End < pohotovost.CasDo ? aa.End : pohotovost.CasDo;
                                   if (end <= start)
                                       return 0d;
                                   return (end - start).TotalMinutes;
                               });
        }
    }
}
