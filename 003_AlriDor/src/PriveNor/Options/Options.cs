/*
 * Declares two string-typed options, CasDo and CasOd, built the same way: an empty AllowedValues
 * list, a single value rather than a list of values, and a Name equal to the class name. The two
 * classes differ only in that Name string, so a caller that looks options up by Name tells them
 * apart only by that text.
 */
using System;
using System.Collections.Generic;
using AlriDor.Data;

namespace AlriDor.PriveNor.Options
{
    class CasDo : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                // A fresh empty list is built on every read, so a caller that adds to the returned
                // list changes nothing the option keeps.
                return new List<object>();
            }
        }

        public override EDataType DataType
        {
            get
            {
                return EDataType.String;
            }
        }

        public override bool IsListOfValues
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "CasDo";
            }
        }
    }

    class CasOd : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                return new List<object>();
            }
        }

        public override EDataType DataType
        {
            get
            {
                return EDataType.String;
            }
        }

        public override bool IsListOfValues
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "CasOd";
            }
        }
    }
}
