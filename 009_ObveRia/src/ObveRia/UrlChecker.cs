/*
 * HTTP module that hooks BeginRequest and checks the query string of GET requests. It throws
 * HttpRequestValidationException when any parameter's value, either as received or after one more
 * URL decoding, contains a double quote, single quote, ampersand, less-than or greater-than sign.
 */
using Microsoft.VisualBasic;
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace ObveRia
{
    [Obsolete("AB 6.10.2015 Třída byla přejmenována a přesunuta do adresáře HttpModules.")]
    public class UrlChecker : IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (new EventHandler(this.application_BeginRequest));
        }

        private void application_BeginRequest(Object source, EventArgs e)
        {
            HttpApplication application = (HttpApplication)source;
            HttpContext context = application.Context;

            // Only GET requests are checked; the query strings of POSTs and other methods pass
            // unchecked.
            if (context.Request.HttpMethod == "GET")
            {
                foreach (string key in context.Request.QueryString.AllKeys)
                {
                    TestParam(key, context.Request.QueryString[key]);
                }
            }
        }

        public string ModuleName
        {
            get { return "UrlChecker"; }
        }

        private void TestParam(string key, string value)
        {
            // Parameters with an empty or null key, such as a bare "?abc", and parameters with
            // empty values are skipped.
            if (string.IsNullOrEmpty(key)) return;
            if (string.IsNullOrEmpty(value)) return;

            // Decoding the value once more also catches encoded forms. For example, a value "%3C"
            // passes the first test but decodes to "<" and fails the second.
            string valueDCODE = HttpUtility.UrlDecode(value);

            string patternUnvalidChars = "\"|'|&|<|>";

            Match mVal = Regex.Match(value, patternUnvalidChars);
            if (mVal.Success)
            {
                // The message names the parameter and the first offending character found.
                throw new HttpRequestValidationException("URL parameter " + key + " contains unsave character " + mVal.Value);
            }

            Match mValDCODE = Regex.Match(valueDCODE, patternUnvalidChars);
            if (mValDCODE.Success)
            {
                throw new HttpRequestValidationException("Encoded URL parameter " + key + " contains unsave character " + mValDCODE.Value);
            }
        }
    }
}
