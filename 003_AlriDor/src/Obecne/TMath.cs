/*
 * Rounds decimals with midpoints away from zero; for example, Round(2.5m) gives 3 and
 * Round(1.245m, 2) gives 1.25, where banker's rounding would give 2 and 1.24.
 */
using System;
using System.Web;
using AlriDor.Funkce;

namespace AlriDor.Obecne
{
    public class TMath
    {
        /// <summary>
        /// funkce pro zaokrouhlovani
        /// </summary>
        public static decimal Round(decimal number, int places)
        {
            return Math.Round(number, places, MidpointRounding.AwayFromZero);
        }

        
        public static decimal Round(decimal number)
        {
            return Math.Round(number, MidpointRounding.AwayFromZero);
        }

    }
}
