/*
 * Plain data holder pairing a decimal value with a date; no validation or logic.
 */
using System;

namespace AlriDor.Pozadavky
{
    public class AnnualPodpis
    {
        public decimal OsCisloPodepsaneho { get; set; }
        public DateTime Datum { get; set; }
    }
}
