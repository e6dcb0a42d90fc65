/*
 * Exception type with the three usual Exception constructors plus a settable integer SerialID that
 * callers can attach to the error.
 */
using System;

namespace AlriDor.Funkce
{
    public class DBArchException : Exception
    {
        public DBArchException()
        {

        }

        public DBArchException(string message)
            : base(message)
        {
        }

        public DBArchException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public int SerialID { get; set; }
    }
}
