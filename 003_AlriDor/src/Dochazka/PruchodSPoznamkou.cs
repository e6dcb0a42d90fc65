/*
 * Holds a code with its name and abbreviation, a time and a note. ZkratkaNazev joins the
 * abbreviation and name with a space, and CasT formats the time as day, month, year, hours and
 * minutes.
 */
using System;

namespace AlriDor.Dochazka
{
    public class PruchodSPoznamkou
    {
        public int Kod { get; set; }
        public string NazevKodu { get; set; }
        public string Zkratka { get; set; }
        public string ZkratkaNazev { get { return Zkratka + " " + NazevKodu; } }
        public DateTime Cas { get; set; }
        public string CasT { get { return Cas.ToString("d.M.yyyy HH:mm"); } }
        public string Poznamka { get; set; }
    }
}
