/*
 * Exception type that offers only a parameterless constructor and a message constructor.
 */
using System;


namespace AlriDor.Exceptions
{
    [AuthorAttribute("MD", "2006-10-25")]
    public class ChybaException : Exception
    {
        public ChybaException() { }
        public ChybaException(string message) : base(message)
        {
        }
    }
}
