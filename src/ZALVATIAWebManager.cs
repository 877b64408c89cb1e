/*
 * Opens a link in an in-app web view through Prime31's EtceteraAndroid.
 */
using Prime31;


public sealed class ZALVATIAWebManager : MonoSingletonAuto<ZALVATIAWebManager>
{
    public static void WebView( string link )
    {
        EtceteraAndroid.showWebView(link);
    }
}
