/*
 * Single-valued String option named KodyProPozadavekNepritomnost; GetValue returns its raw text
 * unchanged, null included.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class KodyProPozadavekNepritomnost: Option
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
                // False, so GetListValues returns an empty list even when the text contains
                // commas; GetValue gives the whole text.
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "KodyProPozadavekNepritomnost";
            }
        }
    }
}
