/*
 * Plays through the world map and PvP calls against the server, each test starting from a booted
 * session. It loads the PostBoot server file group, uncovers a hex for its gold cost, and plays a
 * PvE mission with the start, proceed and end requests in that order. A PvP test then makes a
 * second player, attacks their base with the same mission calls, and logs in as that player to
 * find the battle logged.
 */
using System.Linq;
using Xunit;

// The world map (archipelago): its data group, the PvE missions on it, uncovering its hexes and
// playing a mission; then a PvP attack on another player's base, through ArchipelagoManager,
// MissionManager and PVPManager as the map and squad screens call them.
public class WorldMapAndPvPTests : ServerFixture
{
	public WorldMapAndPvPTests()
	{
		Assert.True(Boot());
	}

	/// <summary>
	/// Loads the PostBoot server file group, which the map and PvP data need. As with Request, it
	/// returns the error flag, so false means success.
	/// </summary>
	static bool LoadPostBoot()
	{
		ProfileManager.ServerFileGroup group = Profile.GetServerFileGroup("PostBoot");
		return Call(done => Profile.StartCoroutine(group.RequestFiles_Async(null, done)));
	}

	[Fact]
	public void UncoveringAHexPaysItsCostAndIsKept()
	{
		Assert.False(LoadPostBoot());
		ArchipelagoManager map = MonoSingletonAuto<ArchipelagoManager>.Instance;
		// The cost array is read at [2, 0], which is the hex with X 0 and Y 2 that the request
		// below uncovers.
		int cost = map.gridRevealCosts[2, 0];
		Assert.True(cost > 0);
		int gold = Profile.Gold();

		Assert.False(Request(del => Profile.RequestUncoverArch(new int[] { 0, 2 }, del)));
		MetaCard uncovered = Profile.FindCard("miscArchUncover");
		Assert.Equal(new[] { 0, 2 }, new[] { uncovered.X[0], uncovered.Y[0] });
		Assert.Equal(gold - cost, Profile.Gold());
	}

	[Fact]
	public void AWonMissionMovesToItsNextStageWithItsRewards()
	{
		Assert.False(LoadPostBoot());
		Assert.False(Request(Profile.RequestAllMissionData));
		ArchipelagoManager map = MonoSingletonAuto<ArchipelagoManager>.Instance;
		map.CollectPVEMissions();
		MetaMissionData mission = map.currentVisibleMissions.First();
		int gold = Profile.Gold();

		MissionManager missions = MonoSingletonAuto<MissionManager>.Instance;
		Assert.False(Call(del => missions.RequestStartMission(mission.hash, del)));
		Assert.False(Call(del => missions.RequestProceedMission(mission.hash, del)));
		Assert.False(Call(del => missions.RequestEndMission(LevelController.LevelExitReason.missionComplete, del)));

		MetaMissionStat stat = Profile.GetMissionStat(mission.hash);
		Assert.Equal(1, stat.Stage);
		Assert.Equal(1, stat.TotalWon);
		Assert.True(Profile.Gold() > gold);
	}

	[Fact]
	public void APvPAttackFindsAnotherBaseAndAWinPaysAndLogsTheBattle()
	{
		// Makes sure a second player with a base of their own exists on this server, so the PvP
		// search has someone to find.
		OtherPlayer();
		Assert.False(LoadPostBoot());
		PVPManager pvp = MonoSingletonAuto<PVPManager>.Instance;
		Assert.False(Call(pvp.OpenPVPSession));
		Assert.False(Call(pvp.NewPVPEnemy));
		Assert.NotEmpty(pvp.PVPSessionContext().islandCards.Cards("building"));
		int trophies = Profile.Trophies();

		string pvpMission = MetaConstsManager.metaConsts.missionUID_pvpEnemy;
		MissionManager missions = MonoSingletonAuto<MissionManager>.Instance;
		Assert.False(Call(del => missions.RequestStartMission(pvpMission, del)));
		Assert.False(Call(del => missions.RequestProceedMission(pvpMission, del)));
		Assert.False(Call(del => missions.RequestEndMission(LevelController.LevelExitReason.missionComplete, del)));
		Assert.False(pvp.PVPSessionOpen());
		Assert.True(Profile.Trophies() > trophies);

		// The battle log is checked from the defender's side, after logging in as the other
		// player.
		SwitchPlayer(true);
		Assert.Single(Profile.BattleLog);
	}
}
