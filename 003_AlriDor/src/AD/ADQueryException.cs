/*
 * Exception for failed directory queries that can carry an optional text tag alongside the message
 * and inner exception. The tag is read back through ExceptionTag.
 */
using System;

namespace AlriDor.AD
{
    public class ADQueryException : Exception
    {
        /// <summary>
        /// Null unless one of the two tag-taking constructors is used.
        /// </summary>
        private String _ExceptionTag;

        public ADQueryException()
        { }

        public ADQueryException(String message) : base(message) { }

        public ADQueryException(String message, String tag) : base(message)
        {
            _ExceptionTag = tag;
        }

        public ADQueryException(String message, Exception inner) : base(message, inner) { }

        public ADQueryException(String message, Exception inner, String tag) : base(message, inner)
        {
            _ExceptionTag = tag;
        }

        public String ExceptionTag
        {
            get { return _ExceptionTag; }
        }
    }
}
