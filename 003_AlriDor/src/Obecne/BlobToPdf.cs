using System.Data;
using System.IO;
using System.Text;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Načtení uložených PDF souborů
    /// </summary>
    public class BlobToPdf
    {
        /// <summary>
        /// Výplatní lístek
        /// </summary>
        /// <param name="id">Parametr identifikátoru výplatního lístku</param>
        /// <returns>Pole byte symbolizující PDF soubor</returns>

        public static byte[] VyplatniListek(int id)
        {
            // id is an int, so only a number can be joined into the query text.
            return Data.SqlPrikaz.ExecuteScalarBlob("SELECT informace FROM archiv_vl_blob WHERE id_vl = " + id);
        }

        /// <summary>
        /// Metoda kontroluje zda obsah souboru obsahuje zadaný text.
        /// </summary>
        /// <param name="pathFile">Parametr určující cestu k souboru</param>
        /// <param name="searchString">Parametr určující hledaný text</param>
        /// <returns>True = pokud soubor text obsahuje, false = pokud soubor text neobsahuje</returns>
        public static bool ContainsString(string pathFile, string searchString)
        {
            var foundStringSequence = false;
            var bytes = File.ReadAllBytes(pathFile);
            var searchBytes = Encoding.UTF8.GetBytes(searchString); // to get the UTF-8 bytes of the search string

            // A plain byte-by-byte scan, so it also works on binary files such as PDF; the text
            // must match its UTF-8 bytes exactly.
            for (int i = 0; i <= bytes.Length - searchBytes.Length; i++)
            {
                // searchBytes[0] throws when searchString is empty.
                if (bytes[i] == searchBytes[0])
                {
                    for (int j = 0; j < searchBytes.Length; j++)
                    {
                        if (bytes[i + j] != searchBytes[j]) break;
                        if (j == searchBytes.Length - 1)
                        {
                            foundStringSequence = true;
                            break;
                        }
                    }
                }

                if (foundStringSequence) break;
            }

            return foundStringSequence;
        }
    }
}
