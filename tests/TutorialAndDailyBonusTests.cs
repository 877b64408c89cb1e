using System;
using Xunit;

// The tutorial's done steps, kept on the server as the profile's client data (TutorialEventManager,
// read at the start of play), and the daily bonuses: the daily login's cash swipe (the request
// DailyLoginManager sends) and the retention pull of the day (the resource item's call).
public class TutorialAndDailyBonusTests : ServerFixture
{
	public TutorialAndDailyBonusTests()
	{
		Assert.True(Boot());
	}

	[Fact]
	public void ADoneTutorialStepIsStillDoneOnTheNextRun()
	{
		TutorialEventManager tutorial = MonoSingletonAuto<TutorialEventManager>.Instance;
		Assert.True(RunUntil(RunsOut(tutorial.ReadStatus_Async())));
		Assert.True(RunUntil(RunsOut(tutorial.Consume_Async("squadBuilder_1"))));

		NewSession();
		Assert.True(Boot());
		tutorial = MonoSingletonAuto<TutorialEventManager>.Instance;
		Assert.True(RunUntil(RunsOut(tutorial.ReadStatus_Async())));
		Assert.Contains("tutSquadBuilder:1", Profile.ClientData);
		Assert.Contains("tutFirstPlay:0", Profile.ClientData);
	}

	static Func<bool> RunsOut(System.Collections.IEnumerator routine)
	{
		bool done = false;
		Profile.StartCoroutine(Wrap(routine, () => done = true));
		return () => done;
	}

	static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator routine, Action after)
	{
		yield return routine;
		after();
	}

	[Fact]
	public void TheDailyCashSwipeIsPaidAndMovesTheStreakOn()
	{
		int day = Profile.RainDay();
		int cash = Profile.Commodity("commodityCash");
		Assert.False(Request(del => Profile.RequestRainReward(150, 0, del)));
		Assert.Equal(day + 1, Profile.RainDay());
		Assert.Equal(cash + 150, Profile.Commodity("commodityCash"));
		DateTime next = MonoSingletonAuto<DailyLoginManager>.Instance.GetRainNextStartTime().Time();
		Assert.Equal(Profile.GetServerTime().Date.AddDays(1), next);
	}

	[Fact]
	public void TheRetentionPullOfTheDayIsPaid()
	{
		int gold = Profile.Gold();
		Assert.False(Request(Profile.RequestRetentionReward));
		Assert.True(Profile.Gold() > gold);
	}
}
