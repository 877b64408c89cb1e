/*
 * Loads the tweak file and exposes its values and conversions. LoadData asks ServerDataManager for
 * the file named by ProfileManager, and the response callback parses it into metaConsts.
 * ConcreteABTests must run after that to fix every A/B field to one variant. The *ToHard and remap
 * helpers read threshold/result tables from metaConsts through PieceWiseLinear, so none of them
 * may be called before the file has arrived.
 */
using System;
using System.Reflection;
using UnityEngine;

public static class MetaConstsManager
{
	public static MetaConsts	metaConsts;

	/// <summary>
	/// Replaces metaConsts wholesale on each response, so any variants chosen by an earlier
	/// ConcreteABTests call are lost and it has to be run again.
	/// </summary>
	static ServerDataManager.ServerResponseDataFile ResponseTweakFile = (string data) =>
	{
		// Parse the response
        metaConsts			= ZALVATIAJson.ToObject<MetaConsts>(data, ZALVATIAJson.JsonLib.LitJson);
	};

	public static int EnumerateData()	{ return 1; }

	public static void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(MonoSingletonAuto<ProfileManager>.Instance.CreateTweakFileName( ), ResponseTweakFile);
	}

	/// <summary>
	/// Walks every public instance field by reflection, so a MetaABTest or MetaABTest[] field added
	/// to MetaConsts is resolved with no change here. All fields share the one random value drawn
	/// from ProfileManager.
	/// </summary>
	public static void ConcreteABTests()
	{
		float rand = MonoSingletonAuto<ProfileManager>.Instance.Random( );
		FieldInfo[] fields = typeof(MetaConsts).GetFields(BindingFlags.Public | BindingFlags.Instance);
		for (int i = 0; i < fields.Length; ++i)
		{
			MetaABTest test = fields[i].GetValue(metaConsts) as MetaABTest;
			if (test != null) test.Init(rand);
			else
			{
				MetaABTest[] tests = fields[i].GetValue(metaConsts) as MetaABTest[];
				if (tests != null)
				{
					for (int j = 0; j < tests.Length; ++j)
						tests[j].Init(rand);
				}
			}
		}
	}

	/// <summary>
	/// Maps value from valMin..valMax onto numMin..numMax. PieceWiseLinear passes the upper pair as
	/// the min arguments, which still interpolates correctly because both ranges are reversed
	/// together.
	/// </summary>
	private static float Lerp(float valMin, float valMax, float numMin, float numMax, float value)
	{
		float range	= valMax - valMin;
		float t		= (value - valMin) / range;
		float mapped	= (numMax - numMin) * t + numMin;
		return mapped;
	}

	//odd indices 0-range, evens 1-result
	private static float PieceWiseLinear(int value, int[] ranges)
	{
		// Finds the first threshold above value and interpolates from the pair before it, or returns
		// its result if it is the first threshold. Input at
		// or beyond the last threshold returns -1.
		for(int i = 0; i < ranges.Length; i += 2)
		{
			// Thresholds must be ascending, because the first entry above value decides the
			// segment. With {60,1,3600,20} and value 1830, index 2 is chosen and the result is
			// 10.5.
			if (ranges[i] > value)
			{
				if (i == 0) return ranges[1];
				return Lerp(ranges[i], ranges[i - 2], ranges[i + 1], ranges[i - 1], value);
			}
		}
		return -1;
	}

	/// <summary>
	/// Float counterpart of the int overload, with the same pair layout and the same handling of
	/// inputs below the first threshold or at or beyond the last.
	/// </summary>
	private static float PieceWiseLinear(float value, float[] ranges)
	{
		for(int i = 0; i < ranges.Length; i += 2)
		{
			if (ranges[i] > value)
			{
				if (i == 0) return ranges[1];
				return Lerp(ranges[i], ranges[i - 2], ranges[i + 1], ranges[i - 1], value);
			}
		}
		return -1;
	}

	public static int TimeToHard(TimeSpan span)
	{
		// Seconds are rounded up before the free check and the table lookup, so 0.1 s counts as 1
		// s.
		int timeInSeconds = Mathf.CeilToInt((float)span.TotalSeconds);
		if (timeInSeconds < metaConsts.freeUpgradeTime)
		{
			return 0;
		}
		float hardCost = PieceWiseLinear(timeInSeconds, metaConsts.timeToHard);
		// Rounds the interpolated cost up, so 10.5 becomes 11. A -1 from past the table stays -1.
		return Mathf.CeilToInt(hardCost);
	}

    public static int  CoolTimeToHard(TimeSpan span)
    {
        int timeInSeconds = Mathf.CeilToInt((float)span.TotalSeconds);
        float hardCost = PieceWiseLinear(timeInSeconds, metaConsts.coolTimeToHard);

        return Mathf.CeilToInt(hardCost);

    }

	public static int GoldToHard(int value)
	{
		return Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.goldToHard));
	}

	public static int OilToHard(int value)
    {
        return Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.oilToHard));
    }

	public static int ElixirToHard(int value)
    {
        return Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.elixirToHard));
    }

    public static int MedalToHard(int value)
    {
        return Mathf.CeilToInt(PieceWiseLinear(value, metaConsts.medalToHard));
    }

	/// <summary>
	/// Only the three keys below are converted; any other commodity name returns 0.
	/// </summary>
	public static int CommodityToHard(string commodity, int value)
	{
		switch (commodity)
		{
			case "commodityGold":
				return GoldToHard(value);

			case "commodityOil":
				return OilToHard(value);

			case "commodityElixir":
				return ElixirToHard(value);
		}
		return 0;
	}

	public static string CDNRootURL()
	{
		return metaConsts.cdnRootURL;
	}

	public static float AbilityWeaponScalingRemap(float mult)
	{
		return PieceWiseLinear(mult, metaConsts.abilityWeaponScalingRemap);
	}
}
