/*
 * Single-valued String option named OblastDat; GetValue hands back its raw text unchanged, with no
 * parsing or checking.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    class OblastDat : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                // Empty, so no text is rejected; GetValue even returns a null value as is.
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
                return "OblastDat";
            }
        }
    }
}
