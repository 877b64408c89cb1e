/*
 * The constructor builds a profile as a login starts: no cards or constants, then FirstLogin set
 * 36 hours back, Outpost mission stats and a few cards. Tests hand criteria strings to
 * ProfileManager or QuestManager and check the result. Names resolve to these values: 320 gold
 * with 20 used, hero and HQ at level 1, mines at levels 1 and 2.
 */
using System.Collections.Generic;
using Xunit;

// Criteria expressions: ProfileManager puts the player's values in for the names in a criteria
// string and ExpressionEval works out the result, as quests, offers, tutorials and building
// requirements ask it to.
public class CriteriaTests
{
	ProfileManager profile;

	public CriteriaTests()
	{
		GameFeed.Reset();
		GameFeed.CardsAndConsts("{}");
		profile = MonoSingletonAuto<ProfileManager>.Instance;
		// As a login starts: no profile, cards nor mission stats yet.
		profile.ClearCards();
		GameFeed.Message(MetaMessageResponseID.ResponseProfile, "{\"FirstLogin\":\"" + GameFeed.At(-36 * 3600) + "\"}");
		GameFeed.Message(MetaMessageResponseID.ResponseMetaMissionStats, "{\"Hash\":\"Outpost\",\"Stage\":2,\"TotalWon\":1}");
		// The mine card with no level suffix is not counted: "buildingGoldMineCount * 10 +
		// buildingGoldMineLevel" gives 22, a count of 2 and a top level of 2.
		GameFeed.Cards(
			"""{"FID":"commodityGold","IID":"1","V":320,"VU":20}""",
			"""{"FID":"heroCommander_1","IID":"2"}""",
			"""{"FID":"buildingHQ_1","IID":"3"}""",
			"""{"FID":"buildingGoldMine_1","IID":"4"}""",
			"""{"FID":"buildingGoldMine_2","IID":"5"}""",
			"""{"FID":"buildingGoldMine","IID":"6"}""");
	}

	[Fact]
	public void TheQuestShownIsTheFirstVisibleOneNotCollected()
	{
		QuestManager quests = MonoSingletonAuto<QuestManager>.Instance;
		quests.LoadData();
		GameFeed.DataFile("Quests.JSON", """
[{"UID":"questHQ","visibility":"hqLevel>=2","criteria":"TRUE"},
{"UID":"questMines","visibility":"","criteria":"buildingGoldMineCount>=2 && missionOutpost_TotalWon>=1"},
{"UID":"questRich","visibility":"commodityGold>300","criteria":"commodityGold>=1000","reward":["commodityGem:5"]}]
""");
		// questHQ is hidden because hqLevel is 1, not 2 or more; questMines has no visibility rule
		// and meets both criteria.
		QuestManager.Item quest = quests.FindCurrentQuest();
		Assert.Equal("questMines", quest.UID);
		Assert.True(quest.CriteriaMet());

		// The miscQuest card's C list marks questMines as collected, so the next visible quest,
		// questRich (320 > 300), is shown, though 320 gold falls short of 1000.
		GameFeed.Cards("""{"FID":"miscQuest","IID":"7","C":["questMines"]}""");
		quest = quests.FindCurrentQuest();
		Assert.Equal("questRich", quest.UID);
		Assert.False(quest.CriteriaMet());
		Assert.True(quests.QuestCollected("questMines"));
		Assert.Equal(new[] { "commodityGem:5" }, quests.GetReward("questRich"));
	}

	[Theory]
	[InlineData("commodityGold", 320)]
	[InlineData("commodityGoldUsed", 20)]
	[InlineData("`commodityGold", 1)]
	[InlineData("`commodityOil", 0)]
	[InlineData("heroLevel + hqLevel", 2)]
	[InlineData("buildingGoldMineCount * 10 + buildingGoldMineLevel", 22)]
	[InlineData("missionOutpost_Stage", 2)]
	[InlineData("daysSinceFirstLogin", 1)]
	[InlineData("inClan + pvpUnlocked + unknownName", 0)]
	public void NamesStandForTheProfilesValues(string expression, float value)
	{
		Assert.Equal(value, profile.EvaluateExpression(expression));
	}

	[Theory]
	[InlineData("2+3*4", 14)]
	[InlineData("(2+3)*4", 20)]
	[InlineData("10-4-3", 3)]
	[InlineData("7%4 + 1.5*2", 6)]
	[InlineData("-2*-3", 6)]
	[InlineData("1+1==2 && !(3<2)", 1)]
	[InlineData("1||0&&0", 1)]
	[InlineData("4>=5 || 2!=2", 0)]
	[InlineData("(1+2", 0)]
	[InlineData("", 0)]
	public void ExpressionsFollowArithmeticAndLogicPrecedence(string expression, float value)
	{
		Assert.Equal(value, profile.EvaluateExpression(expression));
	}

	[Fact]
	public void CriteriaListsMustAllHoldAndReportWhatFailed()
	{
		// "name:minimum" means name >= minimum; other entries are expressions; only 1 counts as true.
		Assert.True(profile.EvaluateExpressionBool(new[] { "commodityGold:300", "heroLevel==1" }));
		Assert.False(profile.EvaluateExpressionBool(new[] { "commodityGold:300", "commodityGold:321" }));
		// Bare commodityGold is 320, not 1, so it does not count as true; a null list passes.
		Assert.False(profile.EvaluateExpressionBool("commodityGold"));
		Assert.True(profile.EvaluateExpressionBool((string[])null));

		List<string> failed = null;
		Assert.False(profile.EvaluateExpressionBool(new[] { "commodityGold:300", "hqLevel>1", "commodityOil:1" }, ref failed));
		Assert.Equal(new[] { "hqLevel>1", "commodityOil:1" }, failed);
		// CheckCriteria gives the shortfall of each unmet entry: 500 − 320 = 180, while the met
		// one is left out.
		Assert.Equal(new[] { "commodityGold:180" }, profile.CheckCriteria(new[] { "commodityGold:500", "commodityGold:100" }));
	}

	[Fact]
	public void ValuesFollowTheServersCardChanges()
	{
		Assert.False(profile.EvaluateExpressionBool("commodityGold>=400 && `commodityOil"));
		// A card with a known IID replaces the old values, and a commodityOil card with value 0
		// still makes `commodityOil true.
		GameFeed.Cards("""{"FID":"commodityGold","IID":"1","V":450}""", """{"FID":"commodityOil","IID":"8","V":0}""");
		Assert.True(profile.EvaluateExpressionBool("commodityGold>=400 && `commodityOil"));
	}
}
