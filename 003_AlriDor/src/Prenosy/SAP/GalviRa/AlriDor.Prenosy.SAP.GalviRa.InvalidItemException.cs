/*
 * Exception for a single bad input item, carrying the attribute name and the rejected value
 * alongside the message and error code passed to DataAPIException.
 */
using AlriDor.PriveNor;
using System;

#pragma warning disable CS1591

namespace AlriDor.Prenosy.SAP.GalviRa
{
    public class InvalidItemException : PriveNor.DataAPIException
    {
        public string Attribute;
        public string Value;

        public InvalidItemException(string aMessage, string aAttribute, string aValue, PriveNor.ErrCode aErrCode = PriveNor.ErrCode.None)
            : base(aMessage, aErrCode)
        {
            Attribute = aAttribute;
            Value = aValue;
        }
    }
}
