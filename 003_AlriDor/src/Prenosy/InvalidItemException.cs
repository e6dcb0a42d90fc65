/*
 * Exception that carries the attribute name and the offending value of an invalid item, in
 * addition to the message and error code passed to the base exception.
 */
using System;

namespace AlriDor.Prenosy
{
    public class InvalidItemException : AlriDor.PriveNor.DataAPIException
    {
        public string Attribute;
        public string Value;
        public InvalidItemException(string aMessage, string aAttribute, string aValue, AlriDor.PriveNor.ErrCode aErrCode = AlriDor.PriveNor.ErrCode.None) : base(aMessage,aErrCode)
        {
            Attribute = aAttribute;
            Value = aValue;
        }
    }
}
