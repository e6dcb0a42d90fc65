/*
 * Prints chosen properties of a RestSharp response as "Name:value," pairs, read by name through
 * reflection on RestResponse; ToStringProChybu uses a fixed set of content and error properties.
 */
using System;
using System.Text;
using RestSharp;
using System.Reflection;

namespace AlriDor.Extensions
{
    public static class IHttpRestResponseExtension
    {
        public static string ToString(this IRestResponse resp, string[] vlastnosti)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string prop in vlastnosti)
            {
                var type = typeof(RestSharp.RestResponse);
                // Each name must be a public property of RestResponse, and resp must be a
                // RestResponse for GetValue to accept it; null values print as "null".
                PropertyInfo fi = type.GetProperty(prop);
                var value = fi.GetValue(resp, null);
                sb.Append(String.Format("{0}:{1},", fi.Name, value ?? "null"));
            }
            return sb.ToString();
        }

        public static string ToStringProChybu(this IRestResponse resp)
        {
            return ToString(resp, (new string[] { "Content", "ContentLength", "ContentEncoding", "ContentType", "ErrorException", "ErrorMessage" }));
        }
    }
}
