/*
 * Turns a string of hex digits into a 16-character hex string. Each digit is expanded to 4 bits,
 * the bit order inside each nibble is reversed, the bits are packed into bytes, and the result is
 * padded with zeros or cut to 16 characters.
 */
using System;
using System.Linq;
using AlriDor.Obecne;

namespace AlriDor.ZakSpec
{
    public class RenvenorKarta
    {
        [PBProxyMethod]
        public static string Konvertuj(string cislo_karty)
        {
            // Bytes string

            char[] charsCisloKarty = cislo_karty.ToCharArray();
            // Joining with spaces and then splitting again turns every character into its own hex
            // digit.
            cislo_karty = String.Join(" ", charsCisloKarty);
            string[] hexValuesSplit = cislo_karty.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Convert Hex To Binary

            String[] binary_strings = hexValuesSplit
                .Select(s => Convert.ToString("0123456789ABCDEF".IndexOf(s, StringComparison.InvariantCultureIgnoreCase), 2))
                .Select(s => s.PadLeft(4, '0')).ToArray(); //padding 4 'bits'

            // Reverse Each 4-Bit Binary & Combine To 32-Bit Binary

            for (int i = 0; i < binary_strings.Length; i++)
                binary_strings[i] = String.Join("", binary_strings[i].Reverse());

            // Example: "12" gives "0001" and "0010", which reverse to "1000" and "0100", forming
            // "10000100", that is 0x84.
            string binary = String.Join("", binary_strings);

            // Convert 32-Bit Binary To Hex

            String result = String.Join("", Enumerable.Range(0, (binary.Length / 8)).Select(i =>
                 Convert.ToByte(binary.Substring(i * 8, 8), 2).ToString("X2")));
            // Whole bytes only: an odd trailing digit is dropped, so "1" gives "0000000000000000"
            // and "12" gives "8400000000000000".
            return ((result + ("".PadLeft(16, '0'))).Substring(0, 16));
        }
    }
}
