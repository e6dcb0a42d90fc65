/*
 * Derives values from the wrapped DochazkaD4 on every property read. KodOdchod and KodPrichod look
 * up codes in its DchKody list by identifier. PlanovanyOdchod takes the last recorded passage for
 * today's date and adds the matching shift length and, when it applies, the first configured
 * break. CasOdchodu formats that time for display.
 */
using System;
using System.Linq;
using AlriDor.Dochazka.D4;
using TimeSpan = System.TimeSpan;

namespace AlriDor.Dochazka
{
    public class NabidkaVlozeniPoslOdchoduD4
    {
        private DochazkaD4 _doch;
        public NabidkaVlozeniPoslOdchoduD4(DochazkaD4 doch)
        {
            _doch = doch;
        }
        public int KodOdchod
        {
            get
            {
                var kodOdchod = _doch.DchKody.FirstOrDefault(aa => aa.Ident == (int)DchKodIdent.Odchod)?.Vyr_kod ?? 0;
                // A missing entry and a Vyr_kod of zero are treated alike, and both throw.
                if (kodOdchod == 0)
                    throw new Exception("V číselníku docházkových kódů chybí kód pro odchod");

                return kodOdchod;
            }
        }

        public int KodPrichod
        {
            get
            {
                var kodOdchod = _doch.DchKody.FirstOrDefault(aa => aa.Ident == (int)DchKodIdent.Prichod)?.Vyr_kod ?? 0;
                // Same lookup rule as KodOdchod, applied to the Prichod identifier.
                if (kodOdchod == 0)
                    throw new Exception("V číselníku docházkových kódů chybí kód s identifikací příchod");

                return kodOdchod;
            }
        }

        public DateTime? PlanovanyOdchod
        {
            get
            {
                var posl = _doch.GetPosledniPruchod(DateTime.Now.Date);
                if (posl.HasValue)
                {
                    var cas = posl.Value.Cas;
                    // Uses the shift whose DenPrisl equals the passage's date. With no such shift
                    // the length is zero, and the result is the passage time itself.
                    var osl_delka = _doch.Smeny.FirstOrDefault(aa => aa.DenPrisl == cas.Date)?.Delka ?? new TimeSpan();
                    cas = cas.Add(osl_delka);
                    // Example: a passage at 6:00 with an 8:00 shift, a first interval of 6:00 and
                    // a break of 0:30 gives 14:30. The break is added only when the shift is
                    // strictly longer than the interval and the break length is positive.
                    if (osl_delka > _doch.PrestavkySettings.PrvniIntervalPodleNastaveni && _doch.PrestavkySettings.PrvniDelkaPodleNastaveni > new TimeSpan())
                    {
                        cas = cas.Add(_doch.PrestavkySettings.PrvniDelkaPodleNastaveni);
                    }

                    return cas;
                }

                return null;
            }
        }

        public string CasOdchodu
        {
            get
            {
                var odchod = PlanovanyOdchod;
                if (odchod != null)
                    return odchod.Value.ToString("HH:mm");

                // An empty string, not null, means there is no passage for today.
                return string.Empty;
            }
        }
    }
}
