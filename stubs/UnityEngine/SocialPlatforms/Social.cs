// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity engine): the calls go to the
// active platform (Social.Active), which a sign-in SDK replaces (PlayGamesPlatform.Activate). The
// platform in place before that has no sign-in service here: the user is never authenticated, an
// authentication, score or achievement report fails, and no achievements load.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	public interface ILocalUser
	{
		string id { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; }
		bool completed { get; }
	}

	// The platform with no sign-in service.
	internal sealed class NoSignInPlatform : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser {
			get { return this; }
		}

		public string id {
			get { return string.Empty; }
		}

		public bool authenticated {
			get { return false; }
		}

		public void Authenticate(Action<bool> callback)
		{
			callback(false);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback(false);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			callback(false);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(new IAchievement[0]);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Social: no sign-in service to show achievements");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Social: no sign-in service to show leaderboards");
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		static ISocialPlatform active = new NoSignInPlatform();

		public static ISocialPlatform Active {
			get { return active; }
			set { active = value ?? new NoSignInPlatform(); }
		}

		public static ILocalUser localUser {
			get { return Active.localUser; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Active.LoadAchievements(callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}
	}
}
