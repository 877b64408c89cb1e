using System.Collections;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Sits in each level scene and runs the level's life: loads the level's enemies, weapons and
/// projectiles, builds the island of the active mission, announces the level ("OnLevelAwake",
/// "OnLevelReady"), and on EndLevel reports the result to the server, announces the exit
/// ("OnStartLevelExit", "OnLevelExit") and releases the level's assets. GameFlow.RunLevel waits
/// on LevelRunning.
/// </summary>
public sealed class LevelController : MonoSingleton<LevelController>
{
	public enum LevelExitReason
	{
		none = 0,
		missionComplete,
		missionFail_squadDead,
		missionFail_timeOut,
		missionQuit,
	}

	/// <summary>
	/// Time the end of the level stays on screen once the server has answered.
	/// </summary>
	private const float exitPresentationTime = 3f;

	private static bool levelRunning = false;
	private static LevelExitReason exitReason = LevelExitReason.none;

	private bool levelPlaying = false;
	private bool exiting = false;
	private bool exitResponseValid = false;

	public static bool LevelRunning
	{
		get { return levelRunning; }
	}

	public static LevelExitReason ExitReason
	{
		get { return exitReason; }
	}

	/// <summary>
	/// Set once the server has answered the end of the mission.
	/// </summary>
	public bool ExitResponseValid
	{
		get { return exitResponseValid; }
	}

	private void Awake()
	{
		levelRunning = true;
		exitReason = LevelExitReason.none;
		levelPlaying = false;
		exiting = false;
		exitResponseValid = false;
	}

	private IEnumerator Start()
	{
		// The game controller must exist to hear that the level is awake.
		MonoSingletonAuto<GunSquadGameController>.Create();

		yield return StartCoroutine(GameAssetManager.LoadLevelCharactersAsync());
		yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.LoadLevelWeaponsAsync());

		if (MissionManager.ActiveMissionInstance != null)
		{
			bool projectilesLoaded = false;
			MonoSingletonAuto<ProjectileManager>.Instance.LoadProjectiles(MonoSingletonAuto<WeaponManager>.Instance.EnumerateLevelProjectiles(), delegate(bool err) { projectilesLoaded = true; });
			while (!projectilesLoaded)
			{
				yield return null;
			}
		}

		IslandCards islandCards = MissionManager.GetIslandCards();
		if (islandCards != null)
		{
			yield return StartCoroutine(MonoSingletonAuto<LevelBuilder>.Instance.LoadIslandAssets(islandCards));
			MonoSingletonAuto<LevelBuilder>.Instance.BuildLevel(gameObject, islandCards, false);
		}

		if (exiting)
		{
			yield break;
		}

		EventManager.BroadcastEvent("OnLevelAwake", this);
		EventManager.BroadcastEvent("OnLevelReady", this);
		levelPlaying = true;
	}

	/// <summary>
	/// True while the level is built and no exit has begun.
	/// </summary>
	public static bool IsLevelPlaying()
	{
		return MonoSingleton<LevelController>.ValidInstance(false) && Instance.levelPlaying && !Instance.exiting;
	}

	public bool LevelExiting()
	{
		return exiting;
	}

	/// <summary>
	/// Ends the running level for the given reason; later calls while it exits are ignored.
	/// </summary>
	public static void EndLevel(LevelExitReason reason)
	{
		if (!levelRunning || !MonoSingleton<LevelController>.ValidInstance(false))
		{
			return;
		}
		Instance.BeginExit(reason);
	}

	/// <summary>
	/// Leaving the game from a level abandons the mission; outside a level the application quits.
	/// </summary>
	public static void QuitGame()
	{
		if (levelRunning && MonoSingleton<LevelController>.ValidInstance(false))
		{
			EndLevel(LevelExitReason.missionQuit);
		}
		else
		{
			Application.Quit();
		}
	}

	private void BeginExit(LevelExitReason reason)
	{
		if (exiting)
		{
			return;
		}

		exiting = true;
		exitReason = reason;
		EventManager.BroadcastEvent("OnStartLevelExit", this);
		StartCoroutine(ExitLevel(reason));
	}

	private IEnumerator ExitLevel(LevelExitReason reason)
	{
		bool answered = false;
		MonoSingletonAuto<MissionManager>.Instance.RequestEndMission(reason, delegate(bool error)
		{
			answered = true;
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
		});

		while (!answered)
		{
			yield return null;
		}
		exitResponseValid = true;

		float timer = exitPresentationTime;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;
			yield return null;
		}

		EventManager.BroadcastEvent("OnLevelExit", this);
		yield return StartCoroutine(MonoSingletonAuto<GameAssetManager>.Instance.TryUnloadLevelAssets());

		levelPlaying = false;
		levelRunning = false;
	}

	public override void OnDestroy()
	{
		// A level unloaded without an exit still stops GameFlow from waiting on it.
		levelRunning = false;
		base.OnDestroy();
	}
}
