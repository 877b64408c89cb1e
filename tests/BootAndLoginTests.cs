using System;
using System.IO;
using System.Linq;
using Xunit;

// The boot as the start runs it (GameFlow.Boot): connect, data-file hashes, the boot data files,
// profile creation on the first run and login with the stored UID file on later runs, the base content
// package, then the requests the boot sends once the profile is in, up to the front end; and the boot's
// server part (ProfileManager.WaitForInit) on its own for its faults.
public class BootAndLoginTests : ServerFixture
{
	// Starts the program's boot scene and runs frames until the boot hands over to the front end.
	static string StartUntilTheFrontEnd()
	{
		NewSession();
		Program.LoadBootScene();
		Assert.True(RunUntil(() => GameFlowController.ValidInstance() && GameFlowController.Instance.FlowStageCount("FrontEnd") > 0));
		return (string)Profile.GetUID();
	}

	[Fact]
	public void TheStartBootsANewProfileThatTheNextStartLogsInTo()
	{
		string uid = StartUntilTheFrontEnd();
		int cards = Profile.GetCards().Count;
		Assert.False(string.IsNullOrEmpty(uid));
		Assert.True(Profile.Gold() > 0);
		Assert.Single(Directory.GetFiles(dataPath, "*_UID.json"));
		Assert.True(AssetManager.AssetExists("Assets/GameData/GameResource/Prefabs/GameResources.prefab"));
		Assert.False(SplashScreen.ValidInstance());
		MetaCard paths = Profile.FindCard("miscIslandPath");
		Assert.NotEmpty(paths.PierPaths());
		MetaCard barracks = Profile.FindCard("barrackTutorial_0_0");
		Assert.Equal(Profile.SquadCards().Take(barracks.AssignedIIDs.Length).Select(c => c.IID), barracks.AssignedIIDs);

		Assert.Equal(uid, StartUntilTheFrontEnd());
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
