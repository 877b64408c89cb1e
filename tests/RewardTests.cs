/*
 * Tests the server-backed reward flows: a free gacha pull, collecting a completed collection and
 * finishing a quest. The constructor boots the server fixture before each test, and each request
 * must return false before the profile is checked.
 */
using System.Linq;
using Xunit;

// What the player is given: a free gacha pull (the gacha screen), a completed collection's reward
// (the card collection screen) and a finished quest (the quest panel).
public class RewardTests : ServerFixture
{
	public RewardTests()
	{
		Assert.True(Boot());
	}

	[Fact]
	public void AFreeGachaPullGivesOneOfThePacksRewardsAndWaitsForItsTimer()
	{
		MetaGachaBest pack = MetaGachaManager.FindGachaItem("miscGachaFree");
		RewardCardHelper helper = new RewardCardHelper();
		// The snapshot comes before the pull so that GatherRewards can be checked for exactly one
		// card.
		Profile.SnapshotCards();
		Assert.False(Request(del => Profile.RequestPullGacha("miscGachaFree", del)));

		MetaCard reward = helper.GatherRewards(null).Single();
		// Pack rewards are "fid:..." strings; only the part before the first colon is compared.
		Assert.Contains(pack.Rewards, r => r.Split(':')[0] == reward.FID);
		Assert.True(Profile.FindCard("miscGachaFree").UnderConstruction());
	}

	[Fact]
	public void ACompletedCollectionsRewardIsCollectedOnce()
	{
		CollectionCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CollectionCardDefinition>("collectionSquads");
		bool waiting, complete;
		int rank;
		string reward;
		def.GetUIInfo(out waiting, out complete, out rank, out reward);
		Assert.True(waiting);
		MetaCard collection = Profile.CollectionCards().Single();
		Assert.Equal(def.collectionIDs.Length, collection.Collection.Length);
		int gems = Profile.Gems();

		Assert.False(Request(del => Profile.RequestCollectRewards(new[] { collection.IID }, del)));
		def.GetUIInfo(out waiting, out complete, out rank, out reward);
		Assert.False(waiting);
		// The gem gain equals the amount after the colon in the first collection reward.
		Assert.Equal(gems + int.Parse(def.collectionRewards[0].Split(':')[1]), Profile.Gems());
	}

	[Fact]
	public void AMetQuestIsFinishedForItsRewardAndTheNextOneComesUp()
	{
		QuestManager quests = MonoSingletonAuto<QuestManager>.Instance;
		QuestManager.Item quest = quests.FindCurrentQuest();
		Assert.True(quest.CriteriaMet());
		int gold = Profile.Gold();

		Assert.False(Request(del => Profile.RequestQuestFinish(quest.UID, del)));
		Assert.True(quests.QuestCollected(quest.UID));
		// The gold gain equals the amount after the colon in the quest's first reward.
		Assert.Equal(gold + int.Parse(quests.GetReward(quest.UID)[0].Split(':')[1]), Profile.Gold());
		Assert.NotEqual(quest.UID, quests.FindCurrentQuest().UID);
	}
}
