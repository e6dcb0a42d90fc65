/*
 * Exception thrown when a Giriton employee call returns a non-200 status; it passes the failed
 * response to GiritonAPIException.
 */
using AlriDor.Extensions;
using Newtonsoft.Json;
using RestSharp;

namespace AlriDor.Prenosy.Giriton
{
    public class GiritonAPIZamestnanecException : GiritonAPIException
    {
        public GiritonAPIZamestnanecException(IRestResponse resp) : base("Při použití Giriton API došlo k chybě", resp) { }
        

    }
}
