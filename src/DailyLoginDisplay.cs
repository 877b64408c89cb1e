using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class DailyLoginDisplay
{
	public bool completed; // does this have a completed reward state
	public int day; // this is the day of the presentation
	public int denomination; // used to calculate the material
	public List<string> rewards;
	public int timeSeconds; // the time added after the completions of the day
	public ServerTime startTime; // The point in the server's future that this kicks in
	public List<string> rewarded; // Different View Style if rewarded

	public DailyLoginDisplay ()
	{

	}

	public DailyLoginDisplay(ServerTime _startTime, MakeItRainData _data)
	{
		// A start time more than 24 hours in the past counts
		// as completed.
		completed = (!_startTime.IsInTheFuture () && _startTime.AbsSpanFromServer ().TotalHours > 24);
		day = _data.day;
		denomination = _data.cashValue;
		timeSeconds = _data.seconds;
		startTime = _startTime;
		rewards = null;
		rewarded = null;
	}

	public DailyLoginDisplay(string cachedReward)
	{
		// Cached form is "day|cash|time|cashValue". Missing fields fall back to the defaults
		// below, and the cash lands in rewarded as "commodityCash:<cash>".
		string[] data = cachedReward.Split ('|');

		string dayStr = data.Length > 0 ? data[0] : "1";
		string cashStr = data.Length > 1 ? data[1] : "100";
		string timeStr = data.Length > 2 ? data[2] : "0";
		string cashValueStr = data.Length > 3 ? data[3] : "10";

		rewarded = new List<string> ();

		completed = true;
		rewarded.Add ("commodityCash:" + cashStr);

		// If day fails to parse, denomination is never reached and stays 0.
		try {
			day = int.Parse (dayStr);
			denomination = int.Parse (cashValueStr);
		} catch (Exception) {

		}
	}

	/// <summary>
	/// Returns -1 when no cash entry exists or its value doesn't parse. rewards is null after the
	/// server-data constructor.
	/// </summary>
	public int CashReward()
	{
		string commodity = rewards.Find(x => x.Contains("commodityCash"));
		if(commodity==null)
		{
			return -1;
		}
		
		return CommodityValue(commodity, -1);
	}
	
	public int CashRewarded()
	{
		string commodity = rewarded.Find(x => x.Contains("commodityCash"));
		if(commodity==null)
		{
			return -1;
		}		

		return CommodityValue(commodity, -1);
	}
	
	public bool Pending ()
	{
		return startTime.IsInTheFuture ();
	}
	
	public TimeSpan TimeTillStart ()
	{
		if (Pending ()) {
			return startTime.AbsSpanFromServer ();
		}
		return new TimeSpan (0);
	}
	
	public string NoteMaterialID()
	{		
		return "Assets/Interface/MetaGame_Heist/SpinForCashUI/Materials/1/MET_SpinForCash_" + denomination + "_MAT.mat";
	}
	
	private int CommodityValue(string commodity, int notFound)
	{
		string[] values = commodity.Split(':');
		if(values.Length != 2)
		{
			return notFound;
		}
		
		int result = -1;
		if(int.TryParse(values[1], out result))			
		{
			return result;
		}
		
		return notFound;
	}
}
