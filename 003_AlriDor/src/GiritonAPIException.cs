/*
 * Wraps a failed Giriton API call in an exception. The message is the caller's text plus the REST
 * response rendered by ToStringProChybu, and both the text and the response are kept in private
 * fields.
 */
using System;
using AlriDor.Extensions;
using RestSharp;

public class GiritonAPIException : Exception
{
    private IRestResponse _resp;
    private string _text;

    public GiritonAPIException(string aMessage, IRestResponse resp) : base(_createWholeMessage(aMessage, resp))
    {
        this._resp = resp;
        this._text = aMessage;
    }

    private static string _createWholeMessage(string aMessage, IRestResponse resp)
    {
        return " " + aMessage + ". Giriton api response: " + IHttpRestResponseExtension.ToStringProChybu(resp);
    }
}
