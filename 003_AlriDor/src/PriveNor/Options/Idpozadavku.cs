/*
 * Single-valued Number option named IdPozadavku; GetValue parses its text with int.Parse and
 * converts the result to the requested type.
 */
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class IdPozadavku : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                // Empty, so no allowed-values check runs and any integer is accepted.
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
                return "IdPozadavku";
            }
        }
    }
}
