/*
 * Requests an OAuth access token with the client-credentials grant. The constructor URL-encodes
 * the id and secret once and stores the finished form body. GetAccessToken posts that body to the
 * fixed token endpoint through HttpPost, which reads the JSON reply into an AdmAccessToken.
 * Nothing is cached, so each call makes a new request and returns a new token.
 */
using System;  
using System.Collections.Generic;  
using System.IO;  
using System.Net;  
using MiniJSON;
using System.Text;

public class AdmAuthentication
{
    /// <summary>
    /// Each field holds the value from the reply under the JSON key of the same name, taken as a
    /// string.
    /// </summary>
    public class AdmAccessToken
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string expires_in { get; set; }
        public string scope { get; set; }
    }

    //Get your clientId and clientSecret from https://datamarket.azure.com/developer/applications/  
    //Refer obtaining AccessToken (http://msdn.microsoft.com/en-us/library/hh454950.aspx)
    public AdmAuthentication(string clientId, string clientSecret)
    {
        this.clientId = clientId;
        this.clientSecret = clientSecret;
        //If clientid or client secret has special characters, encode before sending request  
        this.request = string.Format("grant_type=client_credentials&client_id={0}&client_secret={1}&scope=http://api.microsofttranslator.com", UrlEncode(clientId), UrlEncode(clientSecret));
    }

    private static readonly string DatamarketAccessUri = "https://datamarket.accesscontrol.windows.net/v2/OAuth2-13";
    private string clientId;
    private string clientSecret;
    private string request;

    public AdmAccessToken GetAccessToken()
    {
        return HttpPost(DatamarketAccessUri, this.request);
    }

    /// <summary>
    /// The parameter shadows the static field of the same name, so the address used is whatever the
    /// caller passes in.
    /// </summary>
    private AdmAccessToken HttpPost(string DatamarketAccessUri, string requestDetails)
    {
        //Prepare OAuth request     
        WebRequest webRequest = WebRequest.Create(DatamarketAccessUri);
        webRequest.ContentType = "application/x-www-form-urlencoded";
        webRequest.Method = "POST";
        // ASCII encoding loses nothing here because Uri.EscapeDataString leaves only ASCII
        // characters in the encoded id and secret.
        byte[] bytes = Encoding.ASCII.GetBytes(requestDetails);
        // ContentLength has to be set before GetRequestStream is opened, because the body length
        // is fixed from then on.
        webRequest.ContentLength = bytes.Length;
        using (Stream outputStream = webRequest.GetRequestStream())
        {
            outputStream.Write(bytes, 0, bytes.Length);
        }
        using (WebResponse webResponse = webRequest.GetResponse())
        {
            using (Stream stream = webResponse.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream, true))
                {
                    var result = sr.ReadToEnd();
                    // If the reply is not a JSON object, the cast gives null and the lookups below
                    // throw. A missing key throws KeyNotFoundException.
                    var data = Json.Deserialize(result, true, true) as Dictionary<string, object>;
                    var aaResult = new AdmAccessToken();
                    aaResult.access_token = (string)data["access_token"];
                    aaResult.token_type = (string)data["token_type"];
                    aaResult.expires_in = (string)data["expires_in"];
                    aaResult.scope = (string)data["scope"];
                    return aaResult;
                }
            }
        }
    }

    /// <summary>
    /// Percent-encodes reserved characters, so "a&amp;b" becomes "a%26b" and cannot split the form
    /// into extra fields.
    /// </summary>
    public static string UrlEncode(string value)
    {
        return Uri.EscapeDataString(value);
    }
}
