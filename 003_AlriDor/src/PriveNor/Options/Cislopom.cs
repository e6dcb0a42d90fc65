/*
 * Single-valued Number option named CisloPom; Option.GetValue parses its text with int.Parse and
 * converts the result to the requested type.
 */
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    class CisloPom : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                // An empty list makes GetValue skip the allowed-values check, so any integer,
                // negatives included, is accepted.
                return new List<object>();
            }
        }

        public override EDataType DataType
        {
            get
            {
                return EDataType.Number;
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
                return "CisloPom";
            }
        }
    }
}
