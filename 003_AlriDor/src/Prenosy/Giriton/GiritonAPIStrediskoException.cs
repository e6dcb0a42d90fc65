/*
 * Exception thrown when a Giriton department call returns a non-200 status; it carries the failed
 * response.
 */
using RestSharp;

namespace AlriDor.Prenosy.Giriton
{
    public class GiritonAPIStrediskoException : GiritonAPIException
    {
        public GiritonAPIStrediskoException(IRestResponse resp) : base("Při použití Giriton API došlo k chybě", resp) { }
        
    }
}
