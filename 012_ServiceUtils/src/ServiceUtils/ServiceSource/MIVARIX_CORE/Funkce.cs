/*
 * Exports the current value of one prac_pom column for a single contract. It points the shared
 * AlriDor.Globals.Db at the "mzdy" database and reads the column through BelnoTro.ZdrojZprac. When
 * a value exists, it builds an ExportOsCislo update record and passes it to
 * CoreZprac.ZpracujZaznam. Audit lines mark the start and end of the function and of the record
 * processing.
 */
using ServiceUtils;
using System;
using BelnoTro;
using AlriDor.Systemizace;

namespace ServiceUtils.ServiceSource.MIVARIX_CORE
{
    public class Funkce
    {
        /// <summary>  
        /// Aktualizuje polozku v prac_pom podle zadaneho sloupce
        /// </summary>  
        /// <param name="aOsCislo">os.číslo zaměstnance</param>  
        /// <param name="aCisloPom">číslo pracovního poměru</param>       
        /// <param name="aSloupec">název sloupce</param>             
        /// <date>26.6.2017</date>
        public static void F_UpdateContract(decimal aOsCislo, short aCisloPom, string aSloupec)
        {
            // vytvoreni/otevreni databaze
            AlriDor.Globals.Db = AlriDor.Data.DatabasePodleParam.Create("mzdy");

            // Nullable copies are needed because the export record's key fields take nullable
            // values.
            decimal? ld_osCislo = aOsCislo;
            short? li_cisloPom = aCisloPom;

            // prac_pom
            string ls_tab = "prac_pom";

            MiroRix.ZapisAudit("Function | UpdateContract | Start |");

            // ziskani hodnoty zadaneho sloupce z prac_pom
            string ls_hodnota = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, aSloupec);

            // A null value means no export record is built; the function still writes the closing
            // audit line.
            if (ls_hodnota != null)
            {

                ExportItemStav li_stav = ExportItemStav.Pridat;
                li_stav = ExportItemStav.Aktualizovat;


                ExportOsCislo Structdata;
                Structdata = new ExportOsCislo();
                {
                    Structdata.OsCislo = ld_osCislo;
                    Structdata.Cislo_pom = li_cisloPom;
                    Structdata.Tabulka = ls_tab;
                    Structdata.Stav = li_stav;
                    // The value is joined into the filter without quotes. For example, OsCislo
                    // 123, contract 1, column col and value 40 give "os_cislo=123 and cislo_pom=1
                    // and col=40".
                    Structdata.Podminka = "os_cislo=" + ld_osCislo + " and cislo_pom=" + li_cisloPom + " and " + aSloupec + "=" + ls_hodnota;
                    // The record carries only the new value and the column name, and no old value.
                    Structdata.Polozky = new ExportOsCisloItem() { Nove = ls_hodnota, Sloupec = aSloupec };
                };

                MiroRix.ZapisAudit("Contract | " + "Aktualizovat" + " | Tab: prac_pom |" + Structdata.Podminka + " | Start |");
                CoreZprac.ZpracujZaznam(Structdata, -1);

                // podle vysledku sklada chybovou hlasku
                string ls_vysl = "";
                // An empty or "OK" result writes the end audit line for the record. Any other
                // result gets the " AllContract | " prefix and is thrown, which skips the final
                // audit line.
                if (String.IsNullOrEmpty(ls_vysl) || ls_vysl == "OK")
                {
                    MiroRix.ZapisAudit("Contract | " + "Aktualizivat" + " | Tab: prac_pom |" + Structdata.Podminka + " | End |");
                }
                else
                {
                    ls_vysl = " AllContract | " + ls_vysl;
                    throw new Exception(ls_vysl);
                }



            }

            // The closing audit line is written both after a processed record and when the column
            // value was null.
            MiroRix.ZapisAudit("Function | UpdateContracts | End |");
        }  
    }
}
