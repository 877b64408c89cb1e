// Stand-in for Google Play Games Services' PlayGamesPlatform (sign-in service): activating it makes it
// Social.Active, but there is no sign-in service here. No user is ever signed in: an authentication
// (silent or not), a score, an achievement report or increment fails, no achievements load, and the
// leaderboard and achievement screens are logged, not shown. Callbacks come on the next frame.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;

		readonly LocalUser user = new LocalUser();

		/// <summary>The player as the platform knows them: never signed in here.</summary>
		class LocalUser : ILocalUser
		{
			public string id {
				get { return string.Empty; }
			}

			public bool authenticated {
				get { return false; }
			}

			public void Authenticate(Action<bool> callback)
			{
				Instance.Authenticate(callback, false);
			}
		}

		public static PlayGamesPlatform Instance {
			get {
				if (instance == null) {
					instance = new PlayGamesPlatform();
				}
				return instance;
			}
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser {
			get { return user; }
		}

		public void Authenticate(Action<bool> callback, bool silent)
		{
			if (!silent) {
				Debug.Log("[PlayGames] sign-in dialog");
			}
			Fail(callback);
		}

		public void SignOut()
		{
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Fail(callback);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			Fail(callback);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Fail(callback);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null) {
				Device.Post(() => callback(new IAchievement[0]));
			}
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("[PlayGames] achievements screen: no user signed in");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("[PlayGames] leaderboards screen: no user signed in");
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			Debug.Log("[PlayGames] leaderboard " + leaderboardId + " screen: no user signed in");
		}

		static void Fail(Action<bool> callback)
		{
			if (callback != null) {
				Device.Post(() => callback(false));
			}
		}
	}
}
