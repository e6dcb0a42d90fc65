/*
 * Builds a filter expression as JSON text through chained calls. Each condition becomes an object
 * with Item, Operator and Value, and conditions are joined by "AND" or "OR" strings and grouped
 * with nested brackets. The state is the text built so far, the current indent level and the last
 * column name, which decides how the next value is written. Callers must alternate conditions and
 * operators themselves, because nothing checks the sequence.
 */
using System;
using Newtonsoft.Json;
using System.Globalization;

namespace AlriDor.Prenosy
{
    public class JsonWhere
    {

        private string _json = "";
        private int _odsazeni = 1;
        private string _colName = "";

        /// <summary>
        /// Values of the column named OsCislo are written unquoted in invariant form (1234.5m gives
        /// 1234.5). Dates are written as quoted yyyy-MM-dd. Anything else becomes a JSON literal,
        /// so strings are quoted and escaped and null becomes null.
        /// </summary>
        private string ValueToString(object colValue)
        {
            string json;
            if (this._colName == "OsCislo")
            {
                json = Convert.ToString(colValue, CultureInfo.InvariantCulture);
            }
            else if (colValue is DateTime? && colValue != null)
            {
                json = "\"" + ((DateTime?)colValue).Value.ToString("yyyy-MM-dd") + "\"";
            }
            else if (colValue is DateTime)
            {
                json = "\"" + ((DateTime)colValue).ToString("yyyy-MM-dd") + "\"";
            }
            else
            {
                json = JsonConvert.ToString(colValue);
            }
            return json;
        }


        public JsonWhere ZavorkaZacatek()
        {
            _json += "\r\n" + this.Odsazeni() + "[";
            _odsazeni += 1;
            return this;
        }

        /// <summary>
        /// The level is lowered before the bracket is written, so the closing bracket lines up with
        /// its opening one.
        /// </summary>
        public JsonWhere ZavorkaKonec()
        {
            _json += "\r\n";
            _odsazeni -= 1;
            this._json += Odsazeni() + "]";
            return this;
        }

        private string Odsazeni()
        {
            return String.Empty.PadRight(this._odsazeni * 2);
        }

        public JsonWhere Podminka(string name, string op, object value)
        {
            this._colName = name;
            this._json += "\r\n" + this.Odsazeni() + "{\"Item\": \"" + name + "\", ";
            this._json += "\"Operator\": \"" + op + "\", ";
            this._json += "\"Value\": " + this.ValueToString(value) + "}";
            return this;
        }

        public JsonWhere AND()
        {
            // The trailing comma after the operator lets the next condition or opening bracket
            // follow directly.
            this._json += ",\r\n";
            this._json += this.Odsazeni() + "\"AND\",";
            return this;
        }

        public JsonWhere OR()
        {
            this._json += ",\r\n";
            this._json += this.Odsazeni() + "\"OR\",";
            return this;
        }

        /// <summary>
        /// Everything is wrapped in one outer array. For example,
        /// Podminka("OsCislo","=",5).AND().Podminka(...) gives [ {...}, "AND", {...} ].
        /// </summary>
        public override string ToString()
        {
            return "[" + this._json + "\r\n]";
        }

    }
}
