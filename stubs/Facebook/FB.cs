// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in service: there is none here.
// Initialising succeeds; a login dialog is logged and answered as cancelled, so no user is ever logged
// in (AccessToken.CurrentAccessToken stays null); share and app-request dialogs are logged and answered
// as cancelled; a Graph API call fails, as no user is logged in. Callbacks come on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod
	{
		GET,
		POST
	}

	public enum ShareDialogMode
	{
		NATIVE
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	/// <summary>The token of the logged-in user; null while no user is logged in.</summary>
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }

		public string UserId { get; private set; }
	}

	/// <summary>The answer to a call: an error, a cancelled dialog, or the server's raw reply.</summary>
	class Result : ILoginResult, IShareResult, IAppRequestResult, IGraphResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public Texture2D Texture { get; set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn {
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static class Mobile
		{
			public static ShareDialogMode ShareDialogMode { get; set; }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			IsInitialized = true;
			if (onInitComplete != null) {
				Device.Post(() => onInitComplete());
			}
		}

		// Logs an app activation for the SDK's analytics, which is inert here.
		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log("[Facebook] login dialog: " + string.Join(", ", permissions));
			Answer(callback, Cancelled());
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log("[Facebook] login dialog: " + string.Join(", ", permissions));
			Answer(callback, Cancelled());
		}

		public static void LogOut()
		{
		}

		public static void FeedShare(Uri link = null, Uri picture = null, string linkName = "", string linkCaption = "", string linkDescription = "", FacebookDelegate<IShareResult> callback = null)
		{
			Debug.Log("[Facebook] share dialog: " + linkName + " " + link);
			Answer(callback, Cancelled());
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Debug.Log("[Facebook] app request dialog: " + title + ": " + message);
			Answer(callback, Cancelled());
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			API(query, method, callback, null);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
		{
			Answer(callback, new Result { Error = "No user is logged in", RawResult = string.Empty });
		}

		static Result Cancelled()
		{
			return new Result { Cancelled = true, RawResult = string.Empty };
		}

		static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null) {
				Device.Post(() => callback(result));
			}
		}
	}
}
