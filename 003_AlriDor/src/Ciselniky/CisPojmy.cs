/*
 * Turns a payroll concept into a comma-separated string of wage codes. GetKody picks the source.
 * Gross and net wage use the zapoc_hruba or zapoc_cista flag in ciselnik, and the other concepts
 * look up rows by a fixed Czech name in cis_pojmy. Both paths read the codes through _nactiKody.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Exceptions;

namespace AlriDor.Ciselniky
{
    public class CisPojmy
    {
        public enum Pojmy
        {
            HrubaMzda,
            CistaMzda,
            PriplatekOsobni,
            PriplatekZaVedeni,
            PriplatekZvlastni,
            OdmenyAPremieKody,
            NeplacenyPrescas,
            Exekuce,
        }

        /// <summary>
        /// An empty concept name is rejected before the name is written into the query text between
        /// apostrophes.
        /// </summary>
        private static string _getKody(string pojem)
        {
            if (String.IsNullOrEmpty(pojem))
                throw new System.ArgumentNullException(pojem);

            return _nactiKody("select kod from cis_pojmy where nazev='" + pojem + "' and kod IS NOT NULL");
        }

        /// <summary>
        /// Reads the first column of every row as a short, with 0 passed as the default, and joins
        /// the values. For example, codes 10, 12 and 15 give "10,12,15", and no rows give "".
        /// </summary>
        private static string _nactiKody(string sql)
        {
            if (String.IsNullOrEmpty(sql))
                throw new System.ArgumentNullException(sql);

            StringBuilder kody = new StringBuilder();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    short kod = GetNullOrData.GetInt16(dr, 0, 0);
                    kody.Append(kod);
                    kody.Append(",");
                }
                dr.Close();
            }

            // Drops the comma appended after the last code; the length check keeps an empty result
            // from failing.
            if (kody.Length > 0)
            {
                kody = kody.Remove(kody.Length - 1, 1);
            }
            return kody.ToString();
        }

        private static string _getKodyMzdy(Pojmy pojem)
        {
            string zapocitat = "zapoc_hruba";
            // Any concept other than CistaMzda, which from GetKody means HrubaMzda, uses the
            // gross-wage flag.
            if (pojem == Pojmy.CistaMzda)
                zapocitat = "zapoc_cista";

            return _nactiKody("select kod from ciselnik where " + zapocitat + "=1");
        }

        public static string GetKody(Pojmy pojem)
        {
            // Every member of Pojmy has its own branch, so the final empty result is reached only
            // for values cast from numbers outside the enum.
            if (pojem == Pojmy.HrubaMzda || pojem == Pojmy.CistaMzda)
            {
                return _getKodyMzdy(pojem);
            }
            else if (pojem == Pojmy.OdmenyAPremieKody)
            {
                return _getKody("Odměny a prémie - kódy");
            }
            else if (pojem == Pojmy.PriplatekOsobni)
            {
                return _getKody("Příplatek osobní");
            }
            else if (pojem == Pojmy.PriplatekZaVedeni)
            {
                return _getKody("Příplatek za vedení");
            }
            else if (pojem == Pojmy.PriplatekZvlastni)
            {
                return _getKody("Příplatek zvláštní");
            }
            else if (pojem == Pojmy.NeplacenyPrescas)
            {
                return _getKody("Neplac. přesčas");
            }
            else if (pojem == Pojmy.Exekuce)
            {
                return _getKody("Exekuce");
            }
            else
            {
                return "";
            }
        }
    }
}
