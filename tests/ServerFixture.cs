using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// A game talking to the server stand-in: a fresh data folder, the server started with its own save
/// folder, an empty world with the game's managers, and helpers that run frames until the game's
/// own calls finish. Each test class that talks to the server derives from it.
/// </summary>
public class ServerFixture : IDisposable
{
	readonly string root;
	protected readonly string dataPath;
	protected readonly string savePath;

	public ServerFixture()
	{
		root = Path.Combine(Path.GetTempPath(), "server-test-" + Guid.NewGuid().ToString("N"));
		dataPath = Path.Combine(root, "data");
		savePath = Path.Combine(root, "server");
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		GameServer.Start(0, savePath);
		NewSession();
	}

	public virtual void Dispose()
	{
		GameServer.Stop();
		PlayerLoop.Reset();
		try {
			Directory.Delete(root, true);
		} catch (IOException) {
		}
	}

	protected static ProfileManager Profile
	{
		get { return MonoSingletonAuto<ProfileManager>.Instance; }
	}

	protected static ServerDataManager Server
	{
		get { return MonoSingletonAuto<ServerDataManager>.Instance; }
	}

	/// <summary>
	/// An empty world with the game's managers, as a new start of the program has.
	/// </summary>
	protected static void NewSession()
	{
		PlayerLoop.Reset();
		// The server error handler keeps its dialog state in static fields, which a new program starts
		// afresh (a dialog a test left open would otherwise hold back the next test's).
		foreach (string field in new[] { "errorDialogOpen", "connectivityErrorOpen", "retryPending", "wasConnected" }) {
			typeof(ServerErrorHandler).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, field == "wasConnected");
		}
		ProjectGlobals.CreateManagers();
	}

	/// <summary>
	/// Runs frames until the condition holds; false when it still fails after the frame cap.
	/// </summary>
	protected static bool RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames; i++) {
			if (done()) {
				return true;
			}
			PlayerLoop.RunFrame(0.1f);
			Thread.Sleep(1);
		}
		return done();
	}

	/// <summary>
	/// The server part of GameFlow.Boot: the boot file groups, then ProfileManager.WaitForInit
	/// (connect, data-file hashes, boot files, login, profile); true once login has ended.
	/// </summary>
	protected static bool Boot()
	{
		StartBoot();
		RunUntil(() => Profile.logInStatus != ProfileManager.LogInStatus.InProgress && Profile.logInStatus != ProfileManager.LogInStatus.Complete);
		return Profile.logInStatus == ProfileManager.LogInStatus.Ended;
	}

	protected static void StartBoot()
	{
		ProfileManager profile = Profile;
		profile.SetBootFileGroups(new List<string>() { "Boot1", "Boot2" });
		profile.ForceRestart();
		profile.ResetBootFileGroups();
		ServerErrorHandler.RegisterServerRetryHandler();
		profile.StartCoroutine(profile.WaitForInit());
	}

	/// <summary>
	/// Sends one request through the game's call and runs frames until its answer; returns the
	/// error flag the game's callback gets.
	/// </summary>
	protected static bool Request(Action<ServerDataManager.ServerResponseDel> send)
	{
		bool answered = false;
		bool error = false;
		send(e => { answered = true; error = e; });
		if (!RunUntil(() => answered)) {
			throw new TimeoutException("no answer");
		}
		return error;
	}

	/// <summary>
	/// The same for a manager's call that reports through an Action.
	/// </summary>
	protected static bool Call(Action<Action<bool>> send)
	{
		return Request(del => send(e => del(e)));
	}

	/// <summary>
	/// Lets time pass on the server: it stops, every time it keeps moves back by that span, and the
	/// game starts again (a new session logs in).
	/// </summary>
	protected void PassTime(TimeSpan span)
	{
		GameServer.Stop();
		string file = Path.Combine(savePath, "server.json");
		string json = Regex.Replace(File.ReadAllText(file), "\\d{4}-\\d\\d-\\d\\dT\\d\\d:\\d\\d:\\d\\dZ", m =>
			(DateTime.Parse(m.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) - span).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
		File.WriteAllText(file, json);
		GameServer.Start(0, savePath);
		NewSession();
		Assert.True(Boot());
	}

	/// <summary>
	/// Starts the game again as this test's player, or as another player with a profile of their
	/// own on this server (from another data folder); returns the public ID of the one logged in.
	/// </summary>
	protected string SwitchPlayer(bool other)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", other ? dataPath + "-other" : dataPath);
		NewSession();
		Assert.True(Boot());
		return (string)Profile.GetAnalID();
	}

	/// <summary>
	/// Makes the other player (or logs them in once more) and comes back; returns their public ID.
	/// </summary>
	protected string OtherPlayer()
	{
		string id = SwitchPlayer(true);
		SwitchPlayer(false);
		return id;
	}
}
