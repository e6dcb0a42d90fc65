/*
 * Exception that carries an optional integer `Code`. `Code` stays 0 unless the message-and-code
 * constructor is used.
 */
using System;

namespace AlriDor.Exceptions
{
    public class LoginException : Exception
    {
        private int _code;
        public LoginException() { }
        public LoginException(string message) : base(message) { }
        public LoginException(string message, int code) : this(message) { _code = code; }
        public int Code { get { return _code; } }
    }
}
