/*
 * The constructor stores the DochazkaD4 and a minute count, captures the PELBEREX_VARIANTA flag,
 * and then loads code pairs and a maximum limit from parameters. Enabled requires all four inputs:
 * at least one pair, a positive minute count, a positive Preruseni code from DchKody, and a
 * positive limit. Outside that variant nothing is loaded, so the pair list stays empty and Enabled
 * is false.
 */
using AlriDor.Dochazka.D4;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka
{
    public class PreruseniGenerovaniSettingsD4
    {
        private bool _pelberex_varianta;
        public DochazkaD4 Dochazka { get; internal set; }
        public List<Tuple<int, int>> KodoveParyProPreruseni { get; internal set; } = new List<Tuple<int, int>>();
        public PreruseniGenerovaniSettingsD4(DochazkaD4 dochazka, int prestavka_po_min)
        {
            Dochazka = dochazka;
            PrestavkaPoMinutach = prestavka_po_min;
            // The flag is captured once, before _load runs, so later changes to the global value
            // do not affect this instance.
            _pelberex_varianta = ParametryDochazky.PELBEREX_VARIANTA;
            _load();
        }
        public int? KodPreruseni
        {
            get
            {
                // A missing entry or a Vyr_kod of zero or less yields null, which disables the
                // setting.
                var ret = Dochazka.DchKody.FirstOrDefault(aa => aa.Ident == (int)DchKodIdent.Preruseni)?.Vyr_kod ?? 0;
                if (ret > 0)
                    return ret;

                return null;
            }
        }
        public bool Enabled
        {
            get
            {
                if (KodoveParyProPreruseni.Count > 0
                    && PrestavkaPoMinutach > 0
                    && KodPreruseni != null
                    && MaxLimitProPreruseni > 0
                )
                {
                    return true;
                }

                return false;
            }
        }
        public int PrestavkaPoMinutach { get; internal set; }
        public int MaxLimitProPreruseni { get; internal set; }
        private void _load()
        {
            KodoveParyProPreruseni = new List<Tuple<int, int>>();
            if (_pelberex_varianta)
            {
                var str = Parametry.ParametrCti("PřerušeniNaPřestavkuKódy");
                // An empty parameter returns early, so MaxLimitProPreruseni stays zero and Enabled
                // stays false.
                if (string.IsNullOrEmpty(str))
                    return;

                try
                {
                    // A parse failure is rethrown as InvalidOperationException that names the
                    // parameter and keeps the original exception as the inner one.
                    var t = AlriDor.Extensions.StringExtensions.SplitTwoDimensional<int, int>(str, new[] { ',' }, new[] { '-' });
                    KodoveParyProPreruseni.AddRange(t);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Hodnota parametru PřerušeniNaPřestavkuKódy je neplatná", ex);
                }

                // The limit is read only after the pairs have parsed successfully.
                MaxLimitProPreruseni = Parametry.ParametrCti<int>("PřerušeniNaPřestavkuMaxLimit");
            }
        }
    }
}
