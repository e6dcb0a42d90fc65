/*
 * Screens a header value in two stages. IsHeaderOk first rejects it if, after uppercasing and
 * removing spaces, it contains "JAVASCRIPT:". It then rejects it if the unchanged value contains a
 * '<' character or any listed encoded form of it. Returns true only when both stages pass.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.Security
{
    public class XSSFilter
    {
        public bool IsHeaderOk(string vyraz)
        {
            //Vrátí seznam stringů. Pokud se hodnota kterékoliv hodnoty z headeru nachází
            //v daném stringu, dojde k chybě.
            if (!_testuj_header_slova(vyraz)) return false;

            // This stage tests the original text, so each letter case of an encoding needs its own
            // entry in the list.
            foreach (string vyraz_k_testu in _vyrazyKTestu())
            {
                if (vyraz.Contains(vyraz_k_testu)) return false;
            }
            return true;
        }
        private bool _testuj_header_slova(string vyraz)
        {
            List<string> slova = new List<string>();
            slova.Add("JAVASCRIPT:");

            // Removing spaces after uppercasing means "java script:" is caught as well.
            vyraz = vyraz.ToUpper();

            foreach (string slovo in slova)
            {
                vyraz = _odstranuj_retezy(vyraz);
                if (vyraz.Contains(slovo)) return false;
            }
            return true;
        }
        private List<string> _vyrazyKTestu()
        {
            List<string> list = new List<string>();
            list.AddRange(_logickyMensi());
            return list;
        }
        /// <summary>
        /// Lists the literal '&lt;' and its percent, named-entity, decimal, hexadecimal and
        /// escape-sequence spellings, with varying zero padding and with and without ';'.
        /// </summary>
        private List<string> _logickyMensi()
        {
            return new List<string>()
            { 
                "<", "%3C",  "&lt", "&lt;", "&LT", "&LT;", 
                "&#60", "&#060", "&#0060", "&#00060", "&#000060", "&#0000060", "&#60;", "&#060;", "&#0060;", "&#00060;", 
                "&#000060;", "&#0000060;", 
                
                "&#x3c", "&#x03c", "&#x003c", "&#x0003c", "&#x00003c", "&#x000003c", "&#x3c;", "&#x03c;", "&#x003c;", 
                "&#x0003c;", "&#x00003c;", "&#x000003c;", "&#X3c", "&#X03c", "&#X003c", "&#X0003c", "&#X00003c", "&#X000003c", 
                
                "&#X3c;", "&#X03c;", "&#X003c;", "&#X0003c;", "&#X00003c;", "&#X000003c;", 
                "&#x3C", "&#x03C", "&#x003C", "&#x0003C", "&#x00003C", "&#x000003C", "&#x3C;", "&#x03C;", "&#x003C;", "&#x0003C;", 
                "&#x00003C;", "&#x000003C;", "&#X3C", "&#X03C", "&#X003C", "&#X0003C", "&#X00003C", "&#X000003C", 
                "&#X3C;", "&#X03C;", "&#X003C;", "&#X0003C;", "&#X00003C;", "&#X000003C;",
                "\\x3c", "\\x3C", "\\u003c", "\\u003C"
            };
        }
        private string _odstran_retez(string vyraz, string retez)
        {
            // Repeats until none remain, because a removal can join pieces into a new occurrence:
            // removing "ab" from "aabb" leaves "ab", which the next pass removes.
            while (vyraz.Contains(retez))
            {
                vyraz = vyraz.Replace(retez, "");
            }
            return vyraz;
        }
        private string _odstranuj_retezy(string vyraz)
        {
            vyraz = _odstran_retez(vyraz, " ");
            vyraz = _odstran_retez(vyraz, "&#x0D;");
            return vyraz;
        }
    }
}
