using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace WCFLib.CyviLor
{
    /// <summary>
    /// Builds the JsonSearchCriteria of a web API request: a JSON array of conditions
    /// { "Item", "Operator", "Value" } and nested arrays, joined by "and" / "or".
    /// </summary>
    public static class JsonSearchCriteriaBuilder
    {
        /// <summary>One condition: [{ "Item": aItem, "Operator": aOperator, "Value": aValue }]</summary>
        public static string Get<T>(string aItem, string aOperator, T aValue)
        {
            return "[" + _Condition(aItem, aOperator, aValue) + "]";
        }

        /// <summary>One condition per value on the same item, joined by aJoin.</summary>
        public static string Get<T>(IEnumerable<T> aValues, string aItem, string aOperator, string aJoin)
        {
            return _Join(aValues.Select(v => _Condition(aItem, aOperator, v)), aJoin);
        }

        /// <summary>Criteria made by the other overloads, joined by aJoin.</summary>
        public static string Get(List<string> aCriteria, string aJoin)
        {
            return _Join(aCriteria, aJoin);
        }

        private static string _Condition(string aItem, string aOperator, object aValue)
        {
            return "{ \"Item\": " + JsonConvert.ToString(aItem) + ", \"Operator\": " + JsonConvert.ToString(aOperator) + ", \"Value\": " + JsonConvert.SerializeObject(aValue) + " }";
        }

        private static string _Join(IEnumerable<string> aParts, string aJoin)
        {
            return "[" + string.Join("," + JsonConvert.ToString(aJoin) + ",", aParts) + "]";
        }
    }
}
