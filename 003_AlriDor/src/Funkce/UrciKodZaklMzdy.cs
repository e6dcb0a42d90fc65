/*
 * Derives an employee's basic-wage code in three stages, each able to overwrite the one before.
 * First, `Zj_stip` gives `p` (722), `a` or `s` (721), or `n`. In the `n` case the wage kind
 * `druh_mzdy` may be loaded from the category table when `PrenosDochazky.Irez` is `a`. Second, a
 * known `TypMzdy` replaces the code, choosing the `j` variant where the wage kind is `j`. Third,
 * when the parameter `dop_kod_na_udp` is `a`, a positive `mzd_pol` from the employment kind table
 * wins. For example, `n` with wage kind `j` and `TypMzdy` 0 gives 112, while `p` with `TypMzdy` 2
 * gives 151.
 */
using System;
using System.Collections.Generic;

using AlriDor.Dochazka;
using AlriDor.Obecne;
using AlriDor.Data;




namespace AlriDor.Funkce
{
    public class UrciKodZaklMzdy
    {
        /// <summary>
        /// Zjistí kód ZM podle kateg. druhu mzdy a pracovního pomeru
        /// </summary>
        public static int Get(ref StrZam zam)
        {
            int vracKod = 0;
            // The wage kind defaults to `r`. Only the value `j` changes the codes chosen below.
            string dm = "r";

            string zjstip = Zj_stip.Get(zam.PracPom.RozpKateg);

            if (zjstip == "n")
            {
                if (PrenosDochazky.Irez == "a")
                {
                    if (zam.PracPom.PracKateg != null)
                    {
                        // The wage kind is looked up only when a category is set. If the lookup
                        // returns null it falls back to `r`; otherwise it is trimmed so a padded
                        // `j` still matches.
                        dm = SqlPrikaz.ExecuteScalarString(true, "select druh_mzdy from p_kateg where cis_kat=" + zam.PracPom.PracKateg.ToString(), "");
                    }
                    if (dm == null)
                    {
                        dm = "r";
                    }
                    else
                    {
                        dm = dm.Trim();
                    }
                }

            }
            else
            {
                if (zjstip == "p") { vracKod = 722; }
                else { vracKod = 721; }
            }

            if (zam.PracPom.TypMzdy != null)
            {
                // `TypMzdy` values other than 0, 1, 2, 6 and 7 leave the code from the first stage
                // unchanged.
                switch (zam.PracPom.TypMzdy.GetValueOrDefault())
                {
                    case 0:
                        if (dm == "j")
                        {
                            vracKod = 112;
                        }
                        else
                        {
                            vracKod = 111;
                        }
                        break;
                    case 1:
                        if (dm == "j")
                        {
                            vracKod = 122;
                        }
                        else
                        {
                            vracKod = 121;
                        }
                        break;
                    case 2:
                        vracKod = 151;
                        break;
                    case 6:
                        vracKod = 135;
                        break;
                    case 7:
                        vracKod = 134;
                        break;
                    default:
                        break;
                }
            }

            if (Parametr_cti.Get("dop_kod_na_udp").ToLower() == "a")
            {
                int? kod = SqlPrikaz.ExecuteScalarInt32("select cis_druh_pom.mzd_pol " +
                                          " from prac_pom, cis_druh_pom " +
                                          " where prac_pom.os_cislo = " + SqlPrikaz.ValueToString(zam.Os_cislo) +
                                          " and prac_pom.cislo_pom = " + SqlPrikaz.ValueToString(zam.PracPom.Cislo_pom) +
                                          " and prac_pom.druh_pom_j = cis_druh_pom.uziv_druh", -1);
                // Only a positive `mzd_pol` overrides the code. Null, 0 or the -1 default leave
                // the earlier result in place.
                if (kod > 0 && kod != null)
                {
                    vracKod = (int)kod;
                }
            }

            return vracKod;
        }

    }
}
