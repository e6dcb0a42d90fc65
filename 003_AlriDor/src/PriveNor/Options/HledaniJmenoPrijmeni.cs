/*
 * String option whose PersonalNumbers returns os_cislo values from pracovnici whose surname or
 * first name starts with the given text, ignoring letter case. An empty or missing value adds no
 * filter and returns every row.
 */
using AlriDor.Data;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.Options
{
    public class HledaniJmenoPrijmeni : OptionEmployees
    {
        /// <summary>
        /// Null until the first read; the query then runs once per instance, so later JsonValue
        /// changes are not seen.
        /// </summary>
        private List<decimal> _personalNumbers;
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
                return "HledaniJmenoPrijmeni";
            }
        }

        public override List<decimal> PersonalNumbers
        {
            get
            {
                if (_personalNumbers == null)
                {
                    var lUpper = "UPPER";

                    _personalNumbers = new List<decimal>();

                    string selectStatement = @"SELECT os_cislo FROM pracovnici";

                    var lValue = GetValue<string>();
                    if (!string.IsNullOrEmpty(lValue))
                    {
                        // Both sides pass through UPPER, so ToLower has no effect on matching, and
                        // doubling single quotes keeps the value inside the literal; example: ab'c
                        // becomes UPPER('ab''c%') and matches names starting with AB'C.
                        selectStatement += " where (" + lUpper + " (prijmeni) like " + lUpper + "('"+ lValue.ToLower().Replace("'", "''") + "%') or " + lUpper + " (jmeno) like " + lUpper + "('"+ lValue.ToLower().Replace("'", "''") + "%'))";
                    }

                    IDataReader reader = null;
                    try
                    {
                        reader = SqlPrikaz.ExecuteReader(selectStatement);
                        while (reader.Read())
                        {
                            var lPersonalNumber = (decimal)GetNullOrData.GetDecimal(reader, "os_cislo");
                            _personalNumbers.Add(lPersonalNumber);
                        }
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            if (!reader.IsClosed)
                            {
                                reader.Close();
                            }
                            reader.Dispose();
                        }
                    }
                }
                // Unlike EvidStavZam, no 0 is added, so an empty result comes back as an empty
                // list.
                return _personalNumbers;
            }
        }
    }
}
