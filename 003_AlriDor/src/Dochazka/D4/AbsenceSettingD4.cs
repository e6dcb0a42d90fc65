using System;
using System.Collections.Generic;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Všeobecná sada parametrů pro některá zpracování pro dodavatele D4.
    /// </summary>
    public class AbsenceSettingD4
    {
        /// <summary>
        /// Čte absence od zpracovávaného období omezeně s parametrem <see cref="NacitatOd"/>.
        /// </summary>
        public Nullable<DateTime> NacitatOd { get; internal set; }
        /// <summary>
        /// Kódy absence, pro které se má zohlednit operace.
        /// </summary>
        public List<Int16> KodyAbs { get; internal set; }
        /// <summary>
        /// Vlastnost vrací zda je nastavení skutečnně nastavené k zohlednění při operacích.
        /// </summary>
        public bool Zpracovat
        {
            get
            {
                // The setting counts as active only when a start period is set and at least one
                // absence code is listed. A null code list throws here instead of reading as
                // inactive.
                return NacitatOd.HasValue && KodyAbs.Count > 0;
            }
        }
        /// <summary>
        /// Konstruktor objektu.
        /// </summary>
        /// <param name="nacitatOd"><see cref="NacitatOd"/></param>
        /// <param name="kody"><see cref="KodyAbs"/></param>
        public AbsenceSettingD4(Nullable<DateTime> nacitatOd, List<Int16> kody)
        {
            // The code list is stored as given, so later changes made by the caller to that list
            // also show through KodyAbs.
            this.NacitatOd = nacitatOd;
            this.KodyAbs = kody;
        }
    }
}
