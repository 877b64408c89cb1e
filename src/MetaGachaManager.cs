/*
 * Loads the gacha table from GachaBests2.JSON and indexes it by name. The ExpandReward and
 * ExpandRewardsEx overloads all funnel into the four-argument ExpandRewardsEx. It passes plain
 * rewards and single-reward gacha entries straight through, pools the rewards of multi-reward
 * gacha entries, and splits that pool into the best card of each family and the rest. It then
 * shuffles both lists with a seed taken from the mission UID, adds pooled rewards up to the
 * maximum and minimum, and sorts the result by tier and rank. LoadData must complete before any
 * lookup, because metaGachaBestDic is created only in the response callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MetaGachaBest
{
	/// <summary>
	/// Key of metaGachaBestDic. It must be unique in the file, since the load callback adds names
	/// with Dictionary.Add, which throws on a duplicate.
	/// </summary>
	public string		Name;
	public List<string> Rewards;
}

public static class MetaGachaManager
{
	public class ListMetaGachaBest
	{
		public List<MetaGachaBest> data;
	}

	public static List<MetaGachaBest> metaGachaBest;
	public static Dictionary<string, MetaGachaBest> metaGachaBestDic;

	static ServerDataManager.ServerResponseDataFile ResponseTweakFile = (string data) =>
	{
		// Parse the response
		metaGachaBest = ZALVATIAJson.ToObject<List<MetaGachaBest>, ListMetaGachaBest>(data, ZALVATIAJson.JsonLib.UnityJson);

		// Fill in the dictionary
		metaGachaBestDic = new Dictionary<string, MetaGachaBest>();
		// Rebuilds the dictionary from scratch on each response, so entries removed from the file
		// disappear from lookups.
		foreach (var bestItem in metaGachaBest)
		{
			metaGachaBestDic.Add(bestItem.Name, bestItem);
		}
	};

	public static int EnumerateData()	{ return 1; }

	public static void LoadData()
	{
		ServerDataExtensions.RequestDataFile2(MonoSingletonAuto<ServerDataManager>.Instance, "GachaBests2.JSON", ResponseTweakFile);
	}

	/// <summary>
	/// Returns null for an unknown name, which ExpandRewardsEx treats as a direct, non-gacha
	/// reward.
	/// </summary>
	public static MetaGachaBest FindGachaItem(string gacha)
	{
		MetaGachaBest tempResult;
		metaGachaBestDic.TryGetValue(gacha, out tempResult);
		return tempResult;
	}

	/// <summary>
	/// Card rewards are named family_tier_rank. The rating tier*1000+rank orders by tier first
	/// while ranks stay below 1000, so "gun_2_5" (2005) beats "gun_1_999" (1999). Every entry
	/// matching its family's top rating, duplicates included, goes to rewardsBest. Names that do
	/// not parse as three fields with numeric tier and rank also go to rewardsBest.
	/// </summary>
	static void SplitRewards(List<string> rewards, out List<string> rewardsBest, out List<string> rewardsOthers)
	{
		rewardsBest = new List<string>();
		rewardsOthers = new List<string>();

		// Find the best rewards based on the card rating
		Dictionary<string, int> bestTierAndRank = new Dictionary<string, int>( );
		foreach (string reward in rewards)
		{
			string[] fields = reward.Split('_');
			int cardTier, cardRank;
			if (fields.Length == 3 && int.TryParse(fields[1], out cardTier) && int.TryParse(fields[2], out cardRank))
			{
				int rating = cardTier * 1000 + cardRank;
				int temp;
				if (bestTierAndRank.TryGetValue(fields[0], out temp))
				{
					if (temp < rating)
						bestTierAndRank[fields[0]] = rating;
				}
				else
				{
					bestTierAndRank[fields[0]] = rating;
				}
			}
		}

		// Include in the best reward list
		foreach (string reward in rewards)
		{
			string[] fields = reward.Split('_');
			int cardTier, cardRank;
			if (fields.Length == 3 && int.TryParse(fields[1], out cardTier) && int.TryParse(fields[2], out cardRank))
			{
				int rating = cardTier * 1000 + cardRank;
				int temp;
				if (bestTierAndRank.TryGetValue(fields[0], out temp))
				{
					if (temp == rating)
						rewardsBest.Add(reward);
					else
						rewardsOthers.Add(reward);
				}
				else
				{
					rewardsBest.Add(reward);
				}
			}
			else
			{
				// This is not a card!
				rewardsBest.Add(reward);
			}
		}
	}

	/// <summary>
	/// Swaps Count random pairs drawn from UnityEngine.Random, so the resulting order depends on
	/// the seed that ExpandRewardsEx sets from the mission UID.
	/// </summary>
	static void RandomiseRewardOrder(ref List<string> list)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			int swap = UnityEngine.Random.Range(0, list.Count);
			int toss = UnityEngine.Random.Range(0, list.Count);
			list.Swap(swap, toss);
		}
	}

	/// <summary>
	/// Uses limit as both minimum and maximum.
	/// </summary>
	public static List<string> ExpandReward(int limit, string reward, string missionUID, bool addOnlyVisible = true)
	{
		return ExpandReward(limit, limit, reward, missionUID, addOnlyVisible);
	}

	public static List<string> ExpandReward(int minimum, int maximum, string reward, string missionUID, bool addOnlyVisible = true)
	{
		List<string> tempListPairs = new List<string>();
		List<KeyValuePair<string, bool>> tempGachaResult = ExpandRewardsEx(minimum, maximum, reward, missionUID, addOnlyVisible);
		foreach (KeyValuePair<string, bool> cardPair in tempGachaResult)
		{
			tempListPairs.Add(cardPair.Key);
		}
		return tempListPairs;
	}

	public static List<string> ExpandReward(int limit, string reward, ref bool isGacha, string missionUID, bool addOnlyVisible = true)
	{
		return ExpandReward(limit, limit, reward, ref isGacha, missionUID, addOnlyVisible);
	}

	/// <summary>
	/// isGacha ends true when any returned entry came from a multi-reward pool, since those entries
	/// carry false.
	/// </summary>
	public static List<string> ExpandReward(int minimum, int maximum, string reward, ref bool isGacha, string missionUID, bool addOnlyVisible = true)
	{
		List<string> tempListPairs = new List<string>( );
		isGacha = false;
		List<KeyValuePair<string, bool>> tempGachaResult = ExpandRewardsEx(minimum, maximum, reward, missionUID, addOnlyVisible);
		foreach (KeyValuePair<string, bool> cardPair in tempGachaResult)
		{
			tempListPairs.Add(cardPair.Key);
			isGacha |= ! cardPair.Value;
		}
		return tempListPairs;
	}

	public static List<string> ExpandRewards(int limit, string[] rewards, string missionUID, bool addOnlyVisible = true)
	{
		return ExpandRewards(limit, limit, rewards, missionUID, addOnlyVisible);
	}

	public static List<string> ExpandRewards(int minimum, int maximum, string[] rewards, string missionUID, bool addOnlyVisible = true)
	{
		List<string> tempListPairs = new List<string>();
		List<KeyValuePair<string, bool>> tempGachaResult = ExpandRewardsEx(minimum, maximum, rewards, missionUID, addOnlyVisible);
		foreach (KeyValuePair<string, bool> cardPair in tempGachaResult)
		{
			tempListPairs.Add(cardPair.Key);
		}
		return tempListPairs;
	}

	public static List<KeyValuePair<string, bool>> ExpandRewardsEx(int limit, string reward, string missionUID, bool addOnlyVisible = true)
	{
		return ExpandRewardsEx(limit, limit, new string[] { reward }, missionUID, addOnlyVisible);
	}

	public static List<KeyValuePair<string, bool>> ExpandRewardsEx(int minimum, int maximum, string reward, string missionUID, bool addOnlyVisible = true)
	{
		return ExpandRewardsEx(minimum, maximum, new string[] { reward }, missionUID, addOnlyVisible);
	}

	public static List<KeyValuePair<string, bool>> ExpandRewardsEx(int limit, string[] rewards, string missionUID, bool addOnlyVisible = true)
	{
		return ExpandRewardsEx(limit, limit, rewards, missionUID, addOnlyVisible);
	}

	/// <summary>
	/// Seeds UnityEngine.Random from a hash of missionUID, so the same mission and inputs always
	/// give the same picks. The saved seed is restored before returning so that other random
	/// sequences continue as before.
	/// </summary>
	public static List<KeyValuePair<string, bool>> ExpandRewardsEx(int minimum, int maximum, string[] rewardsIn, string missionUID, bool addOnlyVisible = true)
	{
		List<KeyValuePair<string, bool>> tempGachaResult = new List<KeyValuePair<string,bool>>();

		var savedSeed = UnityEngine.Random.seed;
		UnityEngine.Random.seed = ZALVATIASystemExtensions_System_String.GetHashCodeMonoMethod(missionUID);

		List<string> tempRewards = new List<string>();
		if (rewardsIn != null)
		{
			foreach (var reword in rewardsIn)
			{
				var gachaItem = FindGachaItem(reword);
				if (gachaItem == null)
				{
					// With addOnlyVisible set, rewards that MenuMode_Helpers.ShouldShowCard
					// rejects are dropped here and at every later visibility check.
					if ( ! addOnlyVisible || MenuMode_Helpers.ShouldShowCard(reword, null))
						tempGachaResult.Add(new KeyValuePair<string, bool>(reword, true));
				}
				else
				{
					// A gacha entry with exactly one reward is treated as a direct reward, flagged
					// true, rather than pooled.
					if (gachaItem.Rewards.Count == 1)
					{
						if ( ! addOnlyVisible || MenuMode_Helpers.ShouldShowCard(gachaItem.Rewards[0], null))
							tempGachaResult.Add(new KeyValuePair<string, bool>(
								gachaItem.Rewards[0], true));
					}
					else
					{
						foreach (var reward in gachaItem.Rewards)
						{
							if ( ! addOnlyVisible || MenuMode_Helpers.ShouldShowCard(reward, null))
								tempRewards.Add(reward);
						}
					}

				}
			}
		}

		// Direct rewards count toward maximum but are never trimmed. If they already reach
		// maximum, the pool is ignored entirely.
		if (tempGachaResult.Count < maximum)
		{
			List<string> rewardsBest, rewardsOthers;
			SplitRewards(tempRewards, out rewardsBest, out rewardsOthers);

			RandomiseRewardOrder(ref rewardsBest);
			RandomiseRewardOrder(ref rewardsOthers);

			// Fills from the best list up to maximum. With maximum 3, one direct reward and four
			// best cards, only two best cards are added.
			foreach (string reward in rewardsBest)
			{
				tempGachaResult.Add(new KeyValuePair<string, bool>(reward, false));
				if (tempGachaResult.Count == maximum)
					break;
			}

			// The remaining pooled cards are used only to reach minimum. With minimum 3, maximum
			// 5, one direct reward and one best card, the count is 2, so one of the others is
			// added.
			if (tempGachaResult.Count < minimum)
			{
				foreach (string reward in rewardsOthers)
				{
					tempGachaResult.Add(new KeyValuePair<string, bool>(reward, false));
					if (tempGachaResult.Count == minimum)
						break;
				}
			}
		}

		// The arguments are swapped so the list sorts descending, highest tier and then highest
		// rank first. List.Sort is not stable, so entries that compare equal, such as non-cards,
		// may change order.
		tempGachaResult.Sort((x, y) => SortCards(y, x));

		UnityEngine.Random.seed = savedSeed;
		return tempGachaResult;
	}

	/// <summary>
	/// Returns 0 unless both names have three fields and numeric tiers. When the tiers are equal,
	/// the ranks are compared only if both parse.
	/// </summary>
	static int SortCards(KeyValuePair<string, bool> cardA, KeyValuePair<string, bool> cardB)
	{
		var cardFieldsA = cardA.Key.Split('_');
		var cardFieldsB = cardB.Key.Split('_');
		int tierA, tierB;
		if (cardFieldsA.Length == 3 && cardFieldsB.Length == 3 && int.TryParse(cardFieldsA[1], out tierA) && int.TryParse(cardFieldsB[1], out tierB))
		{
			if (tierA != tierB)
				return tierA.CompareTo(tierB);

			int rankA, rankB;
			if (int.TryParse(cardFieldsA[2], out rankA) && int.TryParse(cardFieldsB[2], out rankB))
				return rankA.CompareTo(rankB);
		}
		return 0;
	}
}
