/*
 * Each test starts from a freshly booted profile, sends profile requests through Request, and then
 * reads the profile's cards, currencies and builder count to see what the server's answer changed.
 * The asserts expect Request to return false for every request that goes through. GridLocation
 * takes the two coordinates in the opposite order to the build and move requests: a mine built at
 * 10, 12 is looked up at GridLocation(12, 10).
 */
using System;
using Xunit;

// The home base: building, upgrading, collecting what it makes and editing the island, through the
// calls the game's build, upgrade and finish-now dialogs, CollectionManager and LandscapingManager
// make; the game's own view of the profile is checked afterwards.
public class BaseBuildingTests : ServerFixture
{
	public BaseBuildingTests()
	{
		Assert.True(Boot());
	}

	[Fact]
	public void ABuildingTakesItsCostAndABuilderUntilFinishedNow()
	{
		int gold = Profile.Gold();
		int gems = Profile.Gems();
		// The new mine is a level-0 card under construction, and the 100 gold drop checked below
		// is what this build costs.
		Assert.False(Request(del => Profile.RequestStartBuilding("buildingGoldMine", 10, 12, 0, del)));

		MetaCard mine = Profile.GetBuildingCardAtLocation(new GridLocation(12, 10));
		Assert.Equal("buildingGoldMine_0", mine.FID);
		Assert.True(mine.UnderConstruction());
		Assert.Equal(gold - 100, Profile.Gold());
		Assert.Equal(1, Profile.BuildersInUse());

		// The finish cost is read before finishing, because finishing must take exactly this many
		// gems and move the card from level 0 to level 1.
		int finishCost = mine.GetFinishCost();
		Assert.True(finishCost > 0);
		Assert.False(Request(del => Profile.RequestFinishLevelUp(mine.IID, del)));
		// The card is looked up again by its IID, which stays the same while its FID changes with
		// the level.
		mine = Profile.FindCard(mine.IID);
		Assert.Equal("buildingGoldMine_1", mine.FID);
		Assert.False(mine.UnderConstruction());
		Assert.Equal(gems - finishCost, Profile.Gems());
		Assert.Equal(0, Profile.BuildersInUse());
	}

	[Fact]
	public void AnImmediateUpgradeCostsGemsAlone()
	{
		MetaCard hq = Profile.FindCard("buildingHQ_1");
		int gold = Profile.Gold();
		int gems = Profile.Gems();
		// The first entry of the immediate upgrade cost is taken as its gem price; gold is checked
		// afterwards to stay unchanged.
		int cost = hq.GetUpgradeCost(true)[0].Amount;
		Assert.Equal(ResourceErrorType.None, hq.CanUpgrade(true));

		Assert.False(Request(del => Profile.RequestLevelUp(hq.IID, 1, true, del)));
		Assert.Equal("buildingHQ_2", Profile.FindCard(hq.IID).FID);
		Assert.Equal(2, Profile.GetHQLevel());
		Assert.Equal(gems - cost, Profile.Gems());
		Assert.Equal(gold, Profile.Gold());
	}

	[Fact]
	public void CollectingTakesWhatAMineMadeSinceTheLastCollection()
	{
		PassTime(TimeSpan.FromHours(1));
		MetaCard mine = Profile.FindCard("buildingGoldMine_1");
		// ProductionValue is fractional and the cast truncates it, so 12.7 gives 12 here while a
		// collection may pay 13; hence the range from made to made + 1 below.
		int made = (int)mine.ProductionValue();
		Assert.True(made > 0);
		int gold = Profile.Gold();

		Assert.True(MonoSingletonAuto<CollectionManager>.Instance.AddRequest(mine.IID));
		Assert.True(RunUntil(() => Profile.Gold() != gold));
		Assert.InRange(Profile.Gold() - gold, made, made + 1);
		Assert.False(MonoSingletonAuto<CollectionManager>.Instance.HasRequest(mine.IID));
		// After collecting, less than one unit is left, since only the time spent in these few
		// frames has passed.
		Assert.True(Profile.FindCard(mine.IID).ProductionValue() < 1);
	}

	[Fact]
	public void EditingTheIslandMovesBuildingsAndReshapesTheLand()
	{
		MetaCard turret = Profile.FindCard("buildingTurret_1");
		MetaMultiMove move = new MetaMultiMove();
		move.internalID = (string)turret.IID;
		// The third value becomes the turret's GridA, as the assert on 2 below shows.
		move.XYAs = new int[] { 14, 10, 2 };
		Assert.False(Request(del => Profile.RequestMoveItems(new[] { move }, del)));
		Assert.Equal(turret.IID, Profile.GetBuildingCardAtLocation(new GridLocation(10, 14)).IID);
		Assert.Equal(2, Profile.FindCard(turret.IID).GridA);

		LandscapingRequest raise = new LandscapingRequest();
		raise.column = 9;
		raise.row = 11;
		raise.newHeight = 3;
		Assert.True(MonoSingletonAuto<LandscapingManager>.Instance.AddRequest(raise));
		Assert.False(Request(MonoSingletonAuto<LandscapingManager>.Instance.FlushRequests));
		MetaCard island = Profile.FindCard("islandHome_1");
		// The island card keeps parallel X, Y and A arrays; the index of column 9 finds its row
		// and its new height of 3.
		int at = Array.IndexOf(island.X, 9);
		Assert.Equal(new[] { 9, 11, 3 }, new[] { island.X[at], island.Y[at], island.A[at] });
	}
}
