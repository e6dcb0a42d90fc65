/*
 * Result of a transfer call: a timestamp, a message and an exception. IsError depends only on
 * whether an exception is set.
 */
using System;

namespace AlriDor.Prenosy
{
    public class Response
    {

        public DateTime ResponseDateTime { get; set; }
        public string Message { get; set; }
        public bool IsError
        {
            get
            {
                return this.Exception != null;
            }
        }
        public Exception Exception { get; set; }
    }
}
