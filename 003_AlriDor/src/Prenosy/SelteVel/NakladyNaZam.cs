/*
 * Splits the company-paid social (code 998) and health (code 999) insurance for one month across
 * individual employments using RozpPojFirmy. It keeps one result table per insurance type, and Get
 * adds up the amounts for a single employment.
 */
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Data;
using System.Linq;

namespace AlriDor.Prenosy.SelteVel
{
    class NakladyNaZam
    {
        private DataTable lnv_DataSP;
        private DataTable lnv_DataZP;
        private RozpPojFirmy lnv;

        public NakladyNaZam(DateTime ad_mesic, ref string as_error)
        {
            // The company range runs from the first to the last entry of PlatnePodniky; an empty
            // array makes First throw.
            int[] podniky = ViceIco.PlatnePodniky();
            lnv = new RozpPojFirmy();
            lnv.id_min_podnik = podniky.First();
            lnv.id_max_podnik = podniky.Last();

            lnv_DataSP = new DataTable();
            lnv_DataZP = new DataTable();

            // If the social split fails, the health split is not attempted. The error text goes
            // back to the caller through as_error, and Get then sums whatever tables were filled.
            if (!lnv.RozdelA(998, "PP", 3, ad_mesic, false, false, false, "", ref lnv_DataSP, ref as_error))
            {
                return;
            }

            if (!lnv.RozdelA(999, "PP", 3, ad_mesic, false, false, false, "", ref lnv_DataZP, ref as_error))
            {
                return;
            }
        }

        /// <summary>
        /// Each table is scanned linearly. When rows repeat, the last matching row's castka is
        /// used, and a missing employment contributes 0.
        /// </summary>
        public decimal Get(decimal os_cislo, short cislo_pom)
        {            
            int i;

            decimal socPoj, zdravPoj;

            socPoj = 0;
            for (i = 0; i < lnv_DataSP.Rows.Count; i++)
            {
                if (os_cislo == lnv_DataSP.Rows[i]["os_cislo"].SafeDecimal()
                    && cislo_pom == lnv_DataSP.Rows[i]["cislo_pom"].SafeInt16()
                    )
                {
                    socPoj = (decimal)lnv_DataSP.Rows[i]["castka"].SafeDecimal();
                }

            }

            zdravPoj = 0;
            for (i = 0; i < lnv_DataZP.Rows.Count; i++)
            {
                if (os_cislo == lnv_DataZP.Rows[i]["os_cislo"].SafeDecimal()
                    && cislo_pom == lnv_DataZP.Rows[i]["cislo_pom"].SafeInt16()
                    )
                {
                    zdravPoj = (decimal)lnv_DataZP.Rows[i]["castka"].SafeDecimal();
                }

            }

            return socPoj + zdravPoj;
        }
    }
}
