/*
 * String option named "PozadavkyZadatel" that holds a single value rather than a list.
 * AllowedValues lists nine fixed strings, from "vse" to "primy_vcetne_ved", built anew on each
 * read. Matching them is left to the Option base.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class PozadavkyZadatel : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                return new List<object>()
                {
                    "vse",
                    "kvyrizeni",
                    "mekvyrizeni",
                    "mnouresene",
                    "mnouresene_kvyrizeni",
                    "mepozadavky",
                    "jenmepozadavky",
                    "primy",
                    "primy_vcetne_ved"
                };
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
                return "PozadavkyZadatel";
            }
        }
    }
}
