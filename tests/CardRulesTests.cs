/*
 * Checks card costs and rules against a fixed profile. The constructor resets the feed, loads the
 * card definitions with the tweak constants below, and gives the profile 300 gold, 100 oil, 150
 * gems, a hero and a level 1 HQ. Tests add further cards through Card, often with a level-up or
 * collection time relative to now, and check costs, refusals, limits and purchases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Card rules and costs: definitions loaded from AllTheCards2.JSON by CardDefinitionManager, the
// player's cards from the server's card messages, and the rules the cards and definitions state.
public class CardRulesTests
{
	/// <summary>
	/// Each ToHard list holds pairs of an amount and its gem price, read between points and rounded
	/// up; for example, 500 gold is half of 1000 at 10 gems, so 5. freeUpgradeTime lets the last
	/// 300 s be finished free, gem spends from 100 need confirmation, and 50 limits buildings whose
	/// definitions set no limit of their own.
	/// </summary>
	const string Tweaks = """
{"timeToHard":[0,0,3600,10,86400,100],"goldToHard":[0,0,1000,10,1000000,1000],"oilToHard":[0,0,100,4,100000,1000],
"freeUpgradeTime":300,"confirmationCommoditySpend":["commodityGem:100"],"buildingGlobalMaxLimit":50,"squadHPScalePerPrestige":0.1}
""";

	ProfileManager profile;

	public CardRulesTests()
	{
		GameFeed.Reset();
		GameFeed.CardsAndConsts(Tweaks);
		profile = MonoSingletonAuto<ProfileManager>.Instance;
		GameFeed.Cards(
			"""{"FID":"commodityGold","IID":"1","V":300}""",
			"""{"FID":"commodityOil","IID":"2","V":100}""",
			"""{"FID":"commodityGem","IID":"3","V":150}""",
			"""{"FID":"heroCommander_1","IID":"4"}""",
			"""{"FID":"buildingHQ_1","IID":"5"}""");
	}

	static MetaCard Card(string fid, string extra = "")
	{
		// A fresh IID for each call lets several cards share one FID; extra is spliced in as more
		// JSON fields and must start with a comma.
		string iid = Guid.NewGuid().ToString("N");
		GameFeed.Cards("{\"FID\":\"" + fid + "\",\"IID\":\"" + iid + "\"" + extra + "}");
		return MonoSingletonAuto<ProfileManager>.Instance.FindCard((MetaID)iid);
	}

	static string Costs(List<CommodityAmount> costs)
	{
		return string.Join(",", costs.Select(c => c.Commodity + ":" + c.Amount));
	}

	[Fact]
	public void UpgradingABuildingCostsItsLevelsPriceOrGemsForTimeAndPrice()
	{
		MetaCard mine = Card("buildingGoldMine_1");
		// The mine's level-up price is 250 gold and 50 oil, both within what the profile holds.
		Assert.Equal("commodityGold:250,commodityOil:50", Costs(mine.GetUpgradeCost(false)));
		// 1800 s of building (5 gems), 250 gold (2.5, so 3) and 50 oil (2).
		Assert.Equal("commodityGem:10", Costs(mine.GetUpgradeCost(true)));
		Assert.Equal(ResourceErrorType.None, mine.CanUpgrade(false));
	}

	[Fact]
	public void UpgradeIsRefusedForTheFirstRuleNotMet()
	{
		MetaCard hq = profile.FindCard("buildingHQ_1");
		// 1000 gold against 300 held; at once it is 20 gems (an hour, 1000 gold) against 150.
		Assert.Equal(ResourceErrorType.InsufficientFunds, hq.CanUpgrade(false));
		Assert.Equal(ResourceErrorType.None, hq.CanUpgrade(true));
		// Each card fails on its own rule: GoldMine_2 lacks a dependency, Barracks_1 needs a
		// higher hero level, and HQ_2 has no next level.
		Assert.Equal(ResourceErrorType.MissingDependency, Card("buildingGoldMine_2").CanUpgrade(false));
		Assert.Equal(ResourceErrorType.InsufficientHeroLevel, Card("buildingBarracks_1").CanUpgrade(false));
		Assert.Equal(ResourceErrorType.AtMaximumLevel, Card("buildingHQ_2").CanUpgrade(false));

		// The only builder is busy with the mine: the HQ waits for it unless it is paid for at once.
		MetaCard mine = Card("buildingGoldMine_1", ",\"T\":\"" + GameFeed.At(1000) + "\"");
		Assert.Equal(ResourceErrorType.UnderConstruction, mine.CanUpgrade(false));
		Assert.Equal(ResourceErrorType.InsufficientBuilders, hq.CanUpgrade(false));
		Assert.Equal(ResourceErrorType.None, hq.CanUpgrade(true));
	}

	[Fact]
	public void AFinishedLevelUpPromotesTheCardAndARunningOneCostsGemsToFinish()
	{
		// The T of done has passed, and done carries a reward; running and nearly end 900 s and
		// 200 s from now.
		MetaCard done = Card("buildingGoldMine_1", ",\"T\":\"" + GameFeed.At(-1) + "\",\"R\":[\"commodityGold:10\"]");
		MetaCard running = Card("buildingGoldMine_1", ",\"T\":\"" + GameFeed.At(900) + "\"");
		MetaCard nearly = Card("buildingGoldMine_1", ",\"T\":\"" + GameFeed.At(200) + "\"");
		PlayerLoop.RunFrame(0.1f);
		// The promotion is checked after a frame that runs with the login marked Ended.
		profile.logInStatus = ProfileManager.LogInStatus.Ended;
		PlayerLoop.RunFrame(0.1f);

		Assert.Equal("buildingGoldMine_2", done.FID);
		Assert.Null(done.LevelUpTime);
		// The level-up adds 5 XP after the card's own gold reward.
		Assert.Equal(new[] { "commodityGold:10", "commodityXP:5" }, done.Rewards);
		// 900 s left: 2.5 gems, rounded up; under the 300 free seconds it costs nothing.
		Assert.Equal(3, running.GetFinishCost());
		Assert.Equal(0, nearly.GetFinishCost());
	}

	[Fact]
	public void BuildingLimitFollowsTheHQLevel()
	{
		CardDefinitionManager cards = MonoSingletonAuto<CardDefinitionManager>.Instance;
		BuildingCardDefinition mine = cards.CardDefinition<BuildingCardDefinition>("buildingGoldMine_1");
		// Level 1 mines are limited to 1 at the default HQ level and to 3 at HQ level 2, the level
		// where the limit first rises.
		Assert.Equal(1, mine.BuildingLimit());
		Assert.Equal(3, mine.BuildingLimit(2));
		Assert.Equal(2, mine.BuildingLimitIncreasesAtLevel());
		// No limits of its own: the global maximum.
		Assert.Equal(50, cards.CardDefinition<BuildingCardDefinition>("buildingHQ_1").BuildingLimit());
	}

	[Fact]
	public void TheBuildPanelOrdersBuildingsByTheSumOfTheirLevelUpCost()
	{
		CardDefinitionManager cards = MonoSingletonAuto<CardDefinitionManager>.Instance;
		// 250 gold plus 50 oil.
		Assert.Equal(300, cards.CardDefinition<BuildingCardDefinition>("buildingGoldMine_1").LevelUpCostSortKey());
		// A building with no level up has nothing to pay.
		Assert.Equal(0, cards.CardDefinition<BuildingCardDefinition>("buildingHQ_2").LevelUpCostSortKey());
	}

	[Fact]
	public void ADefenceSlotShowsTheAmmoCostsOfTheDefenceLastPutInIt()
	{
		new GameObject("MenuController").AddComponent<MenuController>();
		GameObject amount = new GameObject("CurrencyAmount");
		amount.AddComponent<UIElement>();
		amount.AddComponent<UICommodityAmount>();
		new GameObject("UIGame").AddComponent<UIGame>().prefabCurrencyAmount = amount;
		UIHQDefencePanel slot = new GameObject("Slot").AddComponent<UIHQDefencePanel>();
		slot.commodityPanel = new GameObject("Costs").AddComponent<UIStackPanel>();
		slot.iconRoot = slot.transform;

		slot.Assign("attributeTank_1", 25f, Vector3.zero, Vector3.zero);
		slot.Assign("attributeTank_1", 25f, Vector3.zero, Vector3.zero);
		// Two entries after two identical assignments: the panel shows the costs of the last
		// assignment only, not of both added together.
		Assert.Equal(2, slot.commodityPanel.Children.Count);
	}

	[Fact]
	public void ProductionAccruesAtItsDailyRateUpToTheCap()
	{
		// 240 a day: 6 hours give 60 on top of the 10 stored; 12 hours reach the cap of 100.
		Assert.Equal(70f, Card("buildingGoldMine_1", ",\"CT\":\"" + GameFeed.At(-6 * 3600) + "\",\"VS\":10").ProductionValue(), 1);
		Assert.Equal(100f, Card("buildingGoldMine_1", ",\"CT\":\"" + GameFeed.At(-12 * 3600) + "\",\"VS\":10").ProductionValue(), 1);
		// A level 2 mine with a 12 hour old CT but no production: HasProduction is false and
		// ProductionValue gives 0.
		MetaCard idle = Card("buildingGoldMine_2", ",\"CT\":\"" + GameFeed.At(-12 * 3600) + "\"");
		Assert.False(idle.HasProduction());
		Assert.Equal(0f, idle.ProductionValue());
	}

	[Fact]
	public void SquadPromotionStaysInItsRankAndItsLevelUpHasAPriceAndTime()
	{
		SquadCardDefinition rifle = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>("squadRifle_1_1");
		// The rifle's level chain ends at level 2, in squadRifle_1_2.
		Assert.Equal(2, SquadCardDefinition.GetMaxLevel(rifle));
		Assert.Equal("squadRifle_1_2", rifle.GetMaxLevelDef().friendlyID);
		// The chain reaches rank 2, then leads back to rank 1.
		Assert.Equal(2, SquadCardDefinition.GetMaxRank(rifle));
		Assert.Equal("commodityGold:250", Costs(rifle.GetLevelUpCost()));
		Assert.Equal(TimeSpan.FromSeconds(1800), rifle.GetBuffedLevelUpTime());
		// 8 gems: 1800 s is 5, and 250 gold is 2.5, rounded up to 3.
		Assert.Equal(8, rifle.GetImmediateLevelUpCost().Amount);

		// Buffs and weapon come from the base definition.
		MetaCard squad = Card("squadRifle_1_2", ",\"U\":[1,5]");
		// Buff(0) names buffHealth and Buff(1) names none, though U lists two values.
		Assert.Equal("buffHealth", squad.Buff(0));
		Assert.Null(squad.Buff(1));
		Assert.Equal("weaponRifle", squad.Weapon);
	}

	[Fact]
	public void TheHomeIslandIsMadeWithEveryLandSegmentUnlocked()
	{
		for (int segment = 0; segment < 6; segment++)
		{
			// Six land segment definitions, 0 to 5, each with a card in the profile;
			// IslandCards(0) must list all six.
			LevelWorld.Cards<AttributeCardDefinition>(new AttributeCardDefinition { friendlyID = "attributeLandSeg" + segment + "_0", cardType = "attribute" });
			Card("attributeLandSeg" + segment + "_0");
		}
		IslandCards island = new IslandCards(0);
		Assert.Equal(6, island.Cards("attribute").Count(c => c.FID.StartsWith("attributeLandSeg")));
	}

	[Fact]
	public void CommodityIdsCarryTheirAmountAndShortfallsAreMerged()
	{
		CardDefinitionManager cards = MonoSingletonAuto<CardDefinitionManager>.Instance;
		MetaCard gold = cards.InstanceCardFromFriendlyID("commodityGold:30");
		Assert.Equal("commodityGold", gold.FID);
		// The amount after the colon becomes the card's Value, and an unknown commodity gives
		// null.
		Assert.Equal(30, gold.Value);
		Assert.Equal("commodity", gold.Type());
		Assert.Null(cards.InstanceCardFromFriendlyID("commodityNothing:3"));

		// 250 + 100 gold against 300 held is 50 short (1 gem); the oil is held.
		List<string> costs = new List<string> { "commodityGold:250", "commodityOil:50", "commodityGold:100" };
		Assert.Equal(new[] { "commodityGold:50" }, cards.MissingCommoditiesList(costs));
		// 50 gold is half of 1000 at 10 gems, so 0.5, rounded up to 1.
		Assert.Equal(1, cards.MissingCommoditiesToHard(costs));
	}

	[Fact]
	public void APurchaseGoesAheadWhenAffordableAndUnderTheConfirmationThreshold()
	{
		List<string> calls = new List<string>();
		foreach (string cost in new[] { "commodityGold:300", "commodityGold:301", "commodityGem:99", "commodityGem:100", "commodityViewAd", "gold:5" })
		{
			// 300 gold is exactly what is held, and 99 gems stay below the threshold of 100.
			// commodityViewAd is bought at once, and gold:5, not a commodity ID, is cancelled.
			XUIPurchaseButton.CheckPurchaseIsValid(cost, null, c => calls.Add("buy " + cost), null, c => calls.Add("cancel " + cost));
		}
		// Too little gold, or gems at the threshold, need a dialog first (none is on screen here).
		Assert.Equal(new[] { "buy commodityGold:300", "buy commodityGem:99", "buy commodityViewAd", "cancel gold:5" }, calls);
	}
}
