using System;
using System.Security.Principal;

namespace AlriDor.Pozadavky
{
    [Author("XX", "17.7.2009")]
    public class PozadavekPrava
    {

        //Žádost se ptá na právo zpracovat záznam z kalendáře.
        //Vzhledem k povolení na změnu záznamu a jeho editaci se bude rozhodovat v závislosti na datu tohoto záznamu.
        //Superuser může editovat vždy
        public static bool KalendarPravoNaDen(bool superuser, DateTime vybrObdobi, DateTime den)
        {

            // Superuser skips the date checks completely.
            if (superuser)
            {
                return true;
            }

            // Both bounds must hold: a date earlier than either the selected period or
            // Globals.AktObdobi is refused. A date equal to a bound passes, since the comparison
            // is strict.
            if (den < vybrObdobi || den < Globals.AktObdobi)
            {
                return false;
            }

            return true;
        }
    }
}
