/*
 * Looks up a worker's supervisor and subordinates in the table sap, which refers to itself: a
 * row's supervisor_pernr holds the pernr of its supervisor's row, and results are returned as
 * os_cislo values. GetNadrizeny joins the worker's row to the row whose pernr matches its
 * supervisor_pernr. GetPodrizene starts with an empty list and hands it to get_podrizene, which
 * adds direct subordinates and, unless only direct ones are asked for, recurses depth-first into
 * each subordinate it newly added.
 */
using System;
using System.Collections.Generic;
using AlriDor.Data;

namespace AlriDor.Systemizace
{
    public class SystemizaceRenvenor
    {
        /// <summary>
        /// Returns the os_cislo of the row whose pernr equals the given worker's supervisor_pernr;
        /// the 0 argument is passed through to ExecuteScalar unchanged.
        /// </summary>
        public static decimal GetNadrizeny(decimal os_cislo)
        {
            ParametryPrikazu prikazParam = new ParametryPrikazu(){
                new VelmeZoOsCislo (os_cislo)
            };

            return SqlPrikaz.ExecuteScalar<decimal>("select n.os_cislo from sap p, sap n where p.os_cislo = @os_cislo and p.supervisor_pernr = n.pernr", 0, ref prikazParam);
        }

        public static List<decimal> GetPodrizene(decimal os_cislo, bool jenPrime)
        {
            List<decimal> result = new List<decimal>();
            // The list goes in by ref and is shared across every recursion level, so it collects
            // the whole result and also serves as the visited set.
            get_podrizene(ref result, os_cislo, jenPrime);
            return result;

        }
        /// <summary>
        /// Zjistí všechny podřízené pracovníka
        /// </summary>
        /// <param name="result">seznam, do kterého se přidávají nalezení podřízení</param>
        /// <param name="os_cislo">os.číslo pracovníka</param>
        /// <param name="jenPrime">pokud true, vrací jen přímé podřízené, jinak vrací i podřízené podřízených</param>
        private static void get_podrizene(ref List<decimal> result, decimal os_cislo, bool jenPrime)
        {
            ParametryPrikazu prikazParam = new ParametryPrikazu(){
                new VelmeZoOsCislo (os_cislo)
            };

            // Fetches every row whose supervisor_pernr equals the pernr of the worker's own row,
            // i.e. its direct subordinates.
            List<decimal> lista = SqlPrikaz.ExecuteScalarList<decimal>("select p.os_cislo from sap p, sap n where n.os_cislo = @os_cislo and p.supervisor_pernr = n.pernr", 0, ref prikazParam, true);
            // Walks backwards so that RemoveAt does not shift the entries that have not been
            // checked yet.
            for (int i = lista.Count - 1; i >= 0; i--)
            {
                decimal idx= lista[i];
                // Drops 0, the worker itself and anyone already collected; this keeps numbers
                // unique and stops endless recursion when supervisor links form a loop, e.g. A
                // under B and B under A.
                if (idx == 0 || idx == os_cislo || result.Contains (idx))
                {
                    lista.RemoveAt(i);
                    continue;
                }
            }
            result.AddRange(lista);

            // Only the numbers added at this level are expanded, so each subordinate is queried at
            // most once.
            if (!jenPrime)
            {
                foreach (decimal podr in lista)
                {
                    get_podrizene(ref result, podr, jenPrime);
                }
            }
        }
    }
}
