using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4
    {
        private void _prescasyPrepare()
        {
            int iCasFondStr; //suma fondů pracovníka ve vyrovnávacím období
            int iCasCasPlneStr; //suma skutečného času v plné pracovní době pracovníka
            int? iDelkaNeplac = null;

            PrescasyPrepare.DelkaLimitNeplacenych = PrescasySetting.LimitNeplacenych;
            PrescasyPrepare.PrescasKProplCelkem = new List<PrtlPrescasyD4Res>();
            PrescasyPrepare.ZakladPrescasuZeZapornehoPrevoduZMinObdobi = new PrtlPrescasyD4Res();


            TimeSpan tsFondNadUvazek = FondNadUvazekDoPlnehoZakonnehoFondu;
            iCasFondStr = (int)tsFondNadUvazek.TotalMinutes;
            // A negative fund difference would make overtime negative, so it is clamped to zero.
            if (iCasFondStr < 0) iCasFondStr = 0;

            iCasCasPlneStr = (int)DataPoDnech.Sumy.RozdilTS.TotalMinutes;

            PresUvazek = new TimeSpan();
            if (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this))
            {
                PresUvazek = TimeSpan.FromMinutes((int)PrescasyPrepare.TydnyProZkraceneUvazky.Sum(aa => aa.NadFond.TotalMinutes));
            }
            else if (iCasFondStr > 0)
            {
                // The reduced-hours overtime is the smaller of the time worked and the fund above
                // the contract, for example worked 300 and fund 240 gives 240.
                PresUvazek = (iCasCasPlneStr < iCasFondStr) ? TimeSpan.FromMinutes(iCasCasPlneStr) : TimeSpan.FromMinutes(iCasFondStr); //nejnižší z hodnot: suma odpracovaného času vyrovnávacího období a fondu
            }
            // Weekly processing may add up negative weeks, so the result is clamped to zero.
            if (PresUvazek.TotalMinutes < 0) PresUvazek = new TimeSpan();


            if (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this))
            {
                PrescasyPrepare.DelkaZbytekLimitNeplacenych = 0;
                PrescasyPrepare.DelkaZbytekLimitNeplacenych = 0;
            }
            else
            {
                if (PrescasySetting.LimitNeplacenych > 0)
                {
                    //související
                    iDelkaNeplac = 0;
                    PrescasyPrepare.DelkaZbytekLimitNeplacenych = PrescasySetting.LimitNeplacKPocatkuObdobi;
                    // In January nothing is carried from the previous month, so the yearly running
                    // figure starts at zero.
                    int iDelkaPredchMesic = DatOd.PrvniDen().Month == 1 ? 0 : RocniPrescas(DatOd.PrvniDen().AddMonths(-1));
                    // The previous month's yearly overtime plus this period's difference, beyond
                    // the reduced-hours overtime, uses up the unpaid limit; for example, 100 + 500
                    // against 400 leaves 200 used, and a limit of 600 then leaves 400.
                    if (iDelkaPredchMesic + (int)DataPoDnech.Sumy.RozdilTS.TotalMinutes > PresUvazek.TotalMinutes) iDelkaNeplac = ((iDelkaPredchMesic + (int)DataPoDnech.Sumy.RozdilTS.TotalMinutes) - (int)PresUvazek.TotalMinutes);
                    iDelkaNeplac = PrescasySetting.LimitNeplacenych - iDelkaNeplac;
                    if (iDelkaNeplac < 0) iDelkaNeplac = 0;
                }
                // When no unpaid limit is set, the remainder stays null, and the later subtraction
                // is then skipped.
                PrescasyPrepare.DelkaZbytekLimitNeplacenych = iDelkaNeplac;
            }


            if (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this) == false)
            {
                var cPrescas = PrescasyNabidkaKProplaceni(null, true);
                PrescasyPrepare.HodinyNavic = _hod_navic_zprac(ref cPrescas);
                PrescasyPrepare.KonsolidovaneRozdily = cPrescas;


                PrescasyPrepare.ZakladPrescasu = new List<PrtlPrescasyD4Res>();
                var colPresKProplNabidka = PrescasyPrepare.KonsolidovaneRozdily.Clone(); //kopie kolekce


                if (colPresKProplNabidka.Sum(a => a.Delka) > 0)
                {
                    //odečtení zbývajícího limitu neplacených přesčasů
                    if (PrescasyPrepare.DelkaZbytekLimitNeplacenych > 0)
                    {
                        // The remaining unpaid limit is removed from the offered overtime before
                        // anything is selected for payment.
                        colPresKProplNabidka = colPresKProplNabidka.Subtract(PrescasyPrepare.DelkaZbytekLimitNeplacenych.Value);
                    }
                }


                int iKPropl = colPresKProplNabidka.Sum(a => a.Delka);

                if (iKPropl != 0)
                {
                    colPresKProplNabidka.ForEach(aa =>
                    {
                        //pokud má položka přípdané částí k proplacení
                        if (aa.DelkaKProplaceni > 0) //pracovník si zde určil, kolik proplatit na danou položku
                        {
                            var objPrescas = aa.Clone<PrtlPrescasyD4Res>();
                            objPrescas.DelkaKProplaceni = aa.DelkaKProplaceni;
                            PrescasyPrepare.PrescasKProplCelkem.Add(objPrescas); //povinně proplatit
                        }
                        else
                        {
                            // Overtime is forced to payment when it is paid monthly or when the
                            // total-overtime mode is used; in other cases only the remainder still
                            // offered by the employee may be paid.
                            if (PrescasySetting.ProplatitPrescasPoMesicich(aa.Datum) || PrescasySetting.PrescasTyp == SumaPrescasuEnum.vse) //pokud jsou převody počítány po měsících a je požadavek aby se proplácel všechen přesčas, nebo jsou převody počítány celkově (nepočítají se po měsících). V ostatních případech (převody po měscích a nechat si převést) může pracovník určit, kolik chce proplatit.
                            {
                                //a pokud už nebyla určena k proplacení 
                                int iUrceno = PrescasyPrepare.PrescasKProplCelkem.Where(bb => bb.Datum == aa.Datum && bb.PracStr == aa.PracStr).Sum(kk => kk.DelkaKProplaceni);
                                // The amount already marked for payment for the same date and work
                                // code is subtracted, so repeated passes never offer the same
                                // minutes twice.
                                int iDelkaUrceno = aa.Delka - iUrceno;
                                if (iDelkaUrceno != 0)
                                {
                                    var objPrescas = aa.Clone<PrtlPrescasyD4Res>();
                                    objPrescas.Delka = iDelkaUrceno;
                                    objPrescas.DelkaKProplaceni = iUrceno; //to co již bylo vybráno k proplacení se již k proplacení nenabízí
                                    PrescasyPrepare.PrescasKProplCelkem.Add(objPrescas); //povinně proplatit
                                    PrescasyUrceneKPropl.Add(objPrescas);
                                }
                            }
                            else if (PrescasySetting.NabizetVseKProplaceni && PrescasySetting.ProplatitPoslMesicVO(aa.Datum) == true && PrescasySetting.RucneVybranoKProplaceni == false)
                            {
                                // This branch counts only what is already in the
                                // chosen-for-payment list, not the whole payment list, and it
                                // applies only to items whose month is the current period.
                                int iUrceno = PrescasyUrceneKPropl.Where(bb => bb.Datum == aa.Datum && bb.PracStr == aa.PracStr).Sum(kk => kk.DelkaKProplaceni);
                                int iDelkaUrceno = aa.Delka - iUrceno;
                                if (iDelkaUrceno != 0 && aa.Datum.PrvniDen() == Obdobi)
                                {
                                    //musí to být stejné jak v KonsoPres jde si to očistit v nabidce PF
                                    var objPrescas = aa.Clone<PrtlPrescasyD4Res>();
                                    objPrescas.Delka = iDelkaUrceno;
                                    objPrescas.DelkaKProplaceni = iDelkaUrceno; //to co již bylo vybráno k proplacení se již k proplacení nenabízí
                                    PrescasyUrceneKPropl.Add(objPrescas);
                                    PrescasyPrepare.PrescasKProplCelkem.Add(objPrescas);
                                }
                            }
                        }
                    });

                    //pokud je to posílané s duplicitním polem tak se vyloučí
                    if (PrescasyUrceneKPropl?.Count > 1)
                    {
                        // Duplicates are detected by a composite key of the amount, time and date
                        // fields, so two entries that agree on all of them collapse into one even
                        // when they are distinct objects.
                        var uniqueItems = new HashSet<string>();
                        PrescasyUrceneKPropl = PrescasyUrceneKPropl.Where(p => uniqueItems.Add(
                                $"{p.Delka}|{p.PracStr}|{p.CasZbyva}|{p.DelkaZbyva}|{p.CasKProplaceni}|{p.DelkaKProplaceni}|{p.Cas}|" + (p.Datum.ToString("yyyy-MM-dd"))))
                                .ToList();
                    }

                    if (PrescasyPrepare?.PrescasKProplCelkem?.Count > 1)
                    {
                        var uniqueItems = new HashSet<string>();
                        PrescasyPrepare.PrescasKProplCelkem = PrescasyPrepare.PrescasKProplCelkem.Where(p => uniqueItems.Add(
                                $"{p.Delka}|{p.PracStr}|{p.CasZbyva}|{p.DelkaZbyva}|{p.CasKProplaceni}|{p.DelkaKProplaceni}|{p.Cas}|" + (p.Datum.ToString("yyyy-MM-dd"))))
                                .ToList();
                    }


                    if (PrescasySetting.VyrovnavaciObdobi.KonecVO == DatDo)
                    {
                        // The base is rebuilt from the consolidated differences only on the last
                        // day of the balancing period, ordered by date and work code.
                        PrescasyPrepare.ZakladPrescasu = AlriDor.Extensions.ObjectExtensions.Clone(PrescasyPrepare.KonsolidovaneRozdily.Where(aa => aa.Datum >= PrescasySetting.VyrovnavaciObdobi.ZacVO && aa.Datum <= PrescasySetting.VyrovnavaciObdobi.KonecVO).OrderBy(aa => aa.Datum).ThenBy(aa => aa.PracStr).ToList());
                    }

                    // A negative total would mean the negative differences outweigh the positive
                    // ones, so nothing is paid and the list is emptied.
                    if (PrescasyPrepare.PrescasKProplCelkem.Sum(aa => aa.DelkaKProplaceni) < 0)
                    {
                        PrescasyPrepare.PrescasKProplCelkem.Clear(); //pokud je kladné, tak vadí zápornné - ty se počítají
                    }

                    if (PrescasyUrceneKPropl.Sum(aa => aa.DelkaKProplaceni) < 0)
                    {
                        PrescasyUrceneKPropl.Clear(); //pokud je kladné, tak vadí zápornné - ty se počítají
                    }



                    // Each item that is paid is subtracted from the overtime base for its work
                    // code, so the base keeps only the unpaid part.
                    PrescasyPrepare.PrescasKProplCelkem.ForEach(aa =>
                    {
                        //odečtení zákl. prod
                        PrescasyPrepare.ZakladPrescasu = PrescasyPrepare.ZakladPrescasu.Subtract(aa.PracStr, aa.DelkaKProplaceni);
                    });

                    //porovnat, zda je možné udělat záporný převod pracovní doby z minulého období
                    int iMinObdobi = PrescasyPrevedene.Sum(aa => aa.Delka);
                    // A negative carry-over from the previous period creates a base item capped at
                    // the amount to be paid; for example, a carry-over of -300 with 120 to pay
                    // gives 120.
                    if (iMinObdobi < 0 && iKPropl > 0)
                    { // na udělání kladného přesčasu
                      //vytvořit položku, která je obdobná jako položka se zápornými hodinami
                        int iZaporne = Math.Abs(iMinObdobi);
                        if (iZaporne > iKPropl) iZaporne = iKPropl;
                        PrescasyPrepare.ZakladPrescasuZeZapornehoPrevoduZMinObdobi = new PrtlPrescasyD4Res { Delka = iZaporne, DelkaKProplaceni = iZaporne, PracStr = Zamestnanec.PracPom.Prac_str };
                    }
                }


                if (MimoradnaOdmenaMistoPrescasuSettings.Enabled)
                {
                    // Data for the bonus paid instead of overtime are built from a fresh offer,
                    // not from the list reduced above.
                    MimoradnaOdmenaMistoPrescasu.Data = PrescasyMimoradnaOdmena(PrescasyNabidkaKProplaceni(null, false), PrescasyMimoradnaOdmenaUlozeno);
                }
            }

        }
    }
}
