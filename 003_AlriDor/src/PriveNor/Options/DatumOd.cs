/*
 * Single-valued DateTime option named DatumOd; GetValue reads its text as a 17-character
 * date-time, first padding a 10-character date with " 000000".
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class DatumOd : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                // Empty, so GetValue checks only that the text parses, not which date it gives.
                return new List<object>();
            }
        }

        public override EDataType DataType
        {
            get
            {
                return EDataType.DateTime;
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
                return "DatumOd";
            }
        }
    }
}
