/*
 * Checks an employee's attendance for two kinds of error and returns them as date and message
 * pairs. KontrolaPrekryti compares the shifts given for one employment relationship with the
 * shifts computed for each other relationship of the same person in the period, and reports each
 * overlap once per date and text. KontrolaPruchodu walks the recorded passages in table order and
 * reports breaks in the arrival and departure sequence, using the codes known to ParametryDochazky
 * and one of two rules chosen by a global switch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Itenso.TimePeriod;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Dochazka
{
    public class Dch_kontroly
    {
        public static List<StrDchKontrola> KontrolaPrekryti(ref StrZam zam,
            ref List<StrSmena> zad_smeny, DateTime dat_od, DateTime dat_do)
        {
            List<StrDchKontrola> Kontroly = new List<StrDchKontrola>();
            //prescan obdobi kdy je v dane obdobi 2-3 prac pom
            foreach (OSC_POMER o in Prac_pom.GetPomeryVObdobi(zam.Os_cislo, dat_od, dat_do))
            {
                // Only the person's other relationships are checked; for each, GetSumaciNew builds
                // that relationship's own shifts for the period into smeny.
                if (zam.PracPom.Cislo_pom != o.Cislo_pom)
                {
                    TDataSet zadanoDataSet = new TDataSet();
                    DochazkaFunkce dch = new DochazkaFunkce();
                    StrZam zam_pom = default(StrZam);
                    dch.NaplnStrukturuStrZam(dat_od, o.Os_cislo, (short)o.Cislo_pom, ref zam_pom);
                    List<StrSmena> smeny;
                    Dochazka.GetSumaciNew(dat_od, dat_do, ref zam_pom, false, ref zadanoDataSet,
                        false, false, false, out smeny);

                    int i = 0;
                    foreach (StrSmena sm in zad_smeny)
                    {
                        i++;
                        // Zero-length shifts cannot overlap anything and are skipped on both
                        // sides.
                        if (sm.CasOd == sm.CasDo)
                        {
                            //nulova smena
                            continue;
                        }
                        ITimeRange smi_1 = new TimeRange() { Start = sm.CasOd, End = sm.CasDo };
                        int j = 0;
                        foreach (StrSmena sm2 in smeny)
                        {
                            j++;
                            if (sm2.CasOd == sm2.CasDo)
                            {
                                continue;
                            }
                            ITimeRange smi_2 = new TimeRange() { Start = sm2.CasOd, End = sm2.CasDo };
                            ITimeRange ints = smi_1.GetIntersection(smi_2);
                            // GetIntersection gives null for disjoint ranges, and a zero-length
                            // intersection, as when one shift ends where the other starts, is not
                            // reported. Example: 06:00-14:00 against 13:00-21:00 intersects for
                            // one hour and reports that day with the other shift's times.
                            if (ints == null)
                                continue;
                            if (ints.Duration.Ticks > 0)
                            {
                                StrDchKontrola Kontrola = new StrDchKontrola();
                                Kontrola.Datum = sm2.CasOd.Date;
                                Kontrola.Chyba = "Překrytí s č.p." + o.Cislo_pom.ToString() + " " + sm2.CasOd.ToShortTimeString() +
                                    "-" + sm2.CasDo.ToShortTimeString();
                                StrDchKontrola dch_kontr = Kontrola;
                                // Several given shifts can meet the same other shift, so an equal
                                // date and message is added only once.
                                if (Kontroly.FindIndex(aa => { return aa.Datum == dch_kontr.Datum && aa.Chyba == dch_kontr.Chyba; }) < 0)
                                {
                                    Kontroly.Add(dch_kontr);
                                }
                            }
                        }
                    }
                }
            }
            return Kontroly;
        }

        public static List<StrDchKontrola> KontrolaPruchodu(ParametryDochazky pd, DataTable vykazano, ref StrZam zam, DateTime dt_denOd, DateTime dt_denDo)
        {
            List<StrDchKontrola> lstDK = new List<StrDchKontrola>();
            int cnt = 0;
            int prevId = 0;
            DateTime prevDate = new DateTime();
            bool vse_ok = true;
            for (int i = 0; i < vykazano.Rows.Count; i++)
            {
                int? doba_hod = null;
                int? doba_min = null;
                int kod = Convert.ToInt32(vykazano.Rows[i]["kod"]);
                CisDchKody.GetZpusob(kod);
                if (vykazano.Rows[i]["doba_hod"] != DBNull.Value)
                    doba_hod = (int)vykazano.Rows[i]["doba_hod"];
                if (vykazano.Rows[i]["doba_min"] != DBNull.Value)
                    doba_min = (int)vykazano.Rows[i]["doba_min"];
                //ignorujeme kody u kterych se vykazuje doba
                if (!(doba_hod >= 0) && !(doba_min >= 0))
                {
                    cnt++;
                    vse_ok = false;
                    DateTime datum = Convert.ToDateTime(vykazano.Rows[i]["cas"]);
                    if (ParametryDochazky.NOVY_VYPOCET_PRESTAVEK)
                    {
                        // In this mode only neighbouring passages are compared: two departure
                        // codes in a row, or the same work code twice when
                        // DVA_STEJNE_KODY_PO_SOBE_JE_CHYBA is set.
                        if (pd.IsKodOdchod(kod) && pd.IsKodOdchod(prevId))
                            lstDK.Add(new StrDchKontrola()
                            {
                                Datum = new DateTime(datum.Year, datum.Month, datum.Day),
                                Chyba = "Dva odchody po sobě",
                            });
                        else if (pd.IsKodPrac(kod) && kod == prevId && ParametryDochazky.DVA_STEJNE_KODY_PO_SOBE_JE_CHYBA)
                            lstDK.Add(new StrDchKontrola()
                            {
                                Datum = new DateTime(datum.Year, datum.Month, datum.Day),
                                Chyba = "Dva stejné kódy po sobě",
                            });
                        prevId = kod;
                    }
                    else
                    {
                        prevId = kod;
                        // Otherwise passages are counted: each even one must be a departure and
                        // each odd one must not. On a mismatch dated no later than the day after
                        // dt_denDo, an error is added and cnt is reset to 0 or 1 to resume
                        // counting. Example: arrival then arrival gives cnt 2 on a non-departure,
                        // an error and cnt 0.
                        if ((cnt % 2) == 0)
                        {
                            if (!pd.IsKodOdchod(kod))
                            {
                                if (datum <= dt_denDo.NasledujiciDen())
                                {
                                    lstDK.Add(new StrDchKontrola()
                                    {
                                        Datum = new DateTime(datum.Year, datum.Month, datum.Day),
                                        Chyba = "Chyba párování příchod - odchod",
                                    });
                                    cnt = 0;
                                }
                            }
                        }
                        else
                        if (pd.IsKodOdchod(kod))
                        {
                            if (datum <= dt_denDo.NasledujiciDen())
                            {
                                lstDK.Add(new StrDchKontrola()
                                {
                                    Datum = new DateTime(datum.Year, datum.Month, datum.Day),
                                    Chyba = "Chyba párování příchod - odchod",
                                });
                                cnt = 1;
                            }
                        }
                    }
                    prevDate = datum;
                }
            }
            // A sequence ending on a non-departure is left unpaired; this applies in both modes,
            // and the error is dated dt_denOd.PosledniDen() rather than the passage date.
            if (!pd.IsKodOdchod(prevId) && prevId != 0 && !vse_ok)
            {
                if (prevDate <= dt_denDo.NasledujiciDen())
                {
                    lstDK.Add(new StrDchKontrola()
                    {
                        Datum = dt_denOd.PosledniDen(),
                        Chyba = "Chyba párování příchod - odchod",
                    });

                }
            }
            return lstDK;
        }
    }

    /// <summary>
    /// One error found by the checks: the day it concerns and its message text.
    /// </summary>
    public class StrDchKontrola
    {
        public DateTime Datum { get; set; }
        public string Chyba { get; set; }
    }
}
