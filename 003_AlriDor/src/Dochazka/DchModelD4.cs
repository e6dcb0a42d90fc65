/*
 * Two property-only holders: PrescasyMzdoveKodyD4 with four optional integer codes, and
 * SumaProKodD4 pairing Kod and Zkratka with a duration and a decimal day count.
 */
using System;
using AlriDor.Obecne;

namespace AlriDor.Dochazka{
    public class PrescasyMzdoveKodyD4{
        public int? MzdKodBezny { get; set; }
        public int? MzdKodSobota { get; set; }
        public int? MzdKodNedele { get; set; }
        public int? MzdKodSvatek { get; set; }
    }

    public class SumaProKodD4{
        public int Kod { get; set; }
        public string Zkratka { get; set; }
        public TimeSpan Doba { get; set; }
        public decimal Dny { get; set; }
    }
}
