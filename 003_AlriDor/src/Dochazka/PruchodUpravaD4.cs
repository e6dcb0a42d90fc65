/*
 * Adjusts the held Dch_Casy.Str_Dch_Casy record in Uprava. It truncates the time to whole minutes,
 * adds one second unless the code is the global departure code, and fills ExtTerminal from the
 * matching global code entry.
 */
using System;
using System.Linq;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
{
    public class PruchodUpravaD4
    {
        private Dch_Casy.Str_Dch_Casy _pruchod;
        public Dch_Casy.Str_Dch_Casy Pruchod { get { return _pruchod; } }
        public PruchodUpravaD4(Dch_Casy.Str_Dch_Casy c)
        {
            _pruchod = c;
        }

        public Dch_Casy.Str_Dch_Casy Uprava()
        {
            _pruchod.Cas = new DateTime(_pruchod.Cas.Year, _pruchod.Cas.Month, _pruchod.Cas.Day, _pruchod.Cas.Hour, _pruchod.Cas.Minute, 0);

            // Example: 7:59:42 becomes 7:59:00, and then 7:59:01 for any code other than the
            // departure code.
            if (Globals.DchKody.KodOdchod != Pruchod.Kod)
                _pruchod.Cas = Pruchod.Cas.AddSeconds(1d);

            // When no code entry matches, ExtTerminal becomes null.
            _pruchod.ExtTerminal = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == Pruchod.Kod)?.ExtTerminal.EmptyStringToNull();

            return _pruchod;
        }
    }
}
