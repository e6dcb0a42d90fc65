/*
 * DateTime option named Obdobi that, unlike most options, can be validated through GetOptionValue
 * with aCheckValue set: the value must convert to a date on the first day of a month.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class Obdobi : Option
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
                return "Obdobi";
            }
        }

        /// <summary>
        /// Throws ArgumentException rather than OptionException, so a caller catching only
        /// OptionException misses these; a day-1 value passes at any time of day.
        /// </summary>
        public override void CheckValue<T>(T aValue)
        {
            DateTime? lDateTime = GetNullOrData.GetDateTime(aValue);
            if (lDateTime == null)
            {
                throw new ArgumentException(String.Format("Hodnota pro {0} musí být typu {1}.", Name, DataType));
            }
            else
            {
                if (lDateTime.Value.Day != 1)
                {
                    throw new ArgumentException("Hodnota pro " + Name + " musí být první den v měsíci.");
                }
            }
        }
    }
}
