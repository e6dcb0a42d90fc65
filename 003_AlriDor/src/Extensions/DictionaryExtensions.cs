using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;

namespace AlriDor.Extensions
{
    public static class DictionaryExtensions
    {
        public static string ToStringWithSquareBrackets(this Dictionary<string, string> dict)
        {
            string res = string.Empty;
            // With keys a,b this yields "[a=1][b=2]", and an empty dictionary gives an empty
            // string.
            dict.ForEach(aa => res += "[" + aa.Key + "=" + aa.Value + "]");
            return res;
        }
    }
}
