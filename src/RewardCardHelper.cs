/*
 * Gathers the cards to show as rewards from ProfileManager's new, modified and delta cards,
 * keeping those that MenuMode_Helpers.ShouldShowCard accepts with the optional extra filter.
 * RecordCommoditySpend first totals the spent amounts per commodity id. AddDeltaCards then adds
 * those totals to the delta Value of matching commodity cards. Prepare clears the totals.
 */
using System.Collections.Generic;

public sealed class RewardCardHelper
{
	private Dictionary<string, int> spentStringToValue = new Dictionary<string, int>();

	public RewardCardHelper()
	{
		Prepare();
	}

	public void Prepare()
	{
		spentStringToValue.Clear();
	}

	public void RecordCommoditySpend(string commodity)
	{
		string[] parts = commodity.Split(':');
		// Strings without a colon, or with an amount that doesn't parse, are ignored. Amounts for
		// one id add up, so "x:5" then "x:-2" store 3.
		if (parts.Length <= 1)
		{
			return;
		}
		int result;
		if (int.TryParse(parts[1], out result))
		{
			int value = 0;
			if (!spentStringToValue.TryGetValue(parts[0], out value))
			{
				value = 0;
			}
			spentStringToValue[parts[0]] = value + result;
		}
	}

	public List<MetaCard> GatherRewards(string[] additionalFilterIn = null)
	{
		List<MetaCard> list = new List<MetaCard>();
		AddNewCards(list, additionalFilterIn);
		AddModifiedCards(list, additionalFilterIn);
		AddDeltaCards(list, additionalFilterIn);
		return list;
	}

	private void AddNewCards(List<MetaCard> rewardCards, string[] additionalFilterIn)
	{
		List<MetaCard> newCards = MonoSingletonAuto<ProfileManager>.Instance.NewCards;
		foreach (MetaCard item in newCards)
		{
			if (MenuMode_Helpers.ShouldShowCard(item, additionalFilterIn))
			{
				rewardCards.Add(item);
			}
		}
	}

	private void AddModifiedCards(List<MetaCard> rewardCards, string[] additionalFilterIn)
	{
		List<MetaCard> modifiedCards = MonoSingletonAuto<ProfileManager>.Instance.ModifiedCards;
		foreach (MetaCard item in modifiedCards)
		{
			// Commodity cards are skipped here and handled by AddDeltaCards.
			if (MenuMode_Helpers.ShouldShowCard(item, additionalFilterIn) && !item.IsCommodityCard())
			{
				rewardCards.Add(item);
			}
		}
	}

	private void AddDeltaCards(List<MetaCard> rewardCards, string[] additionalFilterIn)
	{
		List<MetaCard> deltaCards = MonoSingletonAuto<ProfileManager>.Instance.DeltaCards();
		foreach (MetaCard item in deltaCards)
		{
			if (!MenuMode_Helpers.ShouldShowCard(item, additionalFilterIn) || !item.IsCommodityCard())
			{
				continue;
			}
			int value;
			// With a recorded spend, the card is shown only if delta plus spend is positive. It is
			// shown on a card from InstanceCardFromFriendlyID, so item's own Value is left
			// unchanged; delta 10 and spend -4 show 6.
			if (spentStringToValue.TryGetValue(item.FID, out value))
			{
				int total = item.Value + value;
				if (total > 0)
				{
					MetaCard metaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(item.FID);
					metaCard.Value = total;
					rewardCards.Add(metaCard);
				}
			}
			else if (item.Value > 0)
			{
				rewardCards.Add(item);
			}
		}
	}
}
