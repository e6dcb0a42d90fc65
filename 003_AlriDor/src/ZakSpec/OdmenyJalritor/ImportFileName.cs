/*
 * Maps a Sablona and NazevImportu pair onto the Excel import settings stored in a VariantaImportu:
 * the start row, the data layout, the import target, the reference item for premium tables and
 * MultipleRow. FileNameAtributy holds those two strings along with other file details. Its
 * Varianta getter builds a new VariantaImportu from the current property values each time it is
 * read. NazevImportu is tested on its own first. After that, Sablona selects a group, and the
 * NazevImportu values for that group are tested one by one. Any combination not listed returns an
 * object where everything except CilImportu keeps its default value.
 */
using System;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class FileNameAtributy
    {
        public string Sablona { get; set; }
        public string NazevImportu { get; set; }
        public string Duvod { get; set; }
        public string Stredisko { get; set; }
        public int? Davka { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }

        #region //Variant Exels        
        /// <summary>
        /// Nothing is cached, so changes made to a returned object are lost on the next read.
        /// Comparisons are ordinal and case-sensitive, except PROJEKT and PRODUKT, where Sablona is
        /// upper-cased first. For that reason Sablona must be non-null whenever NazevImportu misses
        /// the first chain and Sablona is not KS, IC, IS, OZ or RMKS, because ToUpper is then
        /// called on it.
        /// </summary>
        public VariantaImportu Varianta
        { 
            get {
                VariantaImportu variantaExcel = new VariantaImportu();
                // PorizovaniOdmen is the target for every case except the premium-table branches,
                // which replace it with PremTabulka.
                variantaExcel.CilImportu = CilImportuEnum.PorizovaniOdmen;

                
                // Names in this first chain, BEZNEMOC through CILOVE-ODMENY, win over any Sablona.
                // For example, NazevImportu "KM" with Sablona "KS" still gives layout KM starting
                // at row 2, and the KS group is never entered.
                if (NazevImportu == "BEZNEMOC")
                {
                    variantaExcel.ZpracovavatOdRadku = 2;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                } //   A Os.číslo | B Datum | C Dny
                
                else if (NazevImportu == "INVENTURY")
                {
                    // INVENTURY and INVENTURY-SRAZKY use the same layout as BEZNEMOC but set
                    // ZpracovavatOdRadku to 3 instead of 2.
                    variantaExcel.ZpracovavatOdRadku = 3;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                } // A Os.číslo | B Datum | C Dny

                else if (NazevImportu == "INVENTURY-SRAZKY")
                {
                    variantaExcel.ZpracovavatOdRadku = 3;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                } // A Os.číslo | B Datum | C Dny

                else if (NazevImportu == "MOD")
                {
                    variantaExcel.ZpracovavatOdRadku = 2;
                    // MOD and OSOH are the only names in this chain that use the
                    // SloupceAOsCisloBDataCduvod layout.
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBDataCduvod;
                } // A Os.číslo | B Datum | C Dny | D důvod

                else if (NazevImportu == "NAMATKOVE-INVENTURY")
                {
                    variantaExcel.ZpracovavatOdRadku = 2;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                } //   A Os.číslo | B Datum | C Dny

                else if (NazevImportu == "OSOH")
                {
                    variantaExcel.ZpracovavatOdRadku = 2;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBDataCduvod;
                } //   A Os.číslo | B Datum | C Dny | D důvod

                else if (NazevImportu == "ZAMENY")
                {
                    variantaExcel.ZpracovavatOdRadku = 2;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                } //   A Os.číslo | B Datum | C Dny

                else if (NazevImportu == "ZAMENY-SRAZKY")
                {
                    variantaExcel.ZpracovavatOdRadku = 2;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                } //   A Os.číslo | B Datum | C Dny

                else if (NazevImportu == "POJISTKY")
                {
                    variantaExcel.ZpracovavatOdRadku = 3;
                    // POJISTKY and KM each have a layout value that no other name uses.
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.Pojistky;
                }//  A Výplatní místo | D Os.číslo | B s. p. | C Obrat |E čistá mzda
                //Pojistky
                else if (NazevImportu == "KM")
                {
                    variantaExcel.ZpracovavatOdRadku = 2;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.KM;                    
                } // A Os.císlo | B DPC ujetí

                else if (NazevImportu == "CILOVE-ODMENY")
                {  
                    variantaExcel.ZpracovavatOdRadku = 2;
                    variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                } // A Os.číslo | B Datum | C Dny


                else if (Sablona == "KS")
                {
                    // Inside a Sablona group the ifs are separate statements, but they test
                    // different names, so at most one of them runs. A name with a matching Sablona
                    // that is not listed here, such as "KS-OTHER", falls through with
                    // ZpracovavatOdRadku 0 and the default layout value.
                    if (NazevImportu == "KS-DOPRODEJ" 
                        || NazevImportu == "KS-VYPRODEJ" 
                        || NazevImportu == "KS-SORTIMENT"
                        || NazevImportu == "KS-VYNOS")
                    {
                        variantaExcel.ZpracovavatOdRadku = 3;
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                    } // A Os.číslo | B Datum | C Dny

                    // KS-OUTLET and KS-SRAZKY use the same layout as the other KS names but start
                    // at row 2 instead of 3.
                    if (NazevImportu == "KS-OUTLET" || NazevImportu == "KS-SRAZKY")
                    {
                        variantaExcel.ZpracovavatOdRadku = 2; 
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                    } // A Os.číslo | B Datum | C Dny
                }

                else if (Sablona == "IC")
                {
                    if (NazevImportu == "IC-PREMIE")
                    {
                        variantaExcel.ZpracovavatOdRadku = 3;
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.AOsCisloBFData;
                    }//A Os.číslo | B Datum | F Dny
                    
                    if (NazevImportu == "IC-SORTIMENT")
                    {

                        variantaExcel.ZpracovavatOdRadku = 3;
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.SortimentIC;
                    }
                    
                    if (NazevImportu == "IC-PREMIOVA-TABULKA")
                    {
                        // The premium-table branches follow two patterns. IC and VO set
                        // ZpracovavatOdRadku to 10 and use CisloPM as the reference. IS, OZ, RMKS,
                        // PROJEKT, PRODUKT and ORR set it to 13 and use OsCislo.
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 10;
                        // ReferencniPolozkaPremTabulky is set only in premium-table branches. In
                        // every other case it keeps its default enum value.
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.CisloPM;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    } // A Doprodej | B Sortiment | C Výnos | D Outlet, referenční položka - cislopm   
                }

                else if (Sablona == "IS")
                {
                    if (NazevImportu == "IS-PREMIE")
                    {
                        variantaExcel.ZpracovavatOdRadku = 3;
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.AOsCisloBEData;
                    }

                    if (NazevImportu == "IS-PREMIOVA-TABULKA")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 13;
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.OsCislo;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    }

                }

                else if (Sablona == "OZ")
                {
                    if (NazevImportu == "OZ-PREMIOVA-TABULKA")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 13;
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.OsCislo;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    }

                    if (NazevImportu == "OZ-PREMIE")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.OZPREMIE;
                        variantaExcel.ZpracovavatOdRadku = 3;
                        // MultipleRow is set to 4 only for OZ-PREMIE, ORR-PREMIE and VO-PREMIE.
                        // Every other case leaves it at 0.
                        variantaExcel.MultipleRow = 4;
                    }
                }

                else if (Sablona == "RMKS")
                {
                    if (NazevImportu == "RMKS-PREMIOVA-TABULKA")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 13;
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.OsCislo;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    }

                    if (NazevImportu == "RMKS-PREMIE")
                    {
                        variantaExcel.ZpracovavatOdRadku = 2;
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                    }
                }

                else if (Sablona.ToUpper() == "PROJEKT")
                {
                    if (NazevImportu == "PROJEKT-PREMIOVA-TABULKA")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 13;
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.OsCislo;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    }

                }

                else if (Sablona.ToUpper() == "PRODUKT")
                {
                    if (NazevImportu == "PRODUKT-PREMIOVA-TABULKA")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 13;
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.OsCislo;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    }
                }

                else if (Sablona == "ORR_ROR" || Sablona == "ORR+ROR")
                {
                    // Both Sablona spellings, ORR_ROR and ORR+ROR, lead to the same NazevImportu
                    // checks.
                    if (NazevImportu == "ORR-PREMIOVA-TABULKA")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 13;
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.OsCislo;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    }

                    if (NazevImportu == "ORR-PREMIE")
                    {
                        variantaExcel.ZpracovavatOdRadku = 3;
                        // Unlike OZ-PREMIE and VO-PREMIE, which each have their own layout,
                        // ORR-PREMIE uses the general SloupceAOsCisloBData layout together with
                        // MultipleRow 4.
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.SloupceAOsCisloBData;
                        variantaExcel.MultipleRow = 4;
                    }
                }

                else if (Sablona == "VO")
                {
                    if (NazevImportu == "VO-PREMIOVA-TABULKA")
                    {
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.PremiovaTabulka;
                        variantaExcel.ZpracovavatOdRadku = 10;
                        variantaExcel.ReferencniPolozkaPremTabulky = ReferencniPolozkaEnum.CisloPM;
                        variantaExcel.CilImportu = CilImportuEnum.PremTabulka;
                    }

                    if (NazevImportu == "VO-PREMIE")
                    {
                        variantaExcel.ZpracovavatOdRadku = 3;
                        variantaExcel.UsporadaniDat = UsporadaniDatEnum.VOPREMIE;
                        variantaExcel.MultipleRow = 4;
                    }
                }

                // An unknown combination does not raise an error. The caller gets
                // ZpracovavatOdRadku 0, MultipleRow 0, default values for both layout and
                // reference, and CilImportu PorizovaniOdmen.
                return variantaExcel; 
            } 
        } 
        #endregion


    }

    /// <summary>
    /// Plain settings holder filled by the Varianta getter. Every property is publicly readable and
    /// writable.
    /// </summary>
    public class VariantaImportu
    {
        public int ZpracovavatOdRadku { get; set; }
        public UsporadaniDatEnum UsporadaniDat { get; set; }
        public CilImportuEnum CilImportu { get; set; }
        public ReferencniPolozkaEnum ReferencniPolozkaPremTabulky { get; set; }
        public int MultipleRow { get; set; }
    }

}
