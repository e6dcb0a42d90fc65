/*
 * Exception type thrown by the structure lookups for invalid input values.
 */
using System;

namespace BelnoTro
{
    public class wcfException : Exception
    {
        public wcfException(string message) : base(message) { }
    }
}
