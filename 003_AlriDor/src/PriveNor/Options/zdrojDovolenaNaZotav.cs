/*
 * Single-valued Boolean option named ZdrojDovolenaNaZotav, read through Option.GetValue.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    class ZdrojDovolenaNaZotav : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                return new List<object>
                {
                    true, false
                 };
            }
        }

        public override EDataType DataType
        {
            get
            {
                // GetValue parses with bool.TryParse, so true or false in any letter case is
                // accepted and anything else, including blank text, throws OptionException.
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
                return "ZdrojDovolenaNaZotav";
            }
        }
    }
}
