using BelnoTro;
using OKbaseService.ServiceReferenceZamestnanec;
using System;
using System.Linq;

namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia
{
    /// <summary>
    /// Třída pro objekt Zamestnanec
    /// </summary>
    public class Zamestnanec
    {
        /// <summary>
        /// metoda vraci objekt typu ZamestnanecType vcetne doplnene hodnoty na staničeback 
        /// na základě as_dbsloupec ukazujícího na doplňovaný sloupec
        /// </summary>
        /// <param name="as_dbsloupec">název databázového sloupce v tabulce zam_pris</param> 
        /// <param name="as_hodnota">hodnota načtená z databáze která bude doplněna</param>  
        /// <param name="ao_zam">jednotlivý záznam z databáze pracovník</param> 
        /// <returns>objekt typu ZamestnanecType</returns>
        /// <date>07.02.2016</date>
        public ZamestnanecType SetData(string as_dbsloupec,  string as_hodnota, ZamestnanecType ao_zam)
        {
            // The column name is trimmed, so padded names from a column list still match a case
            // below; a null name throws here.
            string ls_sloupecDB = as_dbsloupec.Trim();

            // A null value becomes empty, so a field set from missing data is cleared to "" rather
            // than left null.
            if (as_hodnota == null)
                as_hodnota = "";

            string ls_data = as_hodnota.Trim();

            // Column names outside this list are ignored and the object comes back unchanged.
            switch (ls_sloupecDB)
            {
                case "os_cislo":
                    ao_zam.osobniCislo = ls_data;
                    break;
                case "prijmeni":
                    ao_zam.prijmeni = ls_data;
                    break;
                case "jmeno":
                    ao_zam.jmeno = ls_data;
                    break;
                case "titul":
                    ao_zam.titulPred = ls_data;
                    break;
                case "titul_za":
                    ao_zam.titulZa = ls_data;
                    break;             
                default:
                    break;
            }

            return ao_zam;
        }


        /// <summary>
        /// metoda vraci objekt typu ZamestnanecType vcetne doplnenych hodnot na stani DataContractu 
        /// na zaklade osobniho cisla zamestnance
        /// </summary>
        /// <param name="aOsCislo">osobní číslo zaměstnance</param> 
        /// <param name="ao_zam">jednotlivý záznam z databáze pracovník</param> 
        /// <returns>objekt typu ZamestnanecType</returns>
        /// <date>07.02.2016</date>
        public ZamestnanecType SetData(decimal aOsCislo, ZamestnanecType ao_zam)
        {
            // Each name here is matched by position to the same slot in o_param, so the order must
            // match what GetPolozky fills.
            string[] ls_dbsloupec = new string[] { "os_cislo", "jmeno", "prijmeni", "titul", "titul_za" };

            // pole pro ulozeni vysledku
            object[] o_param = new object[5];

            // zalozeni instance objektu Zamestnanec
            Zamestnanec loZamestnanec = new Zamestnanec();
            string ls_data = "";

            // ziskani zakladnich informaci o zamestnanci
            AlriDor.Funkce.Pracovnik.GetPolozky(aOsCislo, ls_dbsloupec, out o_param);

            // The loop is bounded by the column list, so o_param must hold at least five entries
            // after the call.
            for (int i = 0; i < ls_dbsloupec.Count<string>(); i++)
            {
                // DBNull from the database is mapped to "" so the string setter never receives a
                // DBNull.
                if (o_param[i] == DBNull.Value)
                    ls_data = "";
                else
                    ls_data = Convert.ToString(o_param[i]);

                ao_zam = loZamestnanec.SetData(Convert.ToString(ls_dbsloupec[i]), ls_data, ao_zam);
            }

            return ao_zam;
        }
    }
}
