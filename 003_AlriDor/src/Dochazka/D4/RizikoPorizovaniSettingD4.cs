/*
 * Converts the risk time of one day into counted shifts for the employee's attendance. Enabled is
 * copied from the employee's attendance parameters at construction, and the day is found in the
 * attendance day data by exact date.
 */
using AlriDor.Extensions;
using System;
using System.Linq;

namespace AlriDor.Dochazka.D4 {
    public class RizikoPorizovaniSettingD4 {
        public RizikoPorizovaniSettingD4(DochazkaD4 dochazka) {
            this.Dochazka = dochazka;
            this.Enabled = dochazka.Zamestnanec.ParametryDochazky.RizikoPorizovaniEnabled;
        }

        public DochazkaD4 Dochazka { get; private set; }

        public bool Enabled { get; private set; }

        /// <summary>
        /// Vrátí počet započtených směn za den s rizikem (fond 8 hodin = 1 směna)
        /// </summary>
        public decimal? ZapocteneSmeny(DateTime adDen) {
            decimal? smeny = default(decimal?);

            DenD4 den = this.Dochazka.DataPoDnech.Dny.FirstOrDefault(aa => aa.Den == adDen);
            // Gives null when no day matches or the day has no risk time.
            if(den?.RizikoTS == null) {
                return smeny;
            }

            TimeSpan ts_fond = den.FondProR3TS.HoursUp();
            if(ts_fond == TimeSpan.Zero) {
                return smeny;
            }

            // Half of the rounded fund, truncated to whole minutes; risk time that reaches it
            // counts the whole fund in 8-hour shifts, so a 12-hour fund needs 6 hours of risk and
            // gives 1.5.
            TimeSpan ts_poloviny = TimeSpan.FromMinutes(Math.Truncate(ts_fond.TotalMinutes / 2));

            if(den.RizikoTS.Value >= ts_poloviny) {
                return ((decimal)ts_fond.TotalHours / 8);
            }

            return smeny;
        }
    }
}
