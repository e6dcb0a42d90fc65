/*
 * Collects integer codes from the parameters pp_kod1 to pp_kod20 for the given period.
 */
using System;
using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Vrací seznam kodu penzijního připojištění
    /// </summary>
    public class F_PenzPripKody
    {
        /// <summary>
        /// Vraci seznam kodu penzijniho pripojisteni.
        /// </summary>
        public static List<int> Get(DateTime obdobi)
        {
            String ls_kod;
            int li_kod;
            List<int> ret = new List<int>();

            for (int i = 1; i <= 20; i++)
            {
                ls_kod = Parametr_cti.Get("pp_kod" + i, obdobi, 0).SafeTrim();
                // Blank or non-numeric values are skipped, so the list keeps parameter order, can
                // hold fewer than 20 codes, and keeps duplicates.
                if (int.TryParse(ls_kod, out li_kod))
                {
                    ret.Add(li_kod);
                }
            }
            return ret;
        }

    }
}
