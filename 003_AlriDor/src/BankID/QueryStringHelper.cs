/*
 * Adds or replaces query parameters on a URI string. It throws on an empty URI and returns the URI
 * unchanged when there are no parameters.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Web;

namespace AlriDor.BankID
{
    public static class QueryStringHelper
    {
        public static string AddQueryString(string uri, IDictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(uri))
            {
                throw new ArgumentException("URL cannot be null or empty.", nameof(uri));
            }

            if (parameters == null || parameters.Count == 0)
            {
                return uri;
            }

            UriBuilder uriBuilder = new UriBuilder(uri);
            NameValueCollection queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);
            // Existing keys are overwritten, not repeated: query a=1 with a=2 and b=3 becomes
            // a=2&b=3. The values are URL-encoded when the parsed collection is turned back into a
            // string.
            foreach (var parameter in parameters)
            {
                queryParams[parameter.Key] = parameter.Value;
            }

            uriBuilder.Query = queryParams.ToString();
            return uriBuilder.ToString();
        }
    }


}
