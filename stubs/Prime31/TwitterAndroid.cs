// Stand-in for Prime31's Twitter plugin for Android (sign-in service). Initialising succeeds (reported
// on the next frame); the login dialog logs and is answered as dismissed (loginFailedEvent), so no user
// is ever signed in, and a post without a signed-in user fails (requestDidFailEvent).
using System;
using UnityEngine;

namespace Prime31
{
	public static class TwitterManager
	{
		// Some events answer device events that never happen here, so nothing raises them.
#pragma warning disable 0067
		public static event Action twitterInitializedEvent;
		public static event Action<string> loginSucceededEvent;
		public static event Action<string> loginFailedEvent;
		public static event Action<object> requestDidFinishEvent;
		public static event Action<string> requestDidFailEvent;
		public static event Action<bool> tweetSheetCompletedEvent;
#pragma warning restore 0067

		internal static void RaiseInitialized()
		{
			if (twitterInitializedEvent != null) {
				twitterInitializedEvent();
			}
		}

		internal static void RaiseLoginFailed(string error)
		{
			if (loginFailedEvent != null) {
				loginFailedEvent(error);
			}
		}

		internal static void RaiseRequestFailed(string error)
		{
			if (requestDidFailEvent != null) {
				requestDidFailEvent(error);
			}
		}
	}

	public static class TwitterAndroid
	{
		public static void init(string consumerKey, string consumerSecret, string callbackUrlScheme)
		{
			Device.Post(TwitterManager.RaiseInitialized);
		}

		public static void showLoginDialog(bool useExternalBrowserForAuthentication)
		{
			Debug.Log("[Twitter] login dialog");
			Device.Post(() => TwitterManager.RaiseLoginFailed("login dismissed"));
		}

		public static bool isLoggedIn()
		{
			return false;
		}

		public static void postStatusUpdate(string status)
		{
			Debug.Log("[Twitter] post: " + status);
			Device.Post(() => TwitterManager.RaiseRequestFailed("not logged in"));
		}
	}
}
