/*
 * Groups a TimeInterval with three durations (Vykazano, NadFond and Prescas). All four are set by
 * the constructor and remain writable afterwards.
 */
using Itenso.TimePeriod;
using System;

namespace AlriDor.Dochazka
{
    public class TydnyProZkraceneUvazkyD4
    {
        public TydnyProZkraceneUvazkyD4(TimeInterval interval, TimeSpan vykazano, TimeSpan nad_fond, TimeSpan prescas)
        {
            Interval = interval;
            Vykazano = vykazano;
            NadFond = nad_fond;
            Prescas = prescas;
        }
        public TimeInterval Interval { get; set; }
        public TimeSpan Vykazano { get; set; }
        public TimeSpan NadFond { get; set; }
        public TimeSpan Prescas { get; set; }
    }
}
