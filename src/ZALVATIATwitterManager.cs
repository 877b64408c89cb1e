using System;
using System.Collections;
using Prime31;
using UnityEngine;
using ZALVATIA;


public class ZALVATIATwitterManager : MonoSingletonAuto<ZALVATIATwitterManager>
{
    /// <summary>
    /// set once the Twitter plugin reports that it has been initialized.
    /// </summary>
    public static bool isInitialized;

    /// <summary>
    /// cached logged in status. Internal Use Only!
    /// </summary>
    static bool isLoggedIn;

    /// <summary>
    /// cached logging in status. Internal Use Only!
    /// </summary>
    public static bool isLoggingIn = false;


    void Start()
    {
    }


    public static void Init()
    {
        init();
    }


    /// <summary>
    /// The plugin reports back through twitterInitializedEvent, which sets isInitialized.
    /// </summary>
    static void init()
    {
        TwitterAndroid.init(ZALVATIAPluginSettings.TwitterKey, ZALVATIAPluginSettings.TwitterSecret, "twitterplugin");
    }

    /// <summary>
    /// Waits until the listener clears isLoggingIn, then reads the real state from the plugin
    /// rather than trusting the callback.
    /// </summary>
    public static IEnumerator Login()
    {
        if (isInitialized && !isLoggedIn)
        {
            isLoggingIn = true;
            TwitterAndroid.showLoginDialog(false);

            // isLoggingIn is set above, so this loop waits until the listener clears it.
            while (isLoggingIn)
                yield return Core.WaitForEndOfFrame;

            isLoggedIn = TwitterAndroid.isLoggedIn();
        }
    }


    /// <summary>
    /// The link is accepted but never sent; only the message text is posted. If not logged in, the
    /// post is dropped without notice.
    /// </summary>
    public static void Post( string message, string link )
    {
        if (isInitialized && isLoggedIn)
        {
            TwitterAndroid.postStatusUpdate(message);
        }
    }


    /// <summary>
    /// Runs the login coroutine to completion first, so Post sees the isLoggedIn value that Login()
    /// refreshed.
    /// </summary>
    public static IEnumerator DoPostMessage( string message, string link )
    {
        yield return MonoSingletonAuto<ZALVATIATwitterManager>.Instance.StartCoroutine(Login());

        Post(message, link);
    }

    public static void PostMessage( string message, string link )
    {
        MonoSingletonAuto<ZALVATIATwitterManager>.Instance.StartCoroutine(DoPostMessage(message, link));
    }



    /// <summary>
    /// Determines whether this instance is twitter app installed.
    /// No checks required for Web Auth.
    /// </summary>
    public static bool IsTwitterAppInstalled()
    {
        // Detects the app by asking the Android package manager for its application info; the
        // lookup throws when the package is absent.
        bool isInstalled = false;

        try
        {
            using (AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jobject = jclass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject packageManager = jobject.Call<AndroidJavaObject>("getPackageManager"))
                    {
                        using (AndroidJavaObject info = packageManager.Call<AndroidJavaObject>("getApplicationInfo","com.twitter.android", 0))
                        {
                            // no crash so the app is installed
                            isInstalled = true;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // the package is not installed and the call to get the ApplicationInfo threw
        }

        return isInstalled;
    }
}
