/*
 * Drives the daily make-it-rain cash event. LoadData fetches the per-day settings, GetDayRainData
 * picks the settings for a given day, and RequestStartMakeItRain hands them to CashSwipe.
 * RequestEndMakeItRain stores the run's time, day and result in PlayerPrefs before asking
 * ProfileManager for the reward. GetCompletedRewards reads those stored results back, while
 * GetActiveRewards projects the coming days from ProfileManager's last rain time and rain day.
 */
using System;
using System.Collections.Generic;
using static ZALVATIAJson;

public class MakeItRainData
{
	public int day = 0;
	public int cashValue = 0;
	public int seconds = 0;
	public float maxMultiplier = 0.0f;
	public float specialChance = 0.0f;
	public float XPMult = 0.0f;
	public string specialGacha = null;
	public int cashCap = 0;
	public int specialCap = 0;
	public int XPCap = 0;
	
	public MakeItRainData()
	{
	}

	/// <summary>
	/// Copies every field, so GetDayRainData can hand out a clone for a given day without changing
	/// the loaded table.
	/// </summary>
	public MakeItRainData(MakeItRainData src)
	{
		day = src.day;
		cashValue = src.cashValue;
		seconds = src.seconds;
		maxMultiplier = src.maxMultiplier;
		specialChance = src.specialChance;
		XPMult = src.XPMult;
		specialGacha = src.specialGacha;
		
		cashCap = src.cashCap;
		specialCap = src.specialCap;
		XPCap = src.XPCap;
	}
}

public class DailyLoginManager : MonoSingletonAuto<DailyLoginManager>
{
	List<MakeItRainData> makeItRainData;

	static readonly string resultsCacheKey = "dlMIRRes_D";

	public bool debugTest	= false;

	public bool IsVisible()
	{
		bool visible = true;

		visible = MetaConstsManager.metaConsts.showPrintFactory_Android;
		// The manager is visible only when the flag is set and the progression commodity reaches
		// the configured minimum.
		visible &= MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") >= MetaConstsManager.metaConsts.dailyLoginMinProgression;
		
		return visible;
	}

	public bool IsActive()
	{
		if (!IsVisible())
		{
			return false;
		}
		
		DateTime firstLogin	= MonoSingletonAuto<ProfileManager>.Instance.GetProfile().FirstLogin.Time();
		DateTime serverTime	= MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		
		TimeSpan diff	= serverTime - firstLogin;
		// Hours are kept as a fraction, so 90 minutes since first login counts as 1.5 against
		// dailyLoginMinHours.
		float hours		= (float)diff.TotalMinutes/60.0f;
		
		return hours >= MetaConstsManager.metaConsts.dailyLoginMinHours;
	}

