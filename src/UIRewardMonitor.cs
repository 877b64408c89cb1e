/*
 * Polls the player's building and placement cards every frame for pending rewards and sends one
 * server request to collect them all. On success it spawns floating resource-collection items at
 * the first rewarded card's grid position. The collectingRewards flag blocks new polling while a
 * request is outstanding.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRewardMonitor : MonoBehaviour
{
	/// <summary>
	/// Set before the request and cleared only on success, so after a server error Update stops
	/// collecting.
	/// </summary>
	private bool collectingRewards;

	private void Update()
	{
		if (collectingRewards)
		{
			return;
		}
		List<MetaCard> cards = new List<MetaCard>();
		cards.AddRange(MonoSingletonAuto<ProfileManager>.Instance.Cards("building"));
		cards.AddRange(MonoSingletonAuto<ProfileManager>.Instance.Cards("placement"));
		if (cards != null)
		{
			List<MetaID> allRewards = new List<MetaID>();
			foreach (MetaCard card in cards)
			{
				string[] rewards = card.Rewards;
				if (rewards != null)
				{
					BuildingCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
					// A rewarded card whose definition has the home-base subtype also refreshes
					// the build notifications.
					if (definition != null && definition.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase)
					{
						MonoSingletonAuto<UIBuildNotificationManager>.Instance.Refresh();
					}
					// The same card ID is added once per reward entry, but AddUnique keeps a
					// single copy, so each card is sent once however many rewards it has.
					for (int i = 0; i < rewards.Length; i++)
					{
						CollectionExtensionMethods.AddUnique<MetaID>(allRewards, card.IID);
					}
				}
			}
			if (allRewards.Count > 0)
			{
				collectingRewards = true;
				RewardCardHelper rewardCardHelper = new RewardCardHelper();
				// The snapshot is taken before the request is sent, so it records the card state
				// from before collection.
				MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
				MonoSingletonAuto<ProfileManager>.Instance.RequestCollectRewards(allRewards.ToArray(), error =>
				{
					if (error)
					{
						ServerErrorHandler.ProcessServerError();
					}
					else
					{
						SendBuildingRewardsToUI(rewardCardHelper, allRewards);
						collectingRewards = false;
					}
				});
			}
		}
	}

	/// <summary>
	/// Uses only the first card in the list to place the UI, so rewards from several cards all
	/// appear at that one card's location.
	/// </summary>
	public void SendBuildingRewardsToUI(RewardCardHelper rewardCardHelper, List<MetaID> allCards)
	{
		if (allCards == null || allCards.Count == 0)
		{
			return;
		}
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(allCards[0]);
		if (card == null)
		{
			return;
		}
		// GridLocation takes the row (GridY) first and then the column (GridX).
		GridLocation location = new GridLocation(card.GridY, card.GridX);
		GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(location);
		if (cell == null)
		{
			return;
		}
		Vector3 position;
		// Spawns at the building object when the cell has one, otherwise at the cell itself.
		if (cell.BuildingObj != null)
		{
			position = cell.BuildingObj.transform.position;
		}
		else
		{
			position = cell.transform.position;
		}
		SendRewardsToUI(rewardCardHelper, card, position, cell.transform);
	}

	public static void SendRewardsToUI(RewardCardHelper rewardCardHelper, MetaCard mainCard, Vector3 pos, Transform parent)
	{
		// Nothing is shown while the main game UI is inactive or disabled.
		if (!MonoSingleton<UIGame>.Instance.isActiveAndEnabled)
		{
			return;
		}
		List<MetaCard> rewards = rewardCardHelper.GatherRewards(null);
		if (rewards == null)
		{
			return;
		}
		List<RewardInfo> infos = new List<RewardInfo>();
		foreach (MetaCard reward in rewards)
		{
			// Only commodity cards with a positive value produce an item, each attributed to
			// mainCard and not to the reward card.
			if (reward.IsCommodityCard() && reward.Value > 0)
			{
				RewardInfo info = new RewardInfo();
				info.card = mainCard;
				info.amount = reward.Value;
				info.commodity = reward.FID;
				CollectionExtensionMethods.AddUnique<RewardInfo>(infos, info);
			}
		}
		for (int i = 0; i < infos.Count; i++)
		{
			CreateCollectResourceItem(pos, parent, infos[i].card, infos[i].commodity, infos[i].amount);
		}
	}

	public static void CreateCollectResourceItem(Vector3 pos, Transform parent, MetaCard card, string commodity, int amount)
	{
		GameObject itemObject = new GameObject();
		if (itemObject == null)
		{
			return;
		}
		itemObject.name = "Temporary Collect ResourceItem";
		itemObject.transform.parent = parent;
		itemObject.transform.position = pos;
		// The object is scheduled for destruction after 10 s regardless of what the ResourceItem
		// does.
		Destroy(itemObject, 10f);
		ResourceItem item = itemObject.AddComponent<ResourceItem>();
		if (item == null)
		{
			return;
		}
		item.LinkToCard(card);
		item.SetCollectionCommodity(commodity);
		item.SetCollectionAmount(amount);
		item.SetAllowMessageOverride(false);
		item.SetMode(ResourceItem.Mode.CollectXP);
	}

	private class RewardInfo
	{
		public MetaCard card;
		public int amount;
		public string commodity;
	}
}
