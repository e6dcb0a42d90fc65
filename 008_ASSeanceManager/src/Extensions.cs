/*
 * ReplaceAt returns a copy with one character swapped; null throws ArgumentNullException, an
 * out-of-range index IndexOutOfRangeException.
 */
using System;

namespace ASSeanceManager
{
    public static class Extensions
    {
        public static string ReplaceAt(this string input, int index, char newChar)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            char[] chars = input.ToCharArray();
            chars[index] = newChar;
            return new string(chars);
        }
    }
}
