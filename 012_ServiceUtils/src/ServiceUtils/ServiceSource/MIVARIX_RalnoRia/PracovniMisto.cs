using OKbaseService.ServiceReferenceOrganizacniStruktura;
using System;

namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia
{
    /// <summary>
    /// Třída pro objekt PracovniMisto
    /// </summary>
    public class PracovniMisto
    {
        /// <summary>
        /// metoda vraci objekt typu PracovniMistoType vcetne doplnene hodnoty na staničeback 
        /// na základě as_dbsloupec ukazujícího na doplňovaný sloupec
        /// </summary>
        /// <param name="as_dbsloupec">název databázového sloupce v tabulce zam_pris</param> 
        /// <param name="as_hodnota">hodnota načtená z databáze která bude doplněna</param>  
        /// <param name="ao_pm">jednotlivý záznam z databáze pracovník</param> 
        /// <returns>objekt typu PracovniMistoType</returns>
        /// <date>30.3.2017</date>
        public PracovniMistoType SetData(string as_dbsloupec, string as_hodnota, PracovniMistoType ao_pm)
        {
            string ls_sloupecDB = as_dbsloupec.Trim();

            if (as_hodnota == null)
                as_hodnota = "";

            string ls_data = as_hodnota.Trim();

            switch (ls_sloupecDB)
            {
                case "id_pracmist":
                    ao_pm.kodMista = ls_data;

                    // The position code must be numeric; an empty or non-numeric value throws a
                    // FormatException after kodMista is already set.
                    int li_kodMista = Convert.ToInt32(ls_data);

                    // bude se ptat pouze pokud se vrací existující místo, při zrušeném v době poslední systemizace se nevolá
                    if (BelnoTro.ZdrojZprac.IsPracMistFromSystemizace(li_kodMista, true))
                    {
                        string ls_stredisko = BelnoTro.ZdrojZprac.StrediskoFromPracMistAtrib(li_kodMista); // funkce neumi jinak pracovat s aktualnim datasetem

                        // The owning unit code is only filled when a cost centre was found;
                        // otherwise kodVedeneJednotky keeps its previous value.
                        if (!string.IsNullOrEmpty(ls_stredisko))
                        {
                            DataZprac loData = new DataZprac();
                            ao_pm.kodVedeneJednotky = loData.KodVedeneOJ(li_kodMista, ls_stredisko);
                        }
                    }
                    break;
                // The other columns copy the trimmed text unchanged, dates included, so date
                // formatting is whatever the database string holds.
                case "naz_pracmist":
                    ao_pm.nazevMista = ls_data;
                    break;
                case "datum_od":
                    ao_pm.datumVznikuMista = ls_data;
                    break;
                case "datum_do":
                    ao_pm.datumZanikuMista = ls_data;
                    break;

                default:
                    break;
            }

            return ao_pm;
        }
    }
}
