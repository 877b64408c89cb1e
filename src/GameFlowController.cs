/*
 * Drives game boot, restart and inactivity state through one scene-wide controller: Start
 * initializes core systems, timestamps activity and launches the game shell coroutine. Static
 * properties expose the restart and loading flags, reading false and dropping writes when no valid
 * instance exists, and OnGameShellRestart clears all three restart flags. Inactivity checks
 * compare the time since the last reset against a threshold in seconds, and resuming the app after
 * that threshold latches a silent restart that later checks keep returning until
 * InitInactivityTimeOut runs. The controller also loads shared assets once, activates deferred
 * objects and counts flow stage starts by name.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ZALVATIA;

public sealed class GameFlowController : MonoSingleton<GameFlowController> {
	public GameObject globalScenesPrefab;

	private float serverBootTime = 0; // Initialized to 0
	private bool forceRestart = false;
	private bool notifyRestart = false;
	public bool testNotifyRestart = false;

	public Camera bootCamera = null; //Set in inspector

	private string levelToLoad = string.Empty;
	private bool loadingServerData = false;
	/// <summary>
	/// Starts true, so a restart reads as pending until OnGameShellRestart clears it.
	/// </summary>
	private bool pendingRestart = true;

	// Flow-Control for debugging loading screens
	public bool debugPauseLoading = false; // Set true to have the flow coroutine waiting on the current frame to continue.
	public bool debugAdvanceLoading = false; // Set true to have the flow coroutine move forwards one frame when debugPauseLoading is on.
	
	public string debugInactivityTimer = string.Empty;

	[NonSerialized]
	public bool enableInactivityTimeOut;
	[NonSerialized]
	public bool installLocalAssetBundles;
	[NonSerialized]
	public bool copyAndInstallLocalAssetBundles;

	private DateTime lastActivityTimeStamp;

	private IAssetBundleRef commonComponentsRef;
	private AssetRef gameResourceRef;

	public List<GameObject> postBootAwakeList = new List<GameObject>();

	public string GameFlowStage {
		get; set;
	}

	/// <summary>
	/// Start counts per stage name, kept for the controller's lifetime and never reset here.
	/// </summary>
	private Dictionary<string, int> flowStageCounts = new Dictionary<string, int>();


	public static bool ForceRestart {
		get {
			if ( ValidInstance(false) ) {
				return Instance.forceRestart;
			}
			return false;
		}
		set {
			if ( ValidInstance(false) ) {
				Instance.forceRestart = value;
			}
		}
	}

	public static bool NotifyRestart {
		get {
			if ( ValidInstance(false) ) {
				return Instance.notifyRestart;
			}
			return false;
		}
		set {
			if ( ValidInstance(false) ) {
				Instance.notifyRestart = value;
			}
		}
	}

	public static bool PendingRestart {
		get {
			if ( ValidInstance(false) ) {
				return Instance.pendingRestart;
			}
			return false;
		}
		set {
			if ( ValidInstance(false) ) {
				Instance.pendingRestart = value;
			}
		}
	}

	public static bool LoadingServerData {
		get {
			if ( ValidInstance(false) ) {
				return Instance.loadingServerData;
			}
			return false;
		}
	}

	/// <summary>
	/// Has no matching setter to clear the flag, so once set it stays true for this instance.
	/// </summary>
	public static void OnBeginLoadServerData() {
		if ( ValidInstance(false) ) {
			Instance.loadingServerData = true;
		}
	}

	#region Time
	public static float ServerBootTime {
		get {
			return Instance.serverBootTime;
		}
		set {
			Instance.serverBootTime = value;
		}
	}

	#endregion

	#region Boot Coroutines

	private void Start() {
		ZALVATIA.Utils.DebugTimeSpan tscreen = new ZALVATIA.Utils.DebugTimeSpan("[TIMER] GameFlowController:Start ");
			
		// Core systems are initialized before the inactivity timestamp is taken and before the
		// game shell coroutine starts, so the shell runs on an initialized core.
		Core.Init();

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		InitInactivityTimeOut();

		StartCoroutine(GameFlow.GameShell());
	}

	public static void QuitGame() {
		LevelController.QuitGame();
	}

	public static string LevelToLoad {
		get {
			return Instance.levelToLoad;
		}
		set {
			if ( ValidInstance(false) ) {
				Instance.levelToLoad = value;
			}
		}
	}

	public static void UpdateServerBootTime() {
		// Adds the last frame's duration, so it must be called once per frame for the total to
		// track elapsed seconds; for example, 60 calls at 0.0166 s each add about 1 s.
		Instance.serverBootTime += Time.deltaTime;
	}

	public static void OnGUI_ShowBootDebugInfo() {
	}

	public IEnumerator LoadCommonComponents() {
		// The references are cached, so a repeated call skips loads that already succeeded; the
		// bundle is only fetched when asset bundles are in use.
		if ( MonoSingletonAuto<AssetManager>.Instance.useAssetBundles && commonComponentsRef == null ) {
			commonComponentsRef = AssetManager.LoadBundle("Common/CommonComponents", false);
			if ( commonComponentsRef != null ) {
				while ( !commonComponentsRef.Loaded ) {
					yield return null;
				}
			}
		}
		if ( gameResourceRef == null ) {
			gameResourceRef = AssetManager.LoadAsset("Assets/GameData/GameResource/Prefabs/GameResources.prefab", false);
			if ( gameResourceRef != null ) {
				while ( !gameResourceRef.Loaded ) {
					yield return null;
				}
			}
			// A failed load leaves the reference null, which ends the routine without
			// instantiating anything, and the next call will try the load again.
			if ( gameResourceRef == null ) {
				yield break;
			}
			GameObject newGo = Instantiate(gameResourceRef.Asset) as GameObject;
			// The spawned resource object is registered as a singleton by hand.
			SingletonGlobals.ManualAddSingleton(newGo);
		}
	}

	public void AwakePostBootComponents() {
		// Null entries are skipped, as are two objects excluded by name that are activated
		// separately; AwakeChartboost activates one of them.
		foreach ( GameObject go in postBootAwakeList ) {
			if ( go == null ) {
				continue;
			}
			if ( go.name == "AmazonGameCircleManager" ) {
				continue;
			}
			if ( go.name == "Chartboost" ) {
				continue;
			}
			if ( !go.activeInHierarchy ) {
				go.SetActive(true);
			}
		}
	}

	public void AwakeChartboost() {
		foreach ( GameObject go in postBootAwakeList ) {
			if ( go.name == "Chartboost" ) {
				if ( !go.activeInHierarchy ) {
					go.SetActive(true);
				}
			}
		}
	}

	public void OnGameShellRestart() {
		ForceRestart = false;
		NotifyRestart = false;
		PendingRestart = false;
	}

	#endregion

	#region Inactivity
	public static void InitInactivityTimeOut() {
		if ( ValidInstance(true) ) {
			ResetInactivityTimeOut();
			Instance.forceTimeoutResult = InactivityTimeOutResult.noRestart;
		}
	}
	public static void ResetInactivityTimeOut() {
		if ( ValidInstance(false) ) {
			Instance.lastActivityTimeStamp = DateTime.UtcNow;
		}
	}
	public enum InactivityTimeOutResult {
		noRestart = 0,
		notifyRestart = 1,
		silentRestart = 2
	}

	private InactivityTimeOutResult forceTimeoutResult = InactivityTimeOutResult.noRestart;

	public static InactivityTimeOutResult TestInactivityTimeOut(int seconds) {
		// A zero or negative threshold, a missing instance or a disabled timeout all give
		// noRestart.
		if ( seconds > 0 && ValidInstance(false) && Instance.enableInactivityTimeOut ) {
			// A latched result from OnApplicationPause wins over the elapsed-time check.
			if ( Instance.forceTimeoutResult != InactivityTimeOutResult.noRestart ) {
				return Instance.forceTimeoutResult;
			}
			TimeSpan timeOut = new TimeSpan(0, 0, seconds);
			TimeSpan inactiveTime = DateTime.UtcNow - Instance.lastActivityTimeStamp;
			// Fires only when inactivity strictly exceeds the threshold: with 300 seconds, 301 s
			// inactive gives a negative comparison and a restart result, while exactly 300 s does
			// not.
			if ( TimeSpan.Compare(timeOut, inactiveTime) < 0 ) {
				// A busy menu suppresses the restart entirely rather than deferring it.
				if ( MenuController.ValidInstance(false) && MenuController.Instance.ResourceBusy() ) {
					return InactivityTimeOutResult.noRestart;
				} else {
					return InactivityTimeOutResult.notifyRestart;
				}
			}
		}
		return InactivityTimeOutResult.noRestart;
	}
	public void OnApplicationPause(bool pause) {
		// Only resuming is checked; a positive test on resume is turned into a silent restart.
		if ( !pause ) {
			if (MetaConstsManager.metaConsts != null &&
			    TestInactivityTimeOut(MetaConstsManager.metaConsts.inactivityTimeOutSeconds) != InactivityTimeOutResult.noRestart ) {
				Instance.forceTimeoutResult = InactivityTimeOutResult.silentRestart;
			}
		}
	}

	#endregion
	////*************************************************
	//// FLOW STAGES
	////*************************************************
	public Coroutine StartFlowStage(IEnumerator routine, string stageName) {
		GameFlowStage = this.name;
		if ( !flowStageCounts.ContainsKey(stageName) ) {
			// Unknown names get a zero entry first so the increment has a key to update.
			flowStageCounts[stageName] = 0;
		}
		flowStageCounts[stageName]++;

		return StartCoroutine(routine);
	}
	public int FlowStageCount(string stageName) {
		// Querying an unknown name adds it with a count of zero instead of throwing.
		if ( !flowStageCounts.ContainsKey(stageName) ) {
			flowStageCounts[stageName] = 0;
		}
		return flowStageCounts[stageName];
	}

	public void OnWillSaveScene() {
		debugPauseLoading = false;
		debugAdvanceLoading = false;
	}
}
