/*
 * Drives the notification manager through suspend, resume, quit and a fresh start, and reads what
 * it scheduled and cancelled from log lines. Before each test, card definitions and constants come
 * from Tweaks and English texts are loaded. The profile gets both push-notification bits and a
 * first login 48 hours back, and the manager is started and the login marked ended. OnLog is
 * registered last and removed in Dispose. Cards whose timers end a given number of seconds ahead
 * are fed through GameFeed. Each pause call turns them into notes whose delays are checked to
 * within two seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Notification scheduling: the notification manager and the tasks ZALVATIANotificationTasks installs
// schedule local notifications when the game is suspended, and cancel them when it comes back.
// What was scheduled is read from the manager's log (its Android handler logs in detail).
public class NotificationSchedulingTests : IDisposable
{
	/// <summary>
	/// Both enable bits together. The theory row with only UserEnabled shows that one bit alone
	/// schedules no building notice.
	/// </summary>
	const int On = (int)(ProfileManager.PushNotifIDMask.UserEnabled | ProfileManager.PushNotifIDMask.PlatformEnabled);

	/// <summary>
	/// 2047 sets the eleven low bits of serverNotifsEnabled. The comeback texts are three, but
	/// their days only two (1 and 3). Login rewards repeat every 24 hours for two notifications,
	/// and two retention-pull notifications are allowed.
	/// </summary>
	const string Tweaks = """
{"serverNotifsEnabled":2047,"comebackNotifText":["NOTIF_Back1","NOTIF_Back3","NOTIF_Back7"],"comebackNotifDays":[1,3],
"gachaPackTypes_PreBackpackUnlock":["miscGachaFree","gachaUnknown"],"warFactroyResearchList":["attributeTank_1"],"retentionPullRewardNumNotifications":2,
"enablePushLoginRewards":true,"pushLoginRewardRepeatHours":24,"pushLoginRewardNotifyMissedCycles":0,"pushLoginRewardNumNotifications":2}
""";

	/// <summary>
	/// One scheduled notification: its id and body come from the manager's log line, and its delay
	/// from the Android line that follows.
	/// </summary>
	class Note
	{
		public string Id;
		public string Body;
		public double Seconds;
	}

	List<Note> scheduled = new List<Note>();
	List<int> cancelled = new List<int>();
	ProfileManager profile;
	ZALVATIANotificationManager manager;

	public NotificationSchedulingTests()
	{
		GameFeed.Reset();
		GameFeed.CardsAndConsts(Tweaks);
		TextManager.Load(new Dictionary<string, string> {
			{ "BNAME_Mine", "Gold Mine" }, { "BNAME_HQ", "Headquarters" },
			{ "NOTIF_FinishFirstBuild_Body", "<NAME> is built" }, { "NOTIF_FinishUpgradeBuild_Body", "<NAME> reached level <LEVEL>" },
			{ "NOTIF_Push0", "Reward A" }, { "NOTIF_Push1", "Reward B" }, { "NOTIF_Push2", "Reward C" },
			{ "CTITLE_barrackSquadB", "Squad B<LEVEL>" }, { "NOTIF_FinishFirstBarrackCooldown_Body", "<NAME> is ready" },
			{ "NOTIF_FinishLastBarrackCooldown_Body", "All squads ready" }, { "CNUMBER_squadRifle", "3rd" }, { "CTITLE_squadRifle", "Rifles" },
			{ "RANKNAME_2", "Sergeant" }, { "NOTIF_FinishFirstSquadPromote_Body", "<NAME>: <RANK>" },
			{ "CTITLE_attributeTank", "Tank" }, { "NOTIF_ResearchComplete_Body", "<NAME> <LEVEL> researched" } }, "en");
		profile = MonoSingletonAuto<ProfileManager>.Instance;
		profile.ClearCards();
		Player(On);
		StartNotifications();
		Application.RegisterLogCallback(OnLog);
	}

	public void Dispose()
	{
		Application.RegisterLogCallback(null);
	}

	void Player(int pushNotifs)
	{
		GameFeed.Message(MetaMessageResponseID.ResponseProfile, "{\"FirstLogin\":\"" + GameFeed.At(-48 * 3600) + "\",\"PushNotifs\":" + pushNotifs + "}");
	}

	// The boot scene's notification object, as the start makes it, started; then the login ends.
	void StartNotifications()
	{
		manager = Program.MakeNotifications();
		manager.androidVerboseDebugLog = true;
		PlayerLoop.RunFrame(0.1f);
		profile.logInStatus = ProfileManager.LogInStatus.Ended;
	}

	void OnLog(string text, string stack, LogType type)
	{
		// The manager's line holds the id in parentheses and the body in angle brackets.
		// Singleline lets a body run over several lines.
		Match m = Regex.Match(text, @"^\[ZALVATIANotificationManager\] ScheduleLocalNotification\((.*?)\) <(.*)> @", RegexOptions.Singleline);
		if (m.Success)
		{
			scheduled.Add(new Note { Id = m.Groups[1].Value, Body = m.Groups[2].Value });
		}
		m = Regex.Match(text, @"^\[AND\] ScheduleNotification \{.*secondsFromNow=([^;]+);");
		if (m.Success)
		{
			// The delay is written into the most recently added note, so this relies on each
			// Android line coming after its manager line.
			scheduled[scheduled.Count - 1].Seconds = double.Parse(m.Groups[1].Value);
		}
		m = Regex.Match(text, @"^\[AND\] CancelNotification \((\d+)\)");
		if (m.Success)
		{
			// Collects the numeric ids the manager cancelled.
			cancelled.Add(int.Parse(m.Groups[1].Value));
		}
	}

	Note Find(string id)
	{
		Note note = scheduled.Find(n => n.Id == id);
		Assert.True(note != null, id + " not scheduled");
		return note;
	}

	static void Near(double expected, double seconds)
	{
		// Allows up to two seconds of drift between feeding a card and the scheduling.
		Assert.InRange(seconds, expected - 2, expected + 2);
	}

	static double UntilUtcMidnight(int days)
	{
		// Seconds left until UTC midnight the given number of days ahead. For example, at 22:00
		// UTC with days = 1 this gives 7200.
		return (DateTime.UtcNow.Date.AddDays(days) - DateTime.UtcNow).TotalSeconds;
	}

	static double UntilNoon(int days)
	{
		// Seconds left until local noon the given number of days ahead. For example, at 09:00
		// local with days = 1 this gives 27 hours, 97200 seconds.
		return (DateTime.Now.Date.AddDays(days).AddHours(12) - DateTime.Now).TotalSeconds;
	}

	[Fact]
	public void SuspendingSchedulesTheFinishedBuildingsAndResumingCancelsThem()
	{
		// A mine two hours from done, the HQ ten minutes from done, and a second mine only five
		// seconds from done.
		GameFeed.Cards(
			"{\"FID\":\"buildingGoldMine_1\",\"IID\":\"10\",\"T\":\"" + GameFeed.At(7200) + "\"}",
			"{\"FID\":\"buildingHQ\",\"IID\":\"11\",\"T\":\"" + GameFeed.At(600) + "\"}",
			"{\"FID\":\"buildingGoldMine_1\",\"IID\":\"12\",\"T\":\"" + GameFeed.At(5) + "\"}");
		manager.OnApplicationPause(true);

		Note upgrade = Find("BuildComplete-Gold Mine");
		// The test expects the "_1" mine to read as reaching level 2, and the HQ card, with no
		// suffix, to read as first built.
		Assert.Equal("Gold Mine reached level 2", upgrade.Body);
		Near(7200, upgrade.Seconds);
		Note built = Find("BuildComplete-Headquarters");
		Assert.Equal("Headquarters is built", built.Body);
		Near(600, built.Seconds);
		// The one about to finish is left to the server.
		Assert.Equal(2, scheduled.Count(n => n.Id.StartsWith("BuildComplete-")));

		manager.OnApplicationPause(false);
		// Resuming cancels every scheduled note, and the cancelled ids run 0, 1, 2 and so on in
		// scheduling order.
		Assert.Equal(Enumerable.Range(0, scheduled.Count), cancelled);
	}

	[Fact]
	public void SquadCooldownsPromotionsAndResearchAreScheduledWithTheirNames()
	{
		// Squad cooldowns are in the TS arrays: A ends in 900 s, B in 300 s and C in 5 s.
		// Promotion and research use T.
		GameFeed.Cards(
			"{\"FID\":\"barrackSquadA_1\",\"IID\":\"30\",\"TS\":[\"" + GameFeed.At(900) + "\"]}",
			"{\"FID\":\"barrackSquadB_0\",\"IID\":\"31\",\"TS\":[\"" + GameFeed.At(300) + "\"]}",
			"{\"FID\":\"barrackSquadC_0\",\"IID\":\"32\",\"TS\":[\"" + GameFeed.At(5) + "\"]}",
			"{\"FID\":\"squadRifle_1_2\",\"IID\":\"33\",\"T\":\"" + GameFeed.At(1200) + "\"}",
			"{\"FID\":\"attributeTank_1\",\"IID\":\"34\",\"T\":\"" + GameFeed.At(600) + "\"}");
		manager.OnApplicationPause(true);

		// The soonest and the latest squad cooldowns (the one about to end is left out).
		Note first = Find("FirstSquadCooldown-barrackSquadB");
		// barrackSquadB_0 fills <LEVEL> in its title with 1.
		Assert.Equal("Squad B1 is ready", first.Body);
		Near(300, first.Seconds);
		Near(900, Find("LastSquadCooldown-barrackSquadA").Seconds);
		Assert.Equal(2, scheduled.Count(n => n.Id.Contains("SquadCooldown-")));

		Note promotion = Find("SquadMemberPromote-squadRifle");
		// The body combines CNUMBER "3rd", CTITLE "Rifles" and RANKNAME_2 "Sergeant".
		Assert.Equal("3rd Rifles: Sergeant", promotion.Body);
		Near(1200, promotion.Seconds);
		Note research = Find("Researched-attributeTank_1");
		// attributeTank_1 fills <LEVEL> with 2.
		Assert.Equal("Tank 2 researched", research.Body);
		Near(600, research.Seconds);
	}

	[Theory]
	[InlineData(On | 4, 2047, true, true)]
	[InlineData(On, 2047 & ~4, true, true)]
	[InlineData((int)ProfileManager.PushNotifIDMask.UserEnabled, 2047, true, true)]
	[InlineData(On, 2047, false, true)]
	[InlineData(On, 2047, true, false)]
	public void NothingIsScheduledUnlessPlayerServerLoginAndDeviceAllowIt(int pushNotifs, int serverNotifs, bool loggedIn, bool schedulingEnabled)
	{
		GameFeed.Cards("{\"FID\":\"buildingGoldMine_1\",\"IID\":\"10\",\"T\":\"" + GameFeed.At(7200) + "\"}");
		Player(pushNotifs);
		MetaConstsManager.metaConsts.serverNotifsEnabled = serverNotifs;
		profile.logInStatus = loggedIn ? ProfileManager.LogInStatus.Ended : ProfileManager.LogInStatus.InProgress;
		manager.EnableScheduling(schedulingEnabled);
		manager.OnApplicationPause(true);
		Assert.DoesNotContain(scheduled, n => n.Id.StartsWith("BuildComplete-"));
	}

	[Fact]
	public void ComebackRemindersComeAtNoonOnTheirDays()
	{
		// With comeback days [1, 3], Comeback-0 comes at local noon tomorrow and Comeback-1 at
		// noon in three days. NOTIF_Back1 has no loaded text, so the body is the key itself.
		manager.OnApplicationPause(true);
		Note first = Find("Comeback-0");
		Assert.Equal("NOTIF_Back1", first.Body);
		Near(UntilNoon(1), first.Seconds);
		Near(UntilNoon(3), Find("Comeback-1").Seconds);
		// The third text has no day.
		Assert.DoesNotContain(scheduled, n => n.Id == "Comeback-2");
	}

	[Fact]
	public void RewardRemindersFollowTheirDaysAndCycles()
	{
		// Each LoadData comes before its DataFile, so the JSON reaches the data request that
		// LoadData made.
		PushLoginRewardNotificationTask.LoadData();
		GameFeed.DataFile("PushLoginRewards.JSON", """[{"pushMsg":"NOTIF_Push0"},{"pushMsg":"NOTIF_Push1"},{"pushMsg":"NOTIF_Push2"}]""");
		RewardManager.LoadData();
		GameFeed.DataFile("RetentionPull.JSON", """[{"dayToPull":1},{"dayToPull":2},{"dayToPull":3},{"dayToPull":4},{"dayToPull":5}]""");
		GameFeed.Cards("{\"FID\":\"miscGachaFree\",\"IID\":\"20\",\"T\":\"" + GameFeed.At(3000) + "\"}");
		manager.OnApplicationPause(true);

		// Login rewards: from the next UTC midnight (plus 5 minutes), one a day, their texts in turn
		// by the number of days since the rewards began.
		int day = (int)(DateTime.UtcNow.Date.AddDays(1) - new DateTime(2016, 1, 23)).TotalDays;
		string[] texts = { "Reward A", "Reward B", "Reward C" };
		Note push = Find("pushReward-0");
		Assert.Equal(texts[day % 3], push.Body);
		// 300 s is five minutes after UTC midnight. With a 24-hour repeat, the next reward comes a
		// day later.
		Near(UntilUtcMidnight(1) + 300, push.Seconds);
		Assert.Equal(texts[(day + 1) % 3], Find("pushReward-1").Body);
		Near(UntilUtcMidnight(2) + 300, Find("pushReward-1").Seconds);

		// Retention pulls: on day 2 since the first login, the next two days to come.
		Near(UntilUtcMidnight(1) + 120, Find("PullReward-3").Seconds);
		Near(UntilUtcMidnight(2) + 120, Find("PullReward-4").Seconds);
		Assert.DoesNotContain(scheduled, n => n.Id == "PullReward-5" || n.Id == "PullReward-2");

		// A free pack: only those with a definition and a card.
		Near(3000, Find("FreeGacha-miscGachaFree").Seconds);
		Assert.DoesNotContain(scheduled, n => n.Id == "FreeGacha-gachaUnknown");
	}

	[Fact]
	public void QuittingWithoutASuspendSchedulesOnce()
	{
		GameFeed.Cards("{\"FID\":\"buildingGoldMine_1\",\"IID\":\"10\",\"T\":\"" + GameFeed.At(7200) + "\"}");
		Application.Quit();
		// Application.Quit followed by OnApplicationQuit gives exactly one note for the mine.
		manager.OnApplicationQuit();
		Assert.Single(scheduled, n => n.Id == "BuildComplete-Gold Mine");
	}

	[Fact]
	public void ARequestNeedsATimeWithinTwoYearsAndCancellingReachesThoseOfAnEarlierRun()
	{
		// A delay of 0 s and a delay of 63072001 s are both refused with -1. 63072000 s is 2 × 365
		// × 86400, which is accepted. Accepted requests get ids 0 and 1.
		Assert.Equal(-1, manager.ScheduleLocalNotification("Now", 0, "NOTIF_Body", "NOTIF_Action", null));
		Assert.Equal(-1, manager.ScheduleLocalNotification("Late", 63072001, "NOTIF_Body", "NOTIF_Action", null));
		Assert.Equal(0, manager.ScheduleLocalNotification("Soon", 60, "NOTIF_Body", "NOTIF_Action", null));
		Assert.Equal(1, manager.ScheduleLocalNotification("Later", 63072000, "NOTIF_Body", "NOTIF_Action", null));

		// The game is stopped and started again: the new run's first cancel reaches both.
		PlayerLoop.Reset();
		// The callback is registered again after the reset, before the new manager's first frame,
		// so that manager's cancels are seen.
		Application.RegisterLogCallback(OnLog);
		Program.MakeNotifications().androidVerboseDebugLog = true;
		PlayerLoop.RunFrame(0.1f);
		// The new run cancels both ids the earlier run handed out.
		Assert.Equal(new[] { 0, 1 }, cancelled);
	}

	[Fact]
	public void ReceivedNotificationsReachTheListenersWhileDispatchIsOn()
	{
		List<string> received = new List<string>();
		// Records each notification's type and its "ID" entry, or an empty string when there is
		// none.
		manager.AddNotificationListener(n => received.Add(n.type + ":" + (n.userInfo.ContainsKey("ID") ? n.userInfo["ID"] : "")));
		Action<ZALVATIANotification.Type, string> arrive = (type, id) => manager.EnqueueZALVATIANotification(type, false,
			id == null ? new Dictionary<string, string>() : new Dictionary<string, string> { { "ID", id } });
		arrive(ZALVATIANotification.Type.Local, "a");
		arrive(ZALVATIANotification.Type.Local, null);
		arrive(ZALVATIANotification.Type.Remote, null);
		manager.EnqueueZALVATIANotification(ZALVATIANotification.Type.Remote, true, null);
		PlayerLoop.RunFrame(0.1f);
		// Of the four enqueued, only two reach the listener: the local one with ID "a" and a
		// single remote one.
		Assert.Equal(new[] { "Local:a", "Remote:" }, received);

		// Held while dispatch is stopped, dropped when stopped with killIncomingNotifications.
		manager.StopNotificationDispatch(false);
		arrive(ZALVATIANotification.Type.Local, "b");
		PlayerLoop.RunFrame(0.1f);
		// While dispatch is stopped, "b" stays undelivered after a frame.
		Assert.Equal(2, received.Count);
		manager.ResumeNotificationDispatch();
		manager.StopNotificationDispatch(true);
		arrive(ZALVATIANotification.Type.Local, "c");
		manager.ResumeNotificationDispatch();
		PlayerLoop.RunFrame(0.1f);
		// Neither "b" nor "c" is ever delivered. No frame ran between the resume and the stop with
		// true.
		Assert.Equal(new[] { "Local:a", "Remote:", }, received);
	}

	[Fact]
	public void PermissionIsAskedOfPlayersNotOptedInAndOnlyUntilTheyDecline()
	{
		// The profile starts opted in with both bits, so there is no asking. With PushNotifs at 0
		// the dialog may be shown.
		Assert.False(manager.CanShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding));
		Player(0);
		Assert.True(manager.CanShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding));
		manager.ShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding);
		// The player taps "No, thanks" (the dialog's first button).
		NativeDialog.OnMessageBoxButton(TextManager.Msg("NOTIFDIALOG_AskPerm_Btn1"));
		// After the player declines, the dialog is not offered again.
		Assert.False(manager.CanShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding));
	}
}
