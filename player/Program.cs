// The start program: starts the game server stand-in and points the game at it, does the engine's part
// of loading the boot scene and the scenes the boot loads, then runs the engine stand-in's frame loop at
// the engine's pace until the game quits or the limit given on the command line is reached.
//   dotnet run --project player -- [frames]            stop after that many frames
//   dotnet run --project player -- --seconds <s>       stop after that many seconds
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	const float FrameTime = 1f / 30f;

	static int Main(string[] args)
	{
		long frameLimit = long.MaxValue;
		double secondLimit = double.MaxValue;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--seconds" && i + 1 < args.Length) {
				secondLimit = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
			} else {
				frameLimit = long.Parse(args[i]);
			}
		}

		GameServer.Start();
		LoadBootScene();

		Stopwatch clock = Stopwatch.StartNew();
		long frame = 0;
		while (!PlayerLoop.QuitRequested && frame < frameLimit && clock.Elapsed.TotalSeconds < secondLimit) {
			PlayerLoop.RunFrame(FrameTime);
			frame++;
			double ahead = frame * FrameTime - clock.Elapsed.TotalSeconds;
			if (ahead > 0) {
				Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
		}
		System.Console.WriteLine("[player] stopped after " + frame + " frames" + (PlayerLoop.QuitRequested ? " (the game quit)" : ""));
		GameServer.Stop();
		return 0;
	}

	// What the boot scene holds: the boot camera, the debug switches, the notification object, the social
	// helper and the flow controller, with the inspector fields the code reads. GameFlowController.Start
	// runs on the first frame.
	public static void LoadBootScene()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;

		GameObject cameraObject = new GameObject("BootCamera");
		cameraObject.tag = "MainCamera";
		Camera bootCamera = cameraObject.AddComponent<Camera>();

		GameObject boot = new GameObject("Boot");
		boot.AddComponent<DebugGlobal>();
		MakeNotifications();
		ZALVATIAUnitySocialHelper social = new GameObject("SocialHelper").AddComponent<ZALVATIAUnitySocialHelper>();
		social.googlePlayFeatures = ZALVATIAUnitySocialHelper.GooglePlayFeatures.Leaderboards | ZALVATIAUnitySocialHelper.GooglePlayFeatures.Achievements;
		GameObject globalScenes = new GameObject("GlobalScenes");
		globalScenes.SetActive(false);
		GameFlowController flow = boot.AddComponent<GameFlowController>();
		flow.bootCamera = bootCamera;
		flow.globalScenesPrefab = globalScenes;
	}

	// The boot scene's notification object: the manager and the tasks it schedules.
	public static ZALVATIANotificationManager MakeNotifications()
	{
		GameObject notifications = new GameObject("Notifications");
		ZALVATIANotificationManager manager = notifications.AddComponent<ZALVATIANotificationManager>();
		notifications.AddComponent<ZALVATIANotificationTasks>();
		return manager;
	}

	// The objects of the game's own classes that a scene the boot loads holds; they go with the scene.
	static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == "SplashScreen") {
			SceneManager.MoveGameObjectToScene(new GameObject("SplashScreen", typeof(SplashScreen)), scene);
		}
	}
}
