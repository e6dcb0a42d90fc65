/*
 * Maps the `rozpKateg` category to a one-letter code, but only when the pay parameter `spec` is
 * `v`. 920 or 820 give `p`, 921 or 821 give `a`, and 922 or 822 give `s`. Any other category, a
 * null category or another `spec` value gives `n`.
 */
using System;

using AlriDor.Data;



namespace AlriDor.Funkce
{
    public class Zj_stip
    {
        public static string Get(string rozpKateg)
        {
            string vratit = "n";
            if (ZjistiParMzdy.Get("spec").ToLower() == "v" && rozpKateg != null)
            {
                if (rozpKateg == "920" || rozpKateg == "820")
                {
                    vratit = "p";
                }
                else if (rozpKateg == "921" || rozpKateg == "821")
                {
                    vratit = "a";
                }
                else if (rozpKateg == "922" || rozpKateg == "822")
                {
                    vratit = "s";
                }
            }
            return vratit;
        }
    }
}
