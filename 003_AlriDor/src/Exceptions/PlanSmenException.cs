/*
 * Exception type with the standard constructor set. This includes the protected serialization
 * constructor, which lets runtime formatters rebuild instances.
 */
using System;
using System.Runtime.Serialization;

namespace AlriDor.Exceptions
{

    public class PlanSmenException : Exception
    {
        public PlanSmenException() { }
        public PlanSmenException(string message) : base(message) { }
        public PlanSmenException(string message, Exception innerException) : base(message, innerException) { }
        protected PlanSmenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
