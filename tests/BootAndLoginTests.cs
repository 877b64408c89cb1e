using System;
using System.IO;
using System.Linq;
using Xunit;

// The boot's server part (ProfileManager.WaitForInit): connect, data-file hashes, the boot data
// files, profile creation on the first run and login with the stored UID file on later runs; then
// the requests GameFlow.Boot sends once the profile is in.
public class BootAndLoginTests : ServerFixture
{
	[Fact]
	public void FirstRunCreatesAProfileThatTheNextRunLogsInTo()
	{
		Assert.True(Boot());
		string uid = (string)Profile.GetUID();
		int cards = Profile.GetCards().Count;
		Assert.False(string.IsNullOrEmpty(uid));
		Assert.True(Profile.Gold() > 0);
		Assert.NotEmpty(Profile.BuildingCards());
		Assert.NotNull(MetaConstsManager.metaConsts);
		Assert.NotNull(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>("buildingHQ_1"));
		Assert.Single(Directory.GetFiles(dataPath, "*_UID.json"));

		NewSession();
		Assert.True(Boot());
		Assert.Equal(uid, (string)Profile.GetUID());
		Assert.Equal(cards, Profile.GetCards().Count);
	}

	[Fact]
	public void ADamagedCachedDataFileIsFetchedAgain()
	{
		Assert.True(Boot());
		string cached = Path.Combine(dataPath, "AllTheCards2.JSON");
		byte[] good = File.ReadAllBytes(cached);
		File.WriteAllBytes(cached, new byte[] { 1, 2, 3 });

		NewSession();
		Assert.True(Boot());
		Assert.Equal(good.Length, File.ReadAllBytes(cached).Length);
		Assert.NotNull(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>("buildingHQ_1"));
	}

	[Fact]
	public void AfterLoginTheBootLoadsMissionsAndSetsUpPathsAndTheTutorialBarracks()
	{
		Assert.True(Boot());
		Assert.False(Request(del => MonoSingletonAuto<MissionManager>.Instance.OnBoot_Async(e => del(e))));
		Assert.False(Request(del => MonoSingletonAuto<IslandManager>.Instance.ValidateIslandCards(e => del(e))));
		Assert.False(Request(del => MonoSingletonAuto<SquadManager>.Instance.ValidateBarracksCards(e => del(e))));
		Assert.False(Request(Profile.RequestGlobalPost));

		MetaCard paths = Profile.FindCard("miscIslandPath");
		Assert.NotEmpty(paths.PierPaths());
		MetaCard barracks = Profile.FindCard("barrackTutorial_0_0");
		Assert.Equal(Profile.SquadCards().Take(barracks.AssignedIIDs.Length).Select(c => c.IID), barracks.AssignedIIDs);
	}

	[Fact]
	public void ABootDataFileTheServerLacksFailsTheBoot()
	{
		string data = Path.Combine(dataPath, "..", "server-data");
		Directory.CreateDirectory(data);
		foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ServerData"))) {
			if (Path.GetFileName(file) != "Weapons.JSON") {
				File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
			}
		}
		Environment.SetEnvironmentVariable("GAME_SERVER_DATA", data);
		try {
			GameServer.Start(0, savePath);
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER_DATA", null);
		}

		Assert.False(Boot());
		Assert.Equal(ServerDataManager.ServerErrorType.ServerRefused, Server.GetErrorType());
		RunUntil(() => false, 2);
		Assert.Equal(ProfileManager.LogInStatus.Failed, Profile.logInStatus);
		Assert.Empty(Directory.GetFiles(dataPath, "*_UID.json"));
	}
}
