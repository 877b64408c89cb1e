using System;
using System.IO;
using UnityEngine;
using Xunit;

// What the game keeps on the device between runs: the profile's UID file (with the backup a profile
// transfer makes) and the settings it stores in PlayerPrefs.
public class DeviceSaveTests : IDisposable
{
	DeviceFolder device = new DeviceFolder();

	public DeviceSaveTests()
	{
		PlayerLoop.Reset();
		// As ProfileManager does before logging in; it names the UID file.
		ServerDataManager.Instance.SetServer(ServerDataManager.MetaServers.GAEExternalProduction);
	}

	public void Dispose()
	{
		device.Dispose();
	}

	static string StoredProfile()
	{
		MetaID uid;
		MetaID secret;
		ServerDataManager.Instance.LoadUID(out uid, out secret);
		return uid.Valid() ? uid + ":" + secret : "none";
	}

	// A new run of the game: a fresh world that reads the device's files again.
	static void Restart()
	{
		Application.Quit();
		string folder = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		using (new DeviceFolder()) {
			PlayerPrefs.HasKey("any");
		}
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
		PlayerLoop.Reset();
		ServerDataManager.Instance.SetServer(ServerDataManager.MetaServers.GAEExternalProduction);
	}

	[Fact]
	public void TheStoredProfileSurvivesARestartAndATransferBackupBringsItBack()
	{
		Assert.Equal("none", StoredProfile());
		ServerDataManager.Instance.SaveUID((MetaID)"p-1", (MetaID)"s-1");
		Restart();
		Assert.Equal("p-1:s-1", StoredProfile());

		ServerDataManager.Instance.BackupUIDFile();
		Assert.True(ProfileTransferUtil.Instance.HasLocalBackup());
		Assert.True(ServerDataManager.Instance.DeleteUIDFile());
		Assert.Equal("none", StoredProfile());
		Assert.Equal(ProfileTransferUtil.Result.Success, ProfileTransferUtil.Instance.RestoreLocalBackup());
		Assert.Equal("p-1:s-1", StoredProfile());
	}

	[Fact]
	public void AnUnreadableOrMissingUidFileMeansNoProfile()
	{
		Assert.False(ServerDataManager.Instance.DeleteUIDFile());
		Assert.False(ProfileTransferUtil.Instance.HasLocalBackup());
		Assert.Equal(ProfileTransferUtil.Result.CannotPrepareUidFile, ProfileTransferUtil.Instance.RestoreLocalBackup());

		ServerDataManager.Instance.SaveUID((MetaID)"p-1", (MetaID)"s-1");
		string uidFile = Directory.GetFiles(device.Root, "*_UID.json")[0];
		File.WriteAllText(uidFile, "{\"u\":");
		Assert.Equal("none", StoredProfile());
	}

	[Fact]
	public void OptionsChosenInTheOptionsScreenAreAppliedAtTheNextBoot()
	{
		MissionManager.Instance.PreBoot();
		Assert.True(MissionManager.Instance.GameMusicOn);
		Assert.False(MissionManager.Instance.LeftHandOn);
		MissionManager.Instance.GameMusicOn = false;
		MissionManager.Instance.LeftHandOn = true;

		Restart();
		MissionManager.Instance.PreBoot();

		Assert.False(MissionManager.Instance.GameMusicOn);
		Assert.True(MissionManager.Instance.GameSfxOn);
		Assert.True(MissionManager.Instance.LeftHandOn);
		Assert.False(MissionManager.Instance.AimAboveOn);
	}
}
