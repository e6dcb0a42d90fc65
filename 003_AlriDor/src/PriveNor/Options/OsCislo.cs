/*
 * Decimal option named "OsCislo" that holds a single value rather than a list. AllowedValues
 * returns a new empty list on every read.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    class OsCislo : Option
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
                return EDataType.Decimal;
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
                return "OsCislo";
            }
        }
    }
}
