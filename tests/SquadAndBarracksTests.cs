using System;
using System.Linq;
using Xunit;

// The squad: picking a new member and spinning its buff (the squad member screens), and the
// barracks' cool-down after a mission and its restore for gems (the squad builder).
public class SquadAndBarracksTests : ServerFixture
{
	public SquadAndBarracksTests()
	{
		Assert.True(Boot());
	}

	[Fact]
	public void APickedSquadMemberJoinsAndItsBuffSpinIsPaidInGems()
	{
		int squads = Profile.SquadCards().Length;
		Assert.False(Request(del => Profile.RequestPickSquad("squadRifle_1_1", del)));
		Assert.Equal(squads + 1, Profile.SquadCards().Length);

		MetaCard member = Profile.SquadCards().Last();
		int gems = Profile.Gems();
		Assert.False(Request(del => Profile.RequestSpinBuff(member.IID, del)));
		member = Profile.FindCard(member.IID);
		SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>("squadRifle");
		Assert.Contains(member.Buff(member.BuffCount() - 1), baseDef.validBuffs);
		Assert.Equal(gems - CommodityAmount.CostStringToCommodityList(MetaConstsManager.metaConsts.squadGeneralSpinBuffCost, string.Empty)[0].Amount, Profile.Gems());
	}

	[Fact]
	public void UsedBarracksCoolDownUntilRestoredForGems()
	{
		Assert.False(Call(MonoSingletonAuto<SquadManager>.Instance.ValidateBarracksCards));
		MetaCard barracks = Profile.FindCard("barrackTutorial_0_0");
		Assert.False(Request(del => Profile.RequestUseBarracks(barracks.IID, del)));
		TimeSpan cooling = Profile.FindCard(barracks.IID).TimeStamps[0].SpanToServer();
		Assert.True(cooling.TotalSeconds > 0);

		int gems = Profile.Gems();
		int cost = MetaConstsManager.CoolTimeToHard(cooling);
		Assert.False(Request(del => Profile.RequestCoolBarracks(barracks.IID, del)));
		MetaCard cooled = Profile.FindCard(barracks.IID);
		Assert.True(cooled.TimeStamps == null || cooled.TimeStamps[0].SpanToServer().TotalSeconds <= 0);
		// The price of the time left, which may have shrunk by a second on the way.
		Assert.InRange(gems - Profile.Gems(), Math.Max(1, cost - 1), cost);
	}
}
