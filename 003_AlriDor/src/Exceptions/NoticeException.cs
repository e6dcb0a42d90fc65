/*
 * Exception that can carry either a string tag or an inner exception, never both, because no
 * constructor accepts all three. `F_RodneCislo` throws it with an inner exception when a birth
 * date cannot be built.
 */
using System;


namespace AlriDor.Exceptions
{
    [AuthorAttribute("MD", "2008-05-13")]
    public class NoticeException : Exception
    {
        string _ExceptionTag;
        public NoticeException() { }
        public NoticeException(string message) : base(message) { }
        public NoticeException(string message, string tag) : base(message)
        {
            this._ExceptionTag = tag;
        }
        public NoticeException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Null unless the message-and-tag constructor was used.
        /// </summary>
        public string ExceptionTag
        {
            get
            {
                return _ExceptionTag;
            }
        }
    }
}
