using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AlriDor.Dokument;

namespace AlriDor.Obecne
{
    public partial class SignProcessing
    {
        /// <summary>
        /// Adds a signature field over each signature mark found in the document ({sign1} .. {sign9}
        /// when no marks are given): the field takes the mark's name without braces and a 150×50 box
        /// whose bottom edge is the bottom of the mark, as PDF.GetPozicePodpisu places it. Marks not
        /// found and fields already present are skipped. The document itself is changed and returned.
        /// </summary>
        public static PDF AddSignatureFields(PDF pdf, List<string> znacky)
        {
            if (znacky == null)
                znacky = Enumerable.Range(1, 9).Select(i => "{sign" + i + "}").ToList();
            List<string> existujici = pdf.FieldKeys;
            foreach (string znacka in znacky)
            {
                string nazev = znacka.Trim('{', '}');
                if (existujici.Contains(nazev))
                    continue;
                PDF.SearchResult pozice = pdf.GetPozicePodpisu(znacka);
                if (pozice == null)
                    continue;
                pdf.AddSignatureField(pozice.Strana, nazev, pozice.Pozice);
                existujici.Add(nazev);
            }
            return pdf;
        }
    }
}
