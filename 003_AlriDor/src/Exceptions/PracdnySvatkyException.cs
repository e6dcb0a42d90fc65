/*
 * Exception type with the usual message and inner-exception constructors. It also has a protected
 * serialization constructor so serialized instances can be restored.
 */
using System;

using System.Runtime.Serialization;


namespace AlriDor.Exceptions
{
    public class PracdnySvatkyException : Exception
    {
        public PracdnySvatkyException() { }
        public PracdnySvatkyException(string message) : base(message) { }
        public PracdnySvatkyException(string message, Exception innerException) : base(message, innerException) { }
        protected PracdnySvatkyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
