using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Syncfusion.DocIO.DLS;

namespace AlriDor.Dokument
{
    /// <summary>
    /// Vysledek kontroly slucovacich poli (MERGEFIELD) sablony.
    /// </summary>
    public class WordFieldsValidationResult
    {
        /// <summary>Vsechna slucovaci pole dokumentu.</summary>
        public List<string> Pole { get; } = new List<string>();

        /// <summary>Pole, jejichz nazev neni platny identifikator (pismena, cislice, podtrzitko, tecka).</summary>
        public List<string> NeplatnaPole { get; } = new List<string>();

        public bool JeValidni => NeplatnaPole.Count == 0;
    }

    /// <summary>
    /// Kontroluje slucovaci pole Word dokumentu; dokument se nemeni.
    /// </summary>
    public class WordFieldsValidator
    {
        private static readonly Regex PlatnyNazev = new Regex(@"^[\p{L}_][\p{L}\p{N}_.]*$");

        public WordFieldsValidationResult Validate(WordDocument dokument)
        {
            var vysledek = new WordFieldsValidationResult();
            vysledek.Pole.AddRange(dokument.MailMerge.GetMergeFieldNames());
            vysledek.NeplatnaPole.AddRange(vysledek.Pole.Where(p => !PlatnyNazev.IsMatch(p)));
            return vysledek;
        }
    }
}
