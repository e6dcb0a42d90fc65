/*
 * Comma-separated Number list option named TypUzivatelePrtl, restricted to 0, 1 and 2.
 */
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class TypUzivatelePrtl : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                // GetListValues<int> turns "0, 2" into [0, 2] and throws OptionException for
                // "0,3", naming 3 as invalid.
                return new List<object>
                {
                    0, 1, 2
                };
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
                return true;
            }
        }

        public override string Name
        {
            get
            {
                return "TypUzivatelePrtl";
            }
        }
    }
}
