/*
 * Single-valued Boolean option named Puvodni, read through Option.GetValue.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    class Puvodni : Option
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
                // GetValue accepts only true or false, in any letter case, and throws
                // OptionException for other text, empty text included.
                return EDataType.Boolean;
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
                return "Puvodni";
            }
        }
    }
}
