using System;
using System.Collections.Generic;

namespace AlriDor.Funkce
{
    /// <summary>
    /// struktura pracovni_fond (CasovyMesicniFond); it stands in KSPGenesis.cs too, which stays out of the build as the
    /// second copy of StrPracdnySvatky and StrDelkySmen (the classes of StrLib.cs are built).
    /// </summary>
    public struct StrCasovyMesicniFond
    {
        public StrPracdnySvatky PracdnySvatky;
        /// <summary>
        /// Reset sets this to 0, so a reset fond reads as zero hours rather than unknown.
        /// </summary>
        public Decimal? Fond; // : odpracované hodiny
        /// <summary>
        /// Reset sets this to 0.
        /// </summary>
        public Int32? Cdny; //Celkový počet dní

        /// <summary>
        /// As an out parameter, every field must be assigned before return. Counters start at 0
        /// rather than null, and Ddny starts as an empty list, so callers can add to them directly.
        /// </summary>
        public static void Reset(out StrCasovyMesicniFond ret)
        {
            ret.PracdnySvatky = new StrPracdnySvatky();
            ret.Cdny = 0;
            ret.Fond = 0;
            ret.PracdnySvatky.Prac = 0;
            ret.PracdnySvatky.Svat = 0;
            ret.PracdnySvatky.Prhod = 0;
            ret.PracdnySvatky.Svhod = 0;
            ret.PracdnySvatky.Ddny = new List<StrDelkySmen>();
            ret.PracdnySvatky.ChHodn = "";
            ret.PracdnySvatky.ChText = "";
        }
    }
}
