/*
 * Builds the per-employee working-time window used for clipping attendance. The window comes
 * either from a calendar type plus shift on the employment record, or from fixed from/to minutes
 * in the attendance parameters. Create chooses the mode, and the constructors also load the list
 * of clipping codes. Load must then be called to fill PPDIntervaly with one TimeRange per day, and
 * Enabled reads both the times and that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Ciselniky;
using AlriDor.Funkce;

namespace AlriDor.Dochazka.D4
{
    public class PPDSettingD4
    {
        /// <summary>
        /// Od kolika hodin začíná pracovní doba
        /// </summary>
        public TimeSpan CasOd { get; internal set; }
        /// <summary>
        /// Do kolika hodin trvá pracovní doba
        /// </summary>
        public TimeSpan CasDo { get; internal set; }
        /// <summary>
        /// Typ kalendáře
        /// </summary>
        public short? TypKal { get; internal set; }
        /// <summary>
        /// Požadovaná směna
        /// </summary>
        public int? Smena { get; internal set; }

        /// <summary>
        /// Filled only by Load, which replaces the list on each call; until then it is empty, so in
        /// calendar mode Enabled stays false.
        /// </summary>
        public List<SmenaPlanovana> PPDIntervaly { get; internal set; } = new List<SmenaPlanovana>();
        public List<int> Kody { get; internal set; } 

        /// <summary>
        /// Je výpočet pracovní doby povolen?
        /// </summary>
        public bool Enabled
        {
            get
            {
                // True only when at least one code is configured and either both fixed times are
                // non-zero or Load has produced intervals; with no codes the result is false
                // whatever the times.
                return (CasOd != TimeSpan.Zero && CasDo != TimeSpan.Zero) || PPDIntervaly.Count > 0 ? Kody.Count > 0 : false;
            }
        }

        public DochazkaD4 Dochazka { get; internal set; }

        /// <summary>
        /// Vrací instanci třídy PPDSetting odvozenou na základě parametrů DCH_PPD_OD a DCH_PPD_DO.
        /// </summary>
        /// <returns></returns>
        public static PPDSettingD4 Create(DochazkaD4 d)
        {
            PPDSettingD4 oPpd = null;
            // Ppd_od and Ppd_do are taken as minutes after midnight, so 420 and 930 give 07:00 and
            // 15:30.
            int? hod_od = d.Zamestnanec.ParametryDochazky.Ppd_od, hod_do = d.Zamestnanec.ParametryDochazky.Ppd_do;
            // Calendar type with shift wins over fixed times when both are present; with neither,
            // the instance has no times and no intervals, so Enabled is false.
            if (d.Zamestnanec.PracPom.PPDTypKal != null && d.Zamestnanec.PracPom.PPDSmena != null)
            {
                oPpd = new PPDSettingD4((short)d.Zamestnanec.PracPom.PPDTypKal, (int)d.Zamestnanec.PracPom.PPDSmena, d);
            }
            else if (hod_od != null && hod_do != null)
            {
                oPpd = new PPDSettingD4(TimeSpan.FromMinutes((double)hod_od), TimeSpan.FromMinutes((double)hod_do), d);
            }
            else
            {
                oPpd = new PPDSettingD4(d);
            }
            return oPpd;
        }

        public PPDSettingD4(DochazkaD4 d)
        {
            Dochazka = d;
            // PPDKodyOrezani is a comma-separated list of integers: "5,12," gives [5, 12] because
            // empty entries are dropped. A missing parameter gives an empty list, and a
            // non-numeric entry makes Convert.ToInt32 throw.
            Kody = Parametry.ParametrCti("PPDKodyOrezani")?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(aa => Convert.ToInt32(aa)).ToList() ?? new List<int>();
        }

        public PPDSettingD4(TimeSpan cas_od, TimeSpan cas_do, DochazkaD4 d)
            : this(d)
        {
            CasOd = cas_od;
            CasDo = cas_do;
        }

        public PPDSettingD4(short typ_kal, int smena, DochazkaD4 d)
            : this(d)
        {
            TypKal = typ_kal;
            Smena = smena;
        }

        public void Load()
        {
            PPDIntervaly = new List<SmenaPlanovana>();
            #region nastupil-vystoupil během období
            // Intervals are built only if the employment overlaps the period: nothing is produced
            // when it began after DatDo or ended before DatOd.
            if (!(Dochazka.Zamestnanec.PracPom.Datum_nastupu > Dochazka.DatDo || 
                  Dochazka.Zamestnanec.PracPom.Datum_ukonc is DateTime dUkonc && dUkonc < Dochazka.DatOd))
            {
                #endregion
                if (TypKal != null)
                {
                    #region datumy od-do vztahující se k danému pracovníkovi

                    var datOdNazCas = Dochazka.DatOd.Date;
                    var datDoNazCas = Dochazka.DatDo.Date;
                    #region datumy AKTUÁLNÍHO pracovníka

                    // The period is clamped to the employment so that no intervals are generated
                    // for days before joining or after leaving.
                    if (Dochazka.Zamestnanec.PracPom.Datum_nastupu > datOdNazCas)
                    {
                        datOdNazCas = (DateTime)Dochazka.Zamestnanec.PracPom.Datum_nastupu;
                    }

                    if (Dochazka.Zamestnanec.PracPom.Datum_ukonc is DateTime dUkonc1 && dUkonc1 < datDoNazCas)
                    {
                        datDoNazCas = dUkonc1;
                    }

                    #endregion

                    #endregion
                    #region Je-li zadaný typ kalendáře a směna, načte se na úrovni aktuálních zaměstnanců ze směn definovaných v kalendáři. 
                    #region všechny datum od-do ozančují právě jeden kalendářní den

                    // Only calendar days with a positive shift length are kept, each giving one
                    // interval; the employee's Zak_uvazek is passed for both uvazek arguments.
                    List<StrDelkySmen> l = new PracdnySvatky((DateTime)datOdNazCas, (DateTime)datDoNazCas, (short)TypKal, (short?)Smena,
                        Dochazka.Zamestnanec.PracPom.Zak_uvazek, Dochazka.Zamestnanec.PracPom.Zak_uvazek).Get().Ddny
                        .Where(aa => aa.Delka > 0).ToList();
                    l.ForEach(aa =>
                    {
                        var zac = aa.Datum.Date.AddMinutes(aa.Zacatek.Value);
                        // Zacatek is minutes from midnight and Delka is whole hours: Zacatek 360
                        // with Delka 8 gives 06:00–14:00, and a late start can end on the
                        // following day.
                        var kon = zac.AddHours((short)aa.Delka.Value);
                        TimeRange tr = new TimeRange(zac, kon);
                        PPDIntervaly.Add(new SmenaPlanovana { DenPrisl = aa.Datum, Interval = tr, Delka = tr.Duration });
                    });
                    #endregion
                    #endregion
                }
                else
                {
                    // Fixed-time mode needs both times to be positive and adds one interval per
                    // day in Dochazka.Smeny, using that day's date.
                    if (CasOd > TimeSpan.Zero && CasDo > TimeSpan.Zero)
                        foreach (var de in Dochazka.Smeny)
                        {
                            // Times are added as minutes to the day's date: CasOd 07:00 and CasDo
                            // 15:30 give 07:00–15:30 on each DenPrisl.
                            var od = new TimeRange(de.DenPrisl.Date.AddMinutes((short)CasOd.TotalMinutes), de.DenPrisl.Date.AddMinutes((short)CasDo.TotalMinutes));
                            PPDIntervaly.Add(new SmenaPlanovana
                                { DenPrisl = de.DenPrisl, Interval = od, Delka = od.Duration });
                        }
                }
                
            }
        }
    }
}
