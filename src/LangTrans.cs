/*
 * Translates text through a web translation service. Translate fetches a bearer token on its first
 * use, sends the text through TranslateMethod, and cuts the result out of the XML reply. Failures
 * are swallowed, so callers get an empty or unparsed string rather than an exception.
 */
using System.Net;
using System.IO;
using System;

public class LangTrans
{
	string headerValue;
	
	public string Translate(string msg, string srcLanguage, string dstLanguage)
	{
		string ret = string.Empty;
		try
		{
			if (headerValue == null)
			{
				RefreshToken();
			}
			ret = TranslateMethod(msg, srcLanguage, dstLanguage, headerValue);
			// Takes the text between the first `">` and the next `</`, so `<string
			// ...>Hola</string>` yields "Hola".
			int iBeg = ret.IndexOf("\">")+2;
			int iEnd = ret.IndexOf("</", iBeg);
			return ret.Substring(iBeg, iEnd - iBeg);
		}
		catch
		{
			// don't show an error message, it can be annoying
		}
		
		return ret;
	}

	public void RefreshToken()
	{
		// Cleared first so that a failed fetch leaves it null, and the next Translate call tries
		// again.
		headerValue = null;
		// The translator service requires a client ID and client secret to authenticate

		try
		{
			AdmAuthentication admAuth = new AdmAuthentication("YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET");
			AdmAuthentication.AdmAccessToken token = admAuth.GetAccessToken();
			headerValue = "Bearer " + token.access_token;
		}
		catch
		{
		}
	}

	static string TranslateMethod(string text, string from, string to, string authToken)
	{
		string sRet = string.Empty;
		string uri = "http://api.microsofttranslator.com/v2/Http.svc/Translate?text="
			+ AdmAuthentication.UrlEncode(text) + "&from=" + from + "&to=" + to;
		System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
		httpWebRequest.Headers[System.Net.HttpRequestHeader.Authorization] = authToken;
		System.Net.WebResponse response = null;
		try
		{
			response = httpWebRequest.GetResponse();
			using (System.IO.Stream stream = response.GetResponseStream())
			{
				using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, true))
				{
					sRet = reader.ReadToEnd();
				}
			}
		}
		catch
		{

		}
		finally
		{
			if (response != null)
			{
				response.Close();
				response = null;
			}
		}
		
		return (sRet);
	}
}