	public DateTime GetOpenTime()
	{
		// Gives the same threshold that IsActive tests, as a point in time.
		return MonoSingletonAuto<ProfileManager>.Instance.GetProfile().FirstLogin.Time().AddHours(MetaConstsManager.metaConsts.dailyLoginMinHours);
	}

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("DailyLogIn.JSON",		(data) =>
		                                                            {
			makeItRainData = ZALVATIAJson.ToObject<List<MakeItRainData>>(data, JsonLib.UnityJson);
		}
		);
	}
	
	/// <summary>
	/// Returns the entry for the exact day, or else a copy of the last entry with a smaller day,
	/// relabelled with the requested day. The loop assumes the entries are sorted by ascending day.
	/// Example: with days 1, 2, 3 and 7, a request for 5 gives day 3's values as day 5, and a
	/// request for 10 gives day 7's. When there is no exact match, at least one entry with a
	/// smaller day must exist.
	/// </summary>
	private MakeItRainData GetDayRainData(int day)
	{
		MakeItRainData mirData = makeItRainData.Find(x => x.day == day);

		if (mirData != null)
		{
			return mirData;
		}
		
		// Last day lookup.
		foreach (MakeItRainData data in makeItRainData)
		{
			if (data.day < day)
			{
				mirData = data;
			}
			if (data.day > day)
			{
				break;
			}
		}
		
		return new MakeItRainData(mirData){day = day};
	}

	public IList<DailyLoginDisplay>	GetActiveRewards()
	{
		return GetActiveRewards(4);
	}
	
	public IList<DailyLoginDisplay>	GetCompletedRewards()
	{
		return GetCompletedRewards(4);
	}

	private IList<DailyLoginDisplay>	GetActiveRewards(int numDays)
	{
		ServerTime date					= GetRainNextStartTime();
		int rainNextStartDay			= GetRainNextStartDay();
		List<DailyLoginDisplay> rewards	= new List<DailyLoginDisplay>();
		
		for(int i = 0; i < numDays; ++i)
		{
			MakeItRainData data		= GetDayRainData(rainNextStartDay + i);
			DailyLoginDisplay reward	= new DailyLoginDisplay(date, data);
			rewards.Add(reward);
			// Each later entry starts 24 hours after the one before it.
			date = new ServerTime (date.Time() + new TimeSpan (24, 0, 0));
		}
		
		return rewards;
	}
	
	public IList<DailyLoginDisplay> GetCompletedRewards(int numDays)
	{
		List<DailyLoginDisplay> rewards = new List<DailyLoginDisplay>();
		int day 						= GetRainNextStartDay() - 1;

		// Walks back from the day before the next start; days with no stored result are skipped,
		// so fewer than numDays entries can come back.
		for(int i = 0; i < numDays; ++i, --day)
		{
			string key = resultsCacheKey + day;
			
			// If we have completed that day, get the information.
			if (PlayerPrefsHelper.ContainsKey(key))
			{
				string res		= PlayerPrefsHelper.ReadString(key, string.Empty);
				DailyLoginDisplay reward	= new DailyLoginDisplay(res);
				rewards.Add(reward);
			}
		}
		
		return rewards;
	}

	/// <summary>
	/// Truncates the last rain time to the minute, then returns midnight at the start of the
	/// following calendar day; a run at 14:37:22 gives the next midnight.
	/// </summary>
	public ServerTime	GetRainNextStartTime()
	{
		ServerTime rainTime	= MonoSingletonAuto<ProfileManager>.Instance.RainLastTime();
		int year			= rainTime.Time().Year;
		int month			= rainTime.Time().Month;
		int day				= rainTime.Time().Day;
		int hour			= rainTime.Time().Hour;
		int minute			= rainTime.Time().Minute;
		rainTime			= new ServerTime (new DateTime(year, month, day, hour, minute, 0));
		
		DateTime local			= MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		DateTime rainLocal		= rainTime.Time();
		DateTime rainDayStart	= new DateTime(rainLocal.Year, rainLocal.Month, rainLocal.Day);
		DateTime rainDayEnd		= new DateTime(rainLocal.Year, rainLocal.Month, rainLocal.Day).AddDays(1.0);
		
		return new ServerTime(rainDayEnd);
	}

	private int GetRainNextStartDay()
	{
		int rainDay				= MonoSingletonAuto<ProfileManager>.Instance.RainDay();
		return rainDay;
	}

	public void RequestStartMakeItRain(Action<bool> del)
	{
		int rainNextStartDay = GetRainNextStartDay();
		MakeItRainData mirData = GetDayRainData(rainNextStartDay);
		
		CashSwipe.Instance.Initialise(mirData);
		
		// The callback runs synchronously with false once CashSwipe is set up.
		del(false);
	}
	
	public void RequestEndMakeItRain(int _day, int cash, int special, Action<bool> del)
	{
		DateTime nowUTC	= MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		// The stored time components are in local time, not server time.
		DateTime now	= nowUTC.ToLocalTime();
		int year		= now.Year;
		int month		= now.Month;
		int day			= now.Day;
		int hour		= now.Hour;
		int minute		= now.Minute;
		
		PlayerPrefsHelper.WriteInt("rainLastTimeYear", year);
		PlayerPrefsHelper.WriteInt("rainLastTimeMonth", month);
		PlayerPrefsHelper.WriteInt("rainLastTimeDay", day);
		PlayerPrefsHelper.WriteInt("rainLastTimeHour", hour);
		PlayerPrefsHelper.WriteInt("rainLastTimeMinute", minute);
		PlayerPrefsHelper.WriteInt("rainLastDay", _day);
		
		MakeItRainData mirData = GetDayRainData (_day);

		string key	= resultsCacheKey + _day;
		// The result is stored as "day|cash|special|cashValue"; day 3 with cash 500, special 2 and
		// value 100 is saved under the key plus "3" as "3|500|2|100".
		string res	= (_day.ToString() + "|" + cash + "|" + special + "|" + mirData.cashValue);
		PlayerPrefsHelper.WriteString(key, res);
		
		MonoSingletonAuto<ProfileManager>.Instance.RequestRainReward(cash, special, (error) =>
		                                                          {
			del(error);
		});
	}
}
