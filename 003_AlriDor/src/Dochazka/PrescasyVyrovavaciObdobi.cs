namespace AlriDor.Dochazka
{
    using AlriDor.Extensions;
    using AlriDor.Funkce;
    using System;
    using Itenso.TimePeriod;

    /// <summary>
    ///    Sloužící k práci s přesčasy a vyrovnávacím obdobím.
    ///    Hlavní použití je v přescasovi.aspx
    /// </summary>
    public class PrescasyVyrovavaciObdobi
    {
        public class ObdobiPar
        {
            public DateTime value;
            public TimeInterval INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO;
            public TimeInterval INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI;
        }

        public TimeInterval Zad_Obdobi;
        public ObdobiPar Obdobi = new ObdobiPar();

        /// <summary>
        ///    Vrací platný začátek vyraovnávacího období
        /// </summary>
        public DateTime ZacVO
        {
            get
            {
                return Zad_Obdobi.Start;
            }
        }

        /// <summary>
        ///    Vrací platný konec vyrovnnávacího období
        /// </summary>
        public DateTime KonecVO
        {
            get
            {
                return Zad_Obdobi.End;
            }
        }

        private VYROVNAVACI_OBDOBI_TYP _jednotka;

        /// <summary>
        ///    Vrací jednotku vyrovnnávacího období
        /// </summary>
        public VYROVNAVACI_OBDOBI_TYP Jednotka
        {
            get
            {
                return _jednotka;
            }
        }

        /// <summary>
        ///    Konstruktor
        /// </summary>
        /// <param name="zam">Struktura zaměstnance</param>
        /// <param name="obdobi">Období, pro které tabulka platí. Datum zpracování mezd. Konkrétně se jedná o měsíc.</param>
        public PrescasyVyrovavaciObdobi(ref StrZam zam, DateTime obdobi)
        {
            _vyrObd(ref zam, obdobi);
        }

        /// <summary>
        /// Pro pouziti v mimoradne odmene - prekryti prescasu.
        /// </summary>
        /// <returns></returns>
        public bool IsKonecVO(DateTime obdobi, out DateTime datum_konce)
        {
            datum_konce = default(DateTime);

            if (Jednotka == VYROVNAVACI_OBDOBI_TYP.MESICNI)
            {
                // For monthly periods, the period counts as ending only when the given month
                // equals the stored end exactly.
                if (Zad_Obdobi.End == obdobi)
                {
                    datum_konce = Zad_Obdobi.End;
                    return true;
                }
            }
            else if (Jednotka == VYROVNAVACI_OBDOBI_TYP.TYDENNI)
            {
                // For weekly periods, the period counts as ending in a month when its end falls
                // within that month. If it does not, a start inside the month counts too, and then
                // the start is returned.
                if (Zad_Obdobi.End >= obdobi && Zad_Obdobi.End <= obdobi.PosledniDen())
                {
                    datum_konce = Zad_Obdobi.End;
                    return true;
                }
                else if (Zad_Obdobi.Start >= obdobi && Zad_Obdobi.Start <= obdobi.PosledniDen())
                {
                    datum_konce = Zad_Obdobi.Start;
                    return true;
                }
            }

            return false;
        }

        public bool IsKonecVO(DateTime obdobi)
        {
            return IsKonecVO(obdobi, out _);
        }

        /// <summary>
        ///   Vraci dolezite hodnoty pro prescasy. Prepocte vyrovnavaci obdobi, ktere je zadane.
        /// </summary>
        /// <param name="obdobi"></param>
        /// <returns>Struktura s nastavenymi vyrovnavacimi obdobimi pro prescasovou karu</returns>
        private void _vyrObd(ref StrZam zam, DateTime obdobi)
        {
            Zad_Obdobi = new TimeInterval();

            // When there are no attendance parameters, both split intervals cover the whole month.
            // The unit and the balancing interval are left at their defaults.
            if (zam.ParametryDochazky == null)
            {
                Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO = new TimeInterval(obdobi, obdobi.PosledniDen(), IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI = new TimeInterval(obdobi, obdobi.PosledniDen(), IntervalEdge.Closed, IntervalEdge.Closed, true, false);

                return;
            }

            _jednotka = zam.ParametryDochazky.PrescasyJednotka;
            Obdobi.value = obdobi;

            if (Jednotka == VYROVNAVACI_OBDOBI_TYP.MESICNI)//mesicni
            {
                Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI = new TimeInterval(obdobi, obdobi.PosledniDen(), IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO = new TimeInterval(obdobi, obdobi.PosledniDen(), IntervalEdge.Closed, IntervalEdge.Closed, true, false);

                var mesic_prvniho_vyr_obdobi = zam.ParametryDochazky.Prescasy1mesicVyrovnavacihoObdobi;
                var pocet_vyrovnavacich_obdobi = zam.ParametryDochazky.PrescasyPocetVyrovnavacichObdobi;

                if (mesic_prvniho_vyr_obdobi == 0 || pocet_vyrovnavacich_obdobi == 0)
                    return;

                // Integer division is used here. For example, 4 periods a year gives 3 months
                // each, while 5 periods gives 2 months each.
                var pocet_mesicu_v_jednom_vyr_obdobi = 12 / pocet_vyrovnavacich_obdobi;

                var mesic = mesic_prvniho_vyr_obdobi;

                // The search starts in the configured first month one year before the given
                // period. It steps forward until a window contains the period, so it can reach the
                // period only if the windows line up with it.
                var zac = new DateTime(obdobi.AddMonths(-12).Year, mesic, 1);
                var konec = zac.AddMonths(pocet_mesicu_v_jednom_vyr_obdobi - 1);

                while (true)
                {
                    if (zac <= obdobi && konec >= obdobi)
                    {
                        Zad_Obdobi = new TimeInterval(zac, konec, IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                        break;
                    }

                    zac = konec.AddMonths(1);
                    konec = zac.AddMonths(pocet_mesicu_v_jednom_vyr_obdobi - 1);
                }

                //pokud zacatek je pred nastupem zamestnance do organizace, tak se zarazi od nastupu.
                if (Zad_Obdobi.Start < zam.PracPom.Datum_nastupu.Value.PrvniDen())
                {
                    if (Zad_Obdobi.End >= zam.PracPom.Datum_nastupu.Value.PrvniDen())
                    {
                        Zad_Obdobi = new TimeInterval(zam.PracPom.Datum_nastupu.Value.PrvniDen(), Zad_Obdobi.End, IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                    }
                }
            }
            //pokud je to tydenni
            else if (Jednotka == VYROVNAVACI_OBDOBI_TYP.TYDENNI)
            {
                var datum_prvniho_vyr_obd = zam.ParametryDochazky.PrescasyStartDatum;

                //delka vyrovnavaciho obdobi v tydnech je fixni, pocatkem je datum prvniho vyrovnavaciho obdobi
                var delka_v_tydnech = zam.ParametryDochazky.PrescasyDelka;

                //poradove cislo vyrovnavaciho obdobi od data prvniho vyrovnavaciho obdobi po zadane obdobi:
                //pocet dnu deleno 7 je pocet tydnu, deleno delkou je pocet celych vyrovnavacich obdobi
                var poradiObdobiVRameciCeloRoku = (F_DateTime.DaysAfter(datum_prvniho_vyr_obd, obdobi) + 1) / 7 / delka_v_tydnech;

                //k datu prvniho vyrovnavaciho obdobi se pricte pocet celych obdobi, tim se ziska zacatek aktualniho obdobi
                var celkoveObdobi = datum_prvniho_vyr_obd.AddDays(poradiObdobiVRameciCeloRoku * delka_v_tydnech * 7);

                //zacatek v celkoveobdobi plus soucin delky * 7 minus 1
                Zad_Obdobi = new TimeInterval(celkoveObdobi, celkoveObdobi.AddDays(delka_v_tydnech * 7 - 1), IntervalEdge.Closed, IntervalEdge.Closed, true, false);

                //pokud zacatek tohodle obdobi spada do budoucnosti
                //tak musim posunout o delku v minulost
                if (Zad_Obdobi.Start > obdobi)
                {
                    // The computed start can fall after the given date. In that case the whole
                    // interval is moved back by one period length.
                    Zad_Obdobi.Move(-new TimeSpan(delka_v_tydnech*7, 0, 0, 0));
                }

                // vlozim zadane obdobi
                var rozmez = new TimePeriodCollection();
                rozmez.Add(Zad_Obdobi);

                //cely mesic zadaneho obdobi
                var neplatneObdobi = new TimeInterval(Obdobi.value, Obdobi.value.PosledniDen(), IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                var neplatne = new TimePeriodCollection();
                neplatne.Add(neplatneObdobi);
                
                //od mesice zadaneho obdobi odecitam vyrovnavaci obdobi
                var vysledek = new TimePeriodSubtractor<TimeRange>().SubtractPeriods(neplatne, rozmez);
                if (vysledek.Count > 0)
                {
                    Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO = new TimeInterval(Obdobi.value, vysledek[0].Start, IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                    Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI = new TimeInterval(vysledek[0].Start.AddDays(1), Obdobi.value.PosledniDen(), IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                }
                else
                {
                    // If nothing remains, the balancing period covers the month, and both halves
                    // are set to the full month.
                    Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO = neplatneObdobi;
                    Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI = neplatneObdobi;
                }
            }
        }
    }
}
