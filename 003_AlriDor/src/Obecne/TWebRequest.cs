/*
 * Sends an HTTP GET and packs the outcome into one string: a status, a pipe, then the trimmed body
 * on success or the exception message on failure.
 */
using System;
using System.Net;
using System.IO;

namespace AlriDor.Obecne
{
public class TWebRequest
{

	public string HttpGet(string aURI, string aAuthUserName, string aAuthPassword, Boolean aCertificateValidation, out string aResponse)
	{
		Int32 result = -1;
		aResponse = "";
		try
		{

			WebRequest wrGETURL;
			wrGETURL = WebRequest.Create(aURI);
			// Credentials are attached only when both the user name and the password are
			// non-empty.
			if (!(String.IsNullOrEmpty(aAuthUserName)) && !(String.IsNullOrEmpty(aAuthPassword)))
			{
				NetworkCredential cred = new NetworkCredential { UserName = aAuthUserName, Password = aAuthPassword };
				wrGETURL.Credentials = cred;
			}
			wrGETURL.ContentLength = 0;

			Stream objStream = wrGETURL.GetResponse().GetResponseStream();
			StreamReader objReader = new StreamReader(objStream);
			aResponse = objReader.ReadToEnd().Trim();
			result = 1;
		}
		catch (Exception exc)
		{
			aResponse = exc.Message;
			result = -1;
		}

		// For example, a body of "OK" yields "1|OK".
		return result.ToString() + '|' + aResponse;
	}
	public int Test(string aStr)
	{
		return Convert.ToInt32(aStr);
	}
}
}
