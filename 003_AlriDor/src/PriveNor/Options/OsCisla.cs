/*
 * String option named "OsCisla" that holds a single value rather than a list. AllowedValues
 * returns a new empty list on every read.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class OsCisla : Option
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
                return "OsCisla";
            }
        }
    }
}
