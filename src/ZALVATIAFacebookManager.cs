/*
 * Wraps the Facebook Unity SDK behind static calls: Init starts the SDK, the Login overloads
 * request the read permissions in scopePermissions, and the posting calls go through
 * EstablishFacebookSession so that a login prompt comes before a share or invite when needed. SDK
 * requests answer asynchronously through callbacks; the internal callbacks only write a status
 * text to lastResponse and, for picture queries, a texture to lastResponseTexture. Screenshots are
 * captured in a coroutine hosted on any MonoBehaviour found in the scene, and an Android-only
 * check asks the package manager whether the Facebook app is installed.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


#region Facebook
public sealed class ZALVATIAFacebookManager : MonoSingletonAuto<ZALVATIAFacebookManager>
{
	public delegate void SuccessDelegate (bool success);
	public delegate void LoginDelegate ();
	public delegate void PictureDelegate (Texture2D Texture);

	/// <summary>
	/// Texture from the last picture query handled by Callback; each callback clears it first.
	/// </summary>
	static private Texture2D lastResponseTexture;
	/// <summary>
	/// Host for the screenshot coroutine, since static code cannot start one itself.
	/// </summary>
	static private MonoBehaviour _mb;

	/// <summary>
	/// Read permissions requested by Login and EstablishFacebookSession.
	/// </summary>
	static private List<string> scopePermissions = new List<string>() {
		"public_profile", 
		"email", 
		"user_friends"
	};
	static private string lastResponse = string.Empty;
	/// <summary>
	/// Checked for "/picture" by the callbacks to decide whether a graph result carries a texture.
	/// </summary>
	static private string ApiQuery = string.Empty;

	// Start Callbacks //
	static private void OnInitComplete()
	{
		// Runs once the SDK has initialised; it also switches sharing to the native dialog.
		FB.ActivateApp();
		FB.Mobile.ShareDialogMode = Facebook.Unity.ShareDialogMode.NATIVE;
		lastResponse = "Success Response: OnInitComplete Called\n";
	}

	static private void OnHideUnity(bool isGameShown)
	{
		lastResponse = string.Format("Success Response: OnHideUnity Called {0}\n", isGameShown);
	}
	
	/// <summary>
	/// Keeps the texture only when ApiQuery names a picture query; an error leaves it cleared.
	/// </summary>
	static private void Callback(IGraphResult result)
	{
		lastResponseTexture = null;
		if (result.Error != null) {
			lastResponse = "Error Response:\n" + result.Error;
		} else if (!ApiQuery.Contains("/picture")) {
			lastResponse = "Success Response:\n";
		} else {
			lastResponseTexture = result.Texture;
			lastResponse = "Success Response:\n";
		}
	}

	static private void ShareCallback(IShareResult result)
	{
		lastResponseTexture = null;
		if (result.Error != null) {
			lastResponse = "Error Response:\n" + result.Error;
		} else if (!ApiQuery.Contains("/picture")) {
			lastResponse = "Success Response:\n";
		} else {
			lastResponse = "Success Response:\n";
		}
	}

	static private void AppRequestCallback(IAppRequestResult result)
	{
		lastResponseTexture = null;
		if (result.Error != null) {
			lastResponse = "Error Response:\n" + result.Error;
		} else if (!ApiQuery.Contains("/picture")) {
			lastResponse = "Success Response:\n";
		} else {
			lastResponse = "Success Response:\n";
		}
	}

	/// <summary>
	/// Checks in order: null result, error text, cancellation, raw payload, then empty.
	/// </summary>
	void HandleResult(IResult result)
	{
		if (result == null)
		{
			lastResponse = "Null Response\n";
			return;
		}
		
		lastResponseTexture = null;
		
		if (!string.IsNullOrEmpty(result.Error))
		{
			lastResponse = "Error Response:\n" + result.Error;
		}
		else if (result.Cancelled)
		{
			lastResponse = "Cancelled Response:\n" + result.RawResult;
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{
			lastResponse = "Success Response:\n" + result.RawResult;
		}
		else
		{
			lastResponse = "Empty Response\n";
		}
	}
	
	// Public Calls //
	static public void Init()
	{
		// On repeat calls the SDK is already up, so only the app activation is sent again.
		if (!FB.IsInitialized)
			FB.Init(OnInitComplete, OnHideUnity);
		else
			FB.ActivateApp();
	}

	/// <summary>
	/// new Uri throws for a null or malformed url or icon; without a callback the result goes to
	/// ShareCallback.
	/// </summary>
	static private void Post(string message, string url, string caption, string icon, FacebookDelegate<IShareResult> resultCallback = null)
	{
		Facebook.Unity.FB.FeedShare(
			link: new Uri(url),
			picture: new Uri(icon),
			linkName: caption,
			linkCaption: caption,
			linkDescription: message,
			callback: resultCallback == null ? ShareCallback : resultCallback);
	}
	
	private void CallFBLogin()
	{
		Facebook.Unity.FB.LogInWithReadPermissions(new List<string>() {
			"public_profile", 
			"email", 
			"user_friends"
		}, HandleResult);
	}
	
	private void CallFBLoginForPublish()
	{
		Facebook.Unity.FB.LogInWithPublishPermissions(new List<string>() {
			"publish_actions"}, HandleResult);
	}
	
	// Deal with the FB Login before starting another call to Facebook.
	static private void EstablishFacebookSession(Action<bool> callback)
	{
		if (!FB.IsLoggedIn) {
			FB.LogInWithReadPermissions(scopePermissions, (ILoginResult result) => {
				callback(FB.IsLoggedIn);
			});
		} else {
			callback(true);
		}
	}

	static public void Login(FacebookDelegate<ILoginResult> resultCallback = null)
	{
		if (!FB.IsLoggedIn) {
			FB.LogInWithReadPermissions(scopePermissions, resultCallback);
		}
	}

	/// <summary>
	/// Gives the caller no result details; neither overload calls back when already logged in.
	/// </summary>
	static public void Login(LoginDelegate resultCallback = null)
	{
		if (!FB.IsLoggedIn) {
			FB.LogInWithReadPermissions(scopePermissions, (ILoginResult result) => {
				if (resultCallback != null)
					resultCallback();
			});
		}
	}

	static public void Logout()
	{
		if (FB.IsLoggedIn)
			FB.LogOut();
	}
	
	static public bool IsLoggedIn()
	{
		return FB.IsLoggedIn;
	}

	/// <summary>
	/// Only meaningful while logged in, since it reads the current access token.
	/// </summary>
	static public string UserId()
	{
		return AccessToken.CurrentAccessToken.UserId;
	}

	/// <summary>
	/// Uses a fixed studio link, caption and logo.
	/// </summary>
	static public void PostMessage(string message, SuccessDelegate resultCallback = null)
	{
		PostMessage(message, "http://www.studio.example", 
				"GameStudio", 
				"http://www.studio.example/images/logo.png", resultCallback);
	}

	static public void PostMessage(string message, string url, string caption, string icon, SuccessDelegate resultCallback = null)
	{
		EstablishFacebookSession((bool isLoggedIn) => {
			if (isLoggedIn)
			{
				Debug.Log("ZALVATIAFacebookManager: Post: Facebook Logged in. ID: " + UserId());

				// Success means the share was neither cancelled nor returned an error; a failed
				// login reports false without posting.
				Post(message, url, caption, icon, (IShareResult result) => {
					if (resultCallback != null)
						resultCallback(!result.Cancelled && string.IsNullOrEmpty(result.Error) );
				});
			} else if (resultCallback != null)
				resultCallback(false);
		});
	}
	
	static public void PostInvite(string message, FacebookDelegate<IAppRequestResult> resultCallback = null)
	{
		EstablishFacebookSession((bool isLoggedIn) => {
			if (isLoggedIn)
			{
				// If login fails, nothing is sent and resultCallback is never called.
				FB.AppRequest(message, null, null, null, null, string.Empty, "Select friends to invite", resultCallback == null ? AppRequestCallback : resultCallback);
			}
		});
	}

	static public void StartPostScreenshotCoroutine()
	{
		// Any MonoBehaviour in the scene will do; if none exists, the screenshot is silently
		// skipped.
		_mb = GameObject.FindObjectOfType<MonoBehaviour>();
		if (_mb != null)
			_mb.StartCoroutine(PostScreenshotCoroutine());
	}
	
	static public IEnumerator PostScreenshotCoroutine()
	{
		// Waits for the frame to finish rendering so ReadPixels captures the complete screen.
		yield return new WaitForEndOfFrame();	
		
		var width = Screen.width;
		var height = Screen.height;
		var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		// Read screen contents into the texture
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		byte[] screenshot = tex.EncodeToPNG();
		
		var wwwForm = new WWWForm();
		// Uploaded as form data under the "image" field to the user's photos; this path does not
		// log in first.
		wwwForm.AddBinaryData("image", screenshot, "screenshot.png");
		FB.API("me/photos", HttpMethod.POST, Callback, wwwForm);					
	}
	
	static public void PostScreenshot()
	{
		StartPostScreenshotCoroutine();
	}
	
	/// <summary>
	/// getApplicationInfo throws when the package is not installed, and the empty catch turns that,
	/// or any failure off Android, into false.
	/// </summary>
	static public bool IsFacebookAppInstalled()
	{
		bool installed = false;
		
		try
		{
			using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
			{
				using ( AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity") )
				{
					using (AndroidJavaObject PackageManager = obj_Activity.Call<AndroidJavaObject>("getPackageManager"))
					{
						using(AndroidJavaObject ApplicationInfo = PackageManager.Call<AndroidJavaObject>("getApplicationInfo", "com.facebook.katana", 0)){					
							installed = true;
						}
					}
				}
			}
		}
		catch(System.Exception e) 
		{
		}
		
		return installed;
	}

	static public void GetProfilePicture(string FBID, int width, int height, FacebookDelegate<IGraphResult> del)
	{
		// Make sure facebook is initialized.
		if (FB.IsLoggedIn)
		{
			// Builds a path such as "1234/picture?width=50&height=50"; when not logged in, nothing
			// is requested and del is never called.
			FB.API("" + FBID + "/picture?width=" + width + "&height=" + height, HttpMethod.GET, del);
		}
	}

	static public void GetProfilePicture(string FBID, int width, int height, PictureDelegate del)
	{
		// Make sure facebook is initialized.
		if (FB.IsLoggedIn)
		{
			FB.API("" + FBID + "/picture?width=" + width + "&height=" + height, HttpMethod.GET, (IGraphResult result) =>
			{
				// Passes only the texture, so error details do not reach del.
				del(result.Texture);
			});
		}
	}
}
#endregion
