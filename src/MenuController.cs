/*
 * Runs the front-end menu as a singleton MonoBehaviour that owns a ManagedMenuModeController,
 * registers every menu mode with it and moves between modes, while a list of MenuModeData entries
 * serves as navigation history for going back. Static helpers reach the live object through
 * MonoSingleton<MenuController>.Instance, so most of them assume the singleton exists. Each Update
 * dispatches the Android back button to the newest entry on a back-button delegate stack, advances
 * the controller, checks connectivity, counts down a delayed spinner and tests for inactivity;
 * LateUpdate then resets the inactivity timer whenever the mode changed during the frame. The
 * class also caches UI cameras, binds shared overlay elements and fader images, drives two
 * full-screen transition grids, and runs a video-ad coroutine that fades out, can release UI
 * atlases, and restores the UI afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ZALVATIA;


public sealed class MenuController : ResourceController<MenuController>
{
	public GUISkin uiSkin;

	public bool debugTestRestoreResources = false;
	public bool debugTestArmoredCarMission = false;
	public bool debugTestContentDialog = false;
	public bool debugTestDailyLogin = false;

	/// <summary>
	/// Default spinner delay in seconds, used whenever ShowSpinner receives a negative delay.
	/// </summary>
	static public float	SpinnerVisDelay = 2.0f;

	private bool waitingForTransitionExit		 = false;
	private bool panicExit						 = false;
	private bool exiting						 = false;

	/// <summary>
	/// Filled by BindCommonUIElements; HideCommonUIElements dereferences every field in it, so it
	/// must be bound first.
	/// </summary>
	[NonSerialized]
	public UIElementContainer			 uiCommonElements = null;
	                // UI elements to be shared with other managers or singletons

	private Camera						 uiCamera = null;
	/// <summary>
	/// These four cameras are looked up by name on first use and cached; a null cache triggers a
	/// new search.
	/// </summary>
	private Camera						 uiUIBluescreenCamera = null;
	private Camera						 uiUIShop2DCamera = null;
	private Camera						 uiUIShop2DOverlayCamera = null;

	// App State

	private ManagedMenuModeController	 menuModeController = new ManagedMenuModeController();
	/// <summary>
	/// Exposes the instance's UIHelper; Update and ShowSpinner call its SetWaitDialogBoxVisibility
	/// through this property.
	/// </summary>
	public UIHelper UIHelper { get{ return uiHelper; } }
	private UIHelper uiHelper = new UIHelper();
	/// <summary>
	/// Navigation history: TransitionToMode appends every mode except mainMenu, which clears it,
	/// and TransitionToPreviousMode walks it back.
	/// </summary>
	private readonly List<MenuModeData>							 modeStack = new List<MenuModeData>();
	/// <summary>
	/// Mode read at the start of Update before the controller runs, so LateUpdate can tell whether
	/// the mode changed during this frame.
	/// </summary>
	private MenuModes				 frameStartMenuMode;

	/// <summary>
	/// Set together with the GameObject's active state by Activate and read through the static
	/// MenuRunning.
	/// </summary>
	private bool menuRunning = true;
	public static bool MenuRunning
	{
		get{ return MonoSingleton<MenuController>.Instance.menuRunning; }
	}

	private string						 uiMusicEventName = string.Empty;
	
	// Debug

	public MenuModes					 debugInitialMenuMode = MenuModes.mainMenu;
	public	MenuModes		debugShowMenuMode		= MenuModes.mainMenu;
	private float debugMenuTimer				 = 0.0f;
	private float debugMenuTimeThreshold		 = 4.0f;
	public MenuModes		DebugMenuCallingMode { get; set; }

	/// <summary>
	/// Seconds left before the spinner appears; -1 means no spinner is pending.
	/// </summary>
	private float						 spinnerTimer = -1.0f;

	// Overrides
	

	public UIPrefabContainer uiPrefabs
	{
		// Each asset accessor returns null while the MenuControllerAssets singleton is not valid,
		// so callers such as ReleaseResources must check for null.
		get{ return MonoSingleton<MenuControllerAssets>.ValidInstance(true) ? MonoSingleton<MenuControllerAssets>.Instance.uiPrefabs : null; }
	}

	public UIAtlases uiAtlases
	{
		get{ return MonoSingleton<MenuControllerAssets>.ValidInstance(true) ? MonoSingleton<MenuControllerAssets>.Instance.uiAtlases : null; }
	}
	
	public UIFontContainer uiFonts
	{
		get{ return MonoSingleton<MenuControllerAssets>.ValidInstance(true) ? MonoSingleton<MenuControllerAssets>.Instance.uiFonts : null; }
	}
	
	public UIMaterialContainer uiMaterials
	{
		get{ return MonoSingleton<MenuControllerAssets>.ValidInstance(true) ? MonoSingleton<MenuControllerAssets>.Instance.uiMaterials : null; }
	}


	public bool								 CrewCarouselActive { get; set; }
	public bool							 MissionStartInProgress { get; set; }

	// Delegate Stack
	public bool								 JobCardsUIEnabled { get; set; }

	public delegate void BackButtonDelegate();

	/// <summary>
	/// Pairs a back-button handler with a flag saying whether it belongs to a dialog;
	/// RevertToModeViaBackButton only unwinds dialog entries.
	/// </summary>
	private sealed class BackButtonStackEntry
	{
		public BackButtonDelegate del;
		public bool isDialog;

		public BackButtonStackEntry(BackButtonDelegate del, bool isDialog)
		{
			this.del = del;
			this.isDialog = isDialog;
		}
	}

	private List<BackButtonStackEntry> backButtonDelegateStack = new List<BackButtonStackEntry>();

	/// <summary>
	/// Entries are appended, so the newest registration is the one Update calls when the Android
	/// back button is pressed.
	/// </summary>
	public void PushBackButtonDelegate(BackButtonDelegate del, bool isDialog = false)
	{
		backButtonDelegateStack.Add(new BackButtonStackEntry(del, isDialog));
	}

	public void PopBackButtonDelegate(BackButtonDelegate del)
	{
		// Searches from the end so the most recent registration of that delegate is removed;
		// delegate equality compares target and method, and a delegate that is not found leaves
		// the stack unchanged.
		int index = backButtonDelegateStack.FindLastIndex(x => x.del == del);
		if (index >= 0)
		{
			backButtonDelegateStack.RemoveAt(index);
		}
	}

	public void RevertToModeViaBackButton(int framesBetweenDismiss, System.Action onComplete)
	{
		StartCoroutine(RevertToModeViaBackButton_Async(framesBetweenDismiss, onComplete));
	}

	/// <summary>
	/// Dismisses dialogs from the top of the back-button stack down, one at a time, and stops at
	/// the first entry that is not a dialog.
	/// </summary>
	private IEnumerator RevertToModeViaBackButton_Async(int framesBetweenDismiss, System.Action onComplete)
	{
		// At least one frame passes between dismissals; for example framesBetweenDismiss 0 or 1
		// both give minDelay 1, and 3 waits three end-of-frame yields.
		int minDelay = Mathf.Max(1, framesBetweenDismiss);

		// Iteration works on a snapshot, so entries that the invoked delegates add or remove
		// during the waits do not change which entries are walked.
		List<BackButtonStackEntry> bbdsCopy = new List<BackButtonStackEntry>(backButtonDelegateStack);

		for (int i = bbdsCopy.Count - 1; i >= 0; i--)
		{
			if (bbdsCopy[i].isDialog)
			{
				bbdsCopy[i].del();
				int delay = 0;
				while (delay < minDelay)
				{
					yield return Core.WaitForEndOfFrame;
					++delay;
				}

			}
			else
			{
				break;
			}  //  if
		}  //  for

		// onComplete also runs when the top entry is not a dialog or the stack is empty, in which
		// case no delegate is called.
		if (onComplete != null)
			onComplete();
	}

	// Game Loop Overrides

	private void Awake()
	{
		base.Awake();
		// Job cards UI starts enabled for every new controller.
		JobCardsUIEnabled = true;
	}


	private void Start()
	{
		// Modes are registered first so boot is already added when it is selected as the starting
		// logic mode.
		RegisterLogicModes();

		menuModeController.SetLogicMode( (int)MenuModes.boot);
	}


	private void Update()
	{
		if (MenuMode_Helpers.TestForAndroidBackButton())
		{
			// Only the newest handler runs per press; handlers are expected to pop themselves,
			// otherwise the same one fires on every press.
			if (backButtonDelegateStack.Count > 0)
			{
				backButtonDelegateStack[backButtonDelegateStack.Count - 1].del();
			}
			else
			{
				// if android back button pressed and no UI dialogs opened
				ModalTopStripDialog.HandleAndroidBackButton();
			}
		}

		frameStartMenuMode = (MenuModes)menuModeController.CurrentMode;

		// Mode logic runs after the frame's start mode is stored, so a change made here is seen by
		// LateUpdate.
		menuModeController.UpdateController();

		UpdateConnectivity();

		// Countdown started by ShowSpinner; when it reaches zero the activity indicator and wait
		// dialog appear once and the timer returns to the idle value -1. With the default 2.0
		// seconds at 60 frames per second this takes about 120 frames.
		if (spinnerTimer >= 0.0f)
		{
			spinnerTimer -= Time.deltaTime;
			if (spinnerTimer <= 0.0f)
			{
				spinnerTimer = -1.0f;
				ActivityIndicatorView.StartActivityIndicator(0.5f, 0.5f);
				UIHelper.SetWaitDialogBoxVisibility(true);
			}
		}

		int inactivityTimeOutSeconds = MetaConstsManager.metaConsts.inactivityTimeOutSeconds;
		GameFlowController.InactivityTimeOutResult inactivityTimeOutResult = GameFlowController.TestInactivityTimeOut(inactivityTimeOutSeconds);
		// Any result other than noRestart counts as inactive; the result also chooses between a
		// prompt and a silent restart below.
		bool isInactive = (inactivityTimeOutResult != GameFlowController.InactivityTimeOutResult.noRestart);

		// Acting only when no server error is set means the TimeOut error written here keeps this
		// branch from firing again until that error is cleared.
		if (isInactive && 
			MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.None)
		{
			GameFlowController.ResetInactivityTimeOut();
			MonoSingletonAuto<ServerDataManager>.Instance.SetServerError(ServerDataManager.ServerErrorType.TimeOut);
			// notifyRestart shows the inactivity prompt; every other inactive result restarts
			// without a prompt.
			if (inactivityTimeOutResult == GameFlowController.InactivityTimeOutResult.notifyRestart)
			{
				ServerErrorHandler.ShowCustomPrompt("DLG_TITLE_Inactivity", "DLG_BODY_Inactivity", "DLG_BTN_Inactivity");
			}
			else
			{
				ServerErrorHandler.SilentRestart();
			}
		}
	}


	private void LateUpdate()
	{
		menuModeController.LateUpdateController();

		// Any mode change during the frame, from any caller, counts as activity for the inactivity
		// timer.
		if ((int)frameStartMenuMode != menuModeController.CurrentMode)
		{
			GameFlowController.ResetInactivityTimeOut();
		}
	}


	public void Shutdown()
	{
		menuModeController.Shutdown();
		ModalLeftStripDialog.Shutdown();
	}

	public override void OnDestroy()
	{
		// The mode controller is released before the base class tears down the singleton.
		menuModeController.Release();
		base.OnDestroy();
	}

	static public void OnBeginBootFlow()
	{
		ModalTopStripDialog.OnBeginBootFlow();
	}

	public void ShowSpinner (bool makeVisible, float visibilityDelaySecs = -1.0f)
	{
		// A negative delay, including the default -1, selects SpinnerVisDelay; a delay of 0 shows
		// the spinner on the next Update.
		if (visibilityDelaySecs < 0.0f)
		{
			visibilityDelaySecs = SpinnerVisDelay;
		}

		if (makeVisible)
		{
			// A pending countdown is not restarted by further show requests, so repeated calls
			// cannot postpone the spinner.
			if (spinnerTimer < 0.0f)
			{
				spinnerTimer = visibilityDelaySecs;
			}
		}
		else
		{
			// Hiding cancels any pending countdown and stops an indicator that is already showing.
			spinnerTimer = -1.0f;
			ActivityIndicatorView.StopActivityIndicator();
			UIHelper.SetWaitDialogBoxVisibility(false);
		}
	}

	// Map callbacks and singletons

	static public MenuModes GetMode()
	{
		if( !MonoSingleton<MenuController>.ValidInstance(false) )
		{
			// -1 is not a MenuModes member; it tells callers that no valid controller exists.
			return (MenuModes)(-1);
		}
		return (MenuModes)MonoSingleton<MenuController>.Instance.menuModeController.CurrentMode;
	}

	/// <summary>
	/// Set the mode.
	/// </summary>
	static public void SetMode(MenuModes mode)
	{
		// Every SetMode call counts as user activity, even when it leaves the mode unchanged.
		GameFlowController.ResetInactivityTimeOut();
		MenuModes prevGameMode = (MenuModes)MonoSingleton<MenuController>.Instance.menuModeController.CurrentMode;
		if (prevGameMode == mode)
		{
			//If we have changed to the exact same mode as last time, then we should reset our logic
			//mode so it starts running all its transitions again
			MonoSingleton<MenuController>.Instance.menuModeController.ResetLogicMode();
		}
		else if(MonoSingleton<MenuController>.Instance.menuModeController.ChangeLogicMode((int)mode))
		{
			// The broadcast and analytics update happen only when the controller accepts the
			// change; a rejected change is silent.
			BroadcastModeChange((int)mode, (int)prevGameMode);

			MonoSingletonAuto<AnalyticsDataManager>.Instance.SetUIGamePoint(mode);
		}
	}

    static public IEnumerator SetFrontendInitialMode()
    {
		MenuModes nextMenuMode = MenuModes.mainMenu;
		bool loadNextMode = false;

		// When the tutorial helper takes over instead of the main menu, no mode is set here.
		if (UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(nextMenuMode)) yield break;

		if (loadNextMode)
		{
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(
				MonoSingleton<MenuController>.Instance.LoadScenesAndChangeMode((int)MenuModes.noMode, (int)nextMenuMode));
		}
        else {
            SetMode(nextMenuMode);
        }
    }

	static private void ProcessMissionCompleteAchievements (MissionInstance minst)
	{
	}

	private static void BroadcastModeChange(int _newMode, int _oldMode)
	{
		// Casts back from the controller's int modes into the enum used by listeners of
		// OnMenuModeChanged.
		MenuModeChangedEventArgs modeChangedArgs = new MenuModeChangedEventArgs
		{
			OldMode = (MenuController.MenuModes) _oldMode,
			NewMode = (MenuController.MenuModes) _newMode,
		};
		
		EventManager.BroadcastEvent("OnMenuModeChanged", MonoSingleton<MenuController>.Instance, modeChangedArgs);
	}

	static public void ForceSetMode(MenuModes mode)
	{
		// Unlike SetMode, this does not reset the inactivity timer, and it broadcasts and reports
		// analytics even when the new mode equals the old one.
		MenuModes prevGameMode = (MenuModes)MonoSingleton<MenuController>.Instance.menuModeController.CurrentMode;
		MonoSingleton<MenuController>.Instance.menuModeController.ForceLogicMode((int)mode);

		BroadcastModeChange((int)mode, (int)prevGameMode);
		MonoSingletonAuto<AnalyticsDataManager>.Instance.SetUIGamePoint(mode);
	}

	static public bool IsChangeAllowed(MenuModes newMode)
	{
		MenuMode menuMode = MonoSingleton<MenuController>.Instance.RawLogicMode((MenuModes)MonoSingleton<MenuController>.Instance.menuModeController.CurrentMode);
		// A current mode with no MenuMode object places no restriction, so any change is allowed.
		return (menuMode == null) ? true : menuMode.IsChangeAllowed(MonoSingleton<MenuController>.Instance, (int)newMode);
	}


	static public void TransitionToMode(MenuModes mode)
	{
		TransitionToMode(mode, null, 0, 0);
	}

	static public void TransitionToMode(MenuModes mode, MetaID userMetaID)
	{
		TransitionToMode(mode, userMetaID, 0, 0);
	}

	static public void TransitionToMode(MenuModes mode, MetaID userMetaID, int userInt1)
	{
		TransitionToMode(mode, userMetaID, userInt1, 0);
	}

	static public void TransitionToMode(MenuModes mode, MetaID userMetaID, int userInt1, int userInt2)
	{
		// Going to mainMenu clears the history without pushing mainMenu itself. For example
		// mainMenu, then squad, then squadMember leaves the stack as [squad, squadMember].
		if (mode == MenuModes.mainMenu)
		{
			MonoSingleton<MenuController>.Instance.modeStack.Clear();
		}
		else
		{
			MenuModeData menuData = new MenuModeData();
			menuData.mode = mode;
			menuData.userMetaID = userMetaID;
			menuData.userInt1 = userInt1;
			menuData.userInt2 = userInt2;
			MonoSingleton<MenuController>.Instance.modeStack.Add(menuData);
		}

		SetMode(mode);
	}

	static public void ResetModeStack()
	{
		MonoSingleton<MenuController>.Instance.modeStack.Clear();
	}

	static public MenuModes GetPreviousMode()
	{
		// The top entry is the current mode, so the one below it is the previous mode; with one
		// entry or none this answers mainMenu.
		if (MonoSingleton<MenuController>.Instance.modeStack.Count > 1)
		{
			return MonoSingleton<MenuController>.Instance.modeStack[MonoSingleton<MenuController>.Instance.modeStack.Count - 2].mode;
		}
		else
		{
			return MenuModes.mainMenu;
		}
	}

	static public bool GetHasPreviousMode(MenuModes modeToFind)
	{
		// Searches the whole history, not only the previous entry.
		return (MonoSingleton<MenuController>.Instance.modeStack.Find(x => x.mode == modeToFind) != null);
	}

	static public void DuplicateCurrentMode()
	{
		if (MonoSingleton<MenuController>.Instance.modeStack.Count > 0)
		{
			// Only mode and userMetaID are copied; userInt1 and userInt2 of the top entry are not
			// carried over.
			MenuModeData previousMode = MonoSingleton<MenuController>.Instance.modeStack[MonoSingleton<MenuController>.Instance.modeStack.Count - 1];
			MenuModeData menuData = new MenuModeData();
			menuData.mode = previousMode.mode;
			menuData.userMetaID = previousMode.userMetaID;
			MonoSingleton<MenuController>.Instance.modeStack.Add(menuData);
		}
	}

	static public void RemovePreviousMode ()
	{
		if (MonoSingleton<MenuController>.Instance.modeStack.Count > 0)
		{
			MonoSingleton<MenuController>.Instance.modeStack.RemoveAt(MonoSingleton<MenuController>.Instance.modeStack.Count - 1);
		}
	}

	static public void TransitionToPreviousMode ()
	{
		if (MonoSingleton<MenuController>.Instance.modeStack.Count > 1)
		{
			// Nothing is removed when the current mode refuses the change, so the history stays
			// intact.
			if (!IsChangeAllowed(MonoSingleton<MenuController>.Instance.modeStack[MonoSingleton<MenuController>.Instance.modeStack.Count - 2].mode))
			{
				return;
			}

			MonoSingleton<MenuController>.Instance.modeStack.RemoveAt(MonoSingleton<MenuController>.Instance.modeStack.Count - 1);          // Remove the current state
			MenuModeData previousModeData = MonoSingleton<MenuController>.Instance.modeStack.Pop(MonoSingleton<MenuController>.Instance.modeStack.Count - 1);     // This pops and returns the previous entry

			// Drops any older entry with the same mode and meta ID and everything after it, so
			// returning to a screen does not leave a repeated trail. For example [squad,
			// archipelago, squad, cartel] loses cartel, pops squad, then truncates from index 0 to
			// give [] before squad is pushed again.
			int foundIndex = MonoSingleton<MenuController>.Instance.modeStack.FindIndex(x => x.mode == previousModeData.mode && x.userMetaID == previousModeData.userMetaID);
			if (foundIndex >= 0)
			{
				MonoSingleton<MenuController>.Instance.modeStack.RemoveRange(foundIndex, MonoSingleton<MenuController>.Instance.modeStack.Count - foundIndex);
			}

			// Whichever branch runs, the popped entry is re-pushed through TransitionToMode or the
			// island inspector's own entry point.
			switch (previousModeData.mode)
			{
			case MenuModes.islandInspector:
				// The island inspector is reopened with both stored integers only when a valid
				// meta ID was saved; otherwise it goes through the plain mode change.
				if (previousModeData.userMetaID != null && previousModeData.userMetaID.Valid())
				{
					MenuMode_IslandInspector.ShowIslandForPlayer(previousModeData.userMetaID, previousModeData.userInt1, previousModeData.userInt2);
				}
				else
				{
					TransitionToMode(previousModeData.mode, previousModeData.userMetaID);
				}
				break;

			default:
				// This path passes 0 for both stored integers, so only mode and meta ID are
				// restored.
				TransitionToMode(previousModeData.mode, previousModeData.userMetaID);
				break;

			}  //  switch
		}
		else
		{
			// With no earlier history the fallback is always the main menu, subject to the same
			// permission check.
			if (!IsChangeAllowed(MenuModes.mainMenu))
			{
				return;
			}

			TransitionToMode(MenuModes.mainMenu);
		}
	}

	static public void ForceRestart()
	{
		// Does nothing when the controller does not exist; otherwise stops Fabric audio, flags the
		// restart for GameFlowController and enters the exit mode.
		if (MonoSingleton<MenuController>.ValidInstance(false))
		{
			if (Fabric.FabricManager.Instance != null)
			{
				Fabric.FabricManager.Instance.Stop(0.2f);
			}
			GameFlowController.ForceRestart = true;
			SetMode(MenuModes.exit);
		}
	}

	static public void PanicExit()
	{
		if (MonoSingleton<MenuController>.ValidInstance(false))
		{
			// The flag is set before the mode change so the exit mode can read it through
			// IsPanicExit; it stays set until ClearPanicExit.
			MonoSingleton<MenuController>.Instance.panicExit = true;
			SetMode(MenuModes.exit);
		}
	}

	public bool IsPanicExit()
	{
		return panicExit;
	}

	public void ClearPanicExit()
	{
		panicExit = false;
	}

	/// <summary>
	/// Activates and deactivates the app
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	static public void Activate(bool active)
	{
		// The GameObject and menuRunning change together, so MenuRunning always reflects the last
		// Activate call.
		MonoSingleton<MenuController>.Instance.gameObject.SetActive(active);
		MonoSingleton<MenuController>.Instance.menuRunning = active;
	}


	// Setup Methods
	private void RegisterLogicModes()
	{
		// Each managed mode type is bound to its enum value; modes not listed here, such as
		// rewards or sessionEnd, have no logic object.
		menuModeController.AddManagedMode<MenuMode_Boot>( MenuModes.boot );
		menuModeController.AddManagedMode<MenuMode_Exit>( MenuModes.exit);
		menuModeController.AddManagedMode<MenuMode_MainMenu>( MenuModes.mainMenu );
		menuModeController.AddManagedMode<MenuMode_Options>( MenuModes.options );
		menuModeController.AddManagedMode<MenuMode_Invite>(MenuModes.invite);
		menuModeController.AddManagedMode<MenuMode_Options_Legal>( MenuModes.optionsLegal );
		menuModeController.AddManagedMode<MenuMode_Squad>( MenuModes.squad );
		menuModeController.AddManagedMode<MenuMode_Attributes>( MenuModes.attributes );
		menuModeController.AddManagedMode<MenuMode_SquadMember>( MenuModes.squadMember );
		menuModeController.AddManagedMode<MenuMode_Archipelago>( MenuModes.archipelago );
		menuModeController.AddManagedMode<MenuMode_NoMode>( MenuModes.noMode );
		menuModeController.AddManagedMode<MenuMode_DebugMenu>( MenuModes.debug );
		menuModeController.AddManagedMode<MenuMode_Cartel>( MenuModes.cartel );
		menuModeController.AddManagedMode<MenuMode_CartelConfig>( MenuModes.cartelConfig );
		menuModeController.AddManagedMode<MenuMode_CartelUtils>( MenuModes.cartelUtils );
		menuModeController.AddManagedMode<MenuMode_CartelView>( MenuModes.cartelView );
		menuModeController.AddManagedMode<MenuMode_Gacha>( MenuModes.gacha );
		menuModeController.AddManagedMode<MenuMode_Leaderboards>(MenuModes.leaderboards);
		menuModeController.AddManagedMode<MenuMode_CardCollection>(MenuModes.cardCollection);
		menuModeController.AddManagedMode<MenuMode_IslandInspector>(MenuModes.islandInspector);
		menuModeController.AddManagedMode<MenuMode_Cinema>(MenuModes.cinema);
		menuModeController.AddManagedMode<MenuMode_SquadBuilder>(MenuModes.squadBuilder);
		menuModeController.AddManagedMode<MenuMode_PickSquadMember>(MenuModes.pickSquadCard);

		// Boot, noMode, debug and exit are also registered directly with the controller, unlike
		// the other managed modes.
		menuModeController.RegisterModeWithController(MenuModes.boot);
		menuModeController.RegisterModeWithController(MenuModes.noMode);
		menuModeController.RegisterModeWithController(MenuModes.debug);
		menuModeController.RegisterModeWithController(MenuModes.exit);

		// Each group receives its own copy of this list, so changes the controller makes to one
		// group's list do not affect another's.
		List<string> allPlusExit = new List<string> {	"Main", "Mission", "Options", "Squad", "Misc", "Cartel", "Profile", "Hero", "PVP" };

		menuModeController.SetModeGroupCompatibility("Main",	  new List<string>(allPlusExit), new List<string>{"Main", "Mission"});
		menuModeController.SetModeGroupCompatibility("Mission",	  new List<string>(allPlusExit), new List<string>{"Mission", "Main", "Squad"});
		menuModeController.SetModeGroupCompatibility("Options",	  new List<string>(allPlusExit), new List<string>{"Options", "Main", "Mission"});
		menuModeController.SetModeGroupCompatibility("Squad",	  new List<string>(allPlusExit), new List<string>{"Squad", "Main", "Mission"});
		menuModeController.SetModeGroupCompatibility("Misc",	  new List<string>(allPlusExit), new List<string>{"Misc", "Main", "Mission"});
		menuModeController.SetModeGroupCompatibility("Cartel",	  new List<string>(allPlusExit), new List<string>{"Cartel", "Main", "Mission"});
		menuModeController.SetModeGroupCompatibility("Profile",	  new List<string>(allPlusExit), new List<string>{"Profile", "Main", "Mission"});
		menuModeController.SetModeGroupCompatibility("Hero",	  new List<string>(allPlusExit), new List<string>{"Hero", "Main", "Mission"});
		menuModeController.SetModeGroupCompatibility("PVP",		  new List<string>(allPlusExit), new List<string>{"PVP", "Main", "Mission"});

		// Every listed group depends on the PostBoot server data group; Main has no entry here,
		// while MissionDialogs and DialogProxy have entries but no compatibility call.
		menuModeController.SetModeGroupServerDataGroups("Mission", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("MissionDialogs", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("Options", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("Squad", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("Misc", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("Cartel", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("Profile", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("Hero", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("DialogProxy", new List<string>(){ "PostBoot" });
		menuModeController.SetModeGroupServerDataGroups("PVP", new List<string>(){ "PostBoot" });
	}

	/// <summary>
	/// Properly link up links from one prefab to another
	/// </summary>
	/// This is intended for special cases where we want to explicitly set up links for things you can't
	/// see in the editor, like get a prefab from one scene and link it to a prefab in another scene.
	public void AwakeScenePrefabLinks()
	{
		Dictionary<string,GameObject> rootNodeMap = MonoSingleton<MenuControllerScenes>.Instance.RootNodeMap();
		foreach( GameObject node in rootNodeMap.Values )
		{
			// Passing true includes inactive children, so links under disabled objects are also
			// woken.
			PrefabLink[] prefabLinks = node.GetComponentsInChildren<PrefabLink>(true);

			foreach( PrefabLink link in prefabLinks )
			{
				link.Awake();
			}
		}
	}

	public void OnWillSaveScene ()
	{
		// Saving a scene resets the debug start mode so the stored value is always mainMenu.
		debugInitialMenuMode = MenuModes.mainMenu;
	}

	// Utility Methods

	public MenuMode RawLogicMode(MenuModes mode)
	{
		// The cast gives null when the controller holds no MenuMode for that value.
		return menuModeController.RawLogicMode((int)mode) as MenuMode;
	}
	
	public T RawLogicMode<T>() where T : MenuMode
	{
		return menuModeController.RawLogicMode(typeof(T)) as T;
	}

	static public GameObject GetSceneRootNode(string name)
	{
		return MonoSingleton<MenuControllerScenes>.Instance.SceneRootNode(name);
	}

	static public void ForceUIRootUpdate(string name)
	{
		// Only direct children of the scene root are checked for a UIRoot, not deeper descendants.
		GameObject rootNode = GetSceneRootNode(name);
		if( rootNode != null )
		{
			for( int iChild=0; iChild<rootNode.transform.childCount; iChild++ )
			{
				Transform child = rootNode.transform.GetChild(iChild);
				UIRoot childRoot = child.GetComponent<UIRoot>();
				if( childRoot ) 
				{
					childRoot.ForceUpdate();
				}
			}
		}
	}

	static public Camera GetSceneCamera(string name)
	{
		// The name is not used; every scene gets the main UI camera.
		return MainUICamera();
	}

	// SCENE CAMERA

	static public Camera MainUICamera()
	{
		// Cameras are searched for by name under the parent of this GameObject, so the controller
		// must sit below the object that holds them.
		if (MonoSingleton<MenuController>.Instance.uiCamera == null)
		{
			MonoSingleton<MenuController>.Instance.uiCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "Main UI Camera");
		}
		return MonoSingleton<MenuController>.Instance.uiCamera;
	}

	static public Camera UIBluescreenCamera()
	{
		if (MonoSingleton<MenuController>.Instance.uiUIBluescreenCamera == null)
		{
			MonoSingleton<MenuController>.Instance.uiUIBluescreenCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "UI Bluescreen Camera");
		}
		return MonoSingleton<MenuController>.Instance.uiUIBluescreenCamera;
	}


	static public Camera UIShop2DCamera()
	{
		if (MonoSingleton<MenuController>.Instance.uiUIShop2DCamera == null)
		{
			MonoSingleton<MenuController>.Instance.uiUIShop2DCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "UI Shop 2D Camera");
		}
		return MonoSingleton<MenuController>.Instance.uiUIShop2DCamera;
	}

	static public Camera UIShop2DOverlayCamera()
	{
		if (MonoSingleton<MenuController>.Instance.uiUIShop2DOverlayCamera == null)
		{
			MonoSingleton<MenuController>.Instance.uiUIShop2DOverlayCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "UI Shop 2D Overlay Camera");
		}
		return MonoSingleton<MenuController>.Instance.uiUIShop2DOverlayCamera;
	}

	// SCENE ROOTS

	static public void EnableSceneUIRoots(bool state)
	{
		// Applies EnableSceneUIRoot to every root known to MenuControllerScenes.
		foreach (GameObject obj in MonoSingleton<MenuControllerScenes>.Instance.RootNodeMap().Values)
		{
			EnableSceneUIRoot(obj, state);
		}
	}

	static public void EnableSceneUIRoot(string name, bool state)
	{
		GameObject gameObj = GetSceneRootNode(name);
		EnableSceneUIRoot(gameObj, state);
	}
	
	static public void EnableSceneUIRoot(GameObject gameObj, bool state)
	{
		if(gameObj != null)
		{
			// UIRoots are activated or deactivated before their GameObjects are switched, so when
			// enabling, Activate runs while the children may still be inactive.
			foreach (GameObject obj in Helper.FetchChildList(gameObj.transform))
			{
				UIRoot uiRoot = obj.GetComponent<UIRoot>();
				if (uiRoot == null)
				{
					continue;
				}

				if (state)
				{
					// Deactivation is requested without forcing it immediately and without
					// skipping roots already being cloaked.
					uiRoot.Activate(false);
				}
				else
				{
					uiRoot.Deactivate(forceImmediate: false, skipIfAlreadyBeingCloaked: false);
				}
			}

			Helper.SetChildrenActive(gameObj.transform, state);
		}
	}

	static public void SetUIRootCameras()
	{
		foreach (string rootNodeName in MonoSingleton<MenuControllerScenes>.Instance.RootNodeMap().Keys)
		{
			SetUIRootCamera(rootNodeName);
		}
	}

	static public void SetUIRootCamera(string name)
	{
		GameObject rootNode = GetSceneRootNode(name);
		if( rootNode != null )
		{
			for( int iChild=0; iChild<rootNode.transform.childCount; iChild++ )
			{
				Transform child = rootNode.transform.GetChild(iChild);
				UIRoot childRoot = child.GetComponent<UIRoot>();
				// Every child UIRoot first gets the scene camera; the overlays root below is then
				// switched to the bluescreen camera.
				if( childRoot ) { childRoot.CameraUI = GetSceneCamera(name); }
			}

			// Only the overlays scene has this extra step, and only for its UI:Overlays root.
			if( name == "MenuScene_Overlays" )
			{
				UIRoot overlaysRoot = Helper.FindInChildren<UIRoot>(rootNode, "UI:Overlays");
				if( overlaysRoot != null ) { overlaysRoot.CameraUI = UIBluescreenCamera(); }
			}
		}
	}

	static public void DisableAllCameras()
	{
		foreach( KeyValuePair<string,Camera> pair in MonoSingleton<MenuControllerScenes>.Instance.RootCameraMap() )
		{
			// Entries whose camera is null are skipped.
			if( pair.Value != null ) { pair.Value.enabled = false; }
		}
	}

	static public void EnableSkyboxCamera(bool state = true)
	{
		// Unlike the cached UI cameras, this camera is searched for on every call.
		Camera skyboxCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "SkyboxCamera");
		skyboxCamera.gameObject.SetActive(state);
	}

	static public Camera GetMap3DCamera()
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false))
		{
			// Returns null instead of failing when the controller does not exist.
			return null;
		}

		Camera map3DCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "MapCameraUI3D");
		return map3DCamera;
	}

	static public void EnableMapCamera(bool state, bool enableChildren, int cullingMask)
	{
		Camera mapCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "MapCameraUI3D");

		// The mask is written before activation, so the camera never renders a frame with its old
		// mask.
		mapCamera.cullingMask = cullingMask;

		mapCamera.gameObject.SetActive(state);
		Transform child = mapCamera.transform.GetChild(0);
		// The first child is switched only when the caller asks for it with enableChildren.
		if (child != null && enableChildren)
		{
			child.gameObject.SetActive(state);
		}
	}

	static public void EnableMapCamera(bool state = true)
	{
		Camera mapCamera = Helper.FindInChildren<Camera>(MonoSingleton<MenuController>.Instance.gameObject.transform.parent.gameObject, "MapCameraUI3D");

		mapCamera.cullingMask = int.MinValue;			// bit 31

		mapCamera.gameObject.SetActive(state);
		// This overload always switches the first child along with the camera.
		Transform child = mapCamera.transform.GetChild(0);
		if (child != null)
		{
			child.gameObject.SetActive(state);
		}
	}

	static public Camera GetEditorCamera()
	{
		GameObject mainMenu = GetSceneRootNode("MenuScene_MainMenu");
		// Null when the main menu scene root is not loaded.
		return (mainMenu != null) ? Helper.FindInChildren<Camera>(mainMenu, "EditorCamera") : null;
	}

	static public void EnableEditorCamera(bool state = true)
	{
		Camera cam = GetEditorCamera();
		if (cam != null)
		{
			cam.gameObject.SetActive(state);
		}
	}

	public bool InstanceIsUISceneRoot(int instanceID)
	{
		// Each step is checked first, so a missing singleton, a missing map or an unknown ID all
		// give false.
		if( MonoSingleton<MenuControllerScenes>.ValidInstance(false) 
		   && MonoSingleton<MenuControllerScenes>.Instance.RootInstanceIDMap() != null 
		   && MonoSingleton<MenuControllerScenes>.Instance.RootInstanceIDMap().ContainsKey(instanceID) )
		{
			GameObject rootObj = MonoSingleton<MenuControllerScenes>.Instance.RootInstanceIDMap()[instanceID];
			// A root counts only when it carries a MenuSceneRoot component.
			return (rootObj.GetComponent<MenuSceneRoot>() != null);
		}
		
		return false;
	}

	public bool InstanceIsActiveMenuScene(int instanceID)
	{
		GameObject obj = MonoSingleton<MenuControllerScenes>.Instance.RootInstanceIDMap()[instanceID];
		// A root is active when its name equals the primary scene of the current mode.
		string sceneName = menuModeController.PrimarySceneFromMode((MenuModes)menuModeController.CurrentMode);
		return (obj.name == sceneName);
	}

	// TRANSITIONS

	public sealed class FullScreenTransition
	{
		/// <summary>
		/// Grid and timeline are looked up lazily by Bind on first use rather than at construction,
		/// since the overlay scene may not be loaded yet.
		/// </summary>
		private UIGrid			uiGridTransition = null;
		private TimelineController	timeline = null;
		private string			sceneName = string.Empty;
		private string			elementName = string.Empty;

		public FullScreenTransition(string sceneName, string elementName)
		{
			this.sceneName = sceneName;
			this.elementName = elementName;
		}

		private void Bind()
		{
			// The search repeats on every call while the timeline is still null, so a scene loaded
			// later is still found.
			if (timeline == null)
			{
				GameObject transitionScene = GetSceneRootNode(sceneName);
				uiGridTransition = (transitionScene != null) ? Helper.FindInChildren<UIGrid>(transitionScene, elementName) : null;
				// The timeline is looked for only inside the transition grid found above.
				timeline = (uiGridTransition != null) ? Helper.FindInChildren<TimelineController>(uiGridTransition, "Timeline Controller") : null;
			}
		}

		public TimelineController GetTimeline()
		{
			Bind();
			return timeline;
		}

		public void Enable(bool fadeTopStrip, bool fadeBottomStrip, int zIndex)
		{
			Bind();

			fadeTopStrip = true;

			if (uiGridTransition != null)
			{
				uiGridTransition.Visibility = UIElement.VisibilityType.Visible;
				// Top margin is 0 when fadeTopStrip is true, otherwise 100; bottom margin is 107
				// when fadeBottomStrip is false, so the grid then leaves that band uncovered,
				// otherwise 0.
				uiGridTransition.Margin = new RectOffset(0, 0, (!fadeTopStrip) ? 100 : 0, (!fadeBottomStrip) ? 107 : 0);
				uiGridTransition.ZIndex = zIndex;

				// When the bottom strip is not faded it is raised above the fader using the same z
				// index.
				if (fadeBottomStrip)
				{
					ModalBottomStripDialog.DemoteToBehindFader();
				}
				else
				{
					ModalBottomStripDialog.PromoteToAboveFader(zIndex);
				}
			}
		}

		public void Disable()
		{
			Bind();
			if (uiGridTransition != null)
			{
				uiGridTransition.Visibility = UIElement.VisibilityType.Hidden;
				// The hidden grid is pushed far back and the bottom strip is returned behind the
				// fader.
				uiGridTransition.ZIndex = -100;

				ModalBottomStripDialog.DemoteToBehindFader();
			}
		}
	}

	/// <summary>
	/// Both transitions live in the overlay scene and differ only in the grid they control.
	/// </summary>
	public FullScreenTransition fullScreenTrans_Default = new FullScreenTransition("MenuScene_Overlays", "Grid: Transition");
	public FullScreenTransition fullScreenTrans_WhiteOut = new FullScreenTransition("MenuScene_Overlays", "Grid: WhiteFlashTransition");

	public TimelineController GetGenericTransitionTimeline()
	{
		return fullScreenTrans_Default.GetTimeline();
	}

	public void EnableGenericTransition(bool fadeTopStrip, bool fadeBottomStrip, int zIndex)
	{
		fullScreenTrans_Default.Enable(fadeTopStrip, fadeBottomStrip, zIndex);
	}

	public void DisableGenericTransition()
	{
		// Both grids are hidden so neither stays visible, whichever one was enabled.
		fullScreenTrans_Default.Disable();
		fullScreenTrans_WhiteOut.Disable();
	}

	public void StartWhiteOutTransition(bool fadeToWhite, System.Action onFinish = null)
	{
		TimelineController timeline = fullScreenTrans_WhiteOut.GetTimeline();

		if (timeline != null)
		{
			// Replaces any earlier callback on this timeline; the grid is hidden and onFinish runs
			// when either end event arrives.
			timeline.EventCallback = delegate(TimelineEventCallbackData cbData) {
				TimelineEventData timelineData = cbData.TimelineEvent.GetComponent<TimelineEventData>();
				if( timelineData != null )
				{
					if (timelineData.eventID == "OnTransitionInEnd"
						|| timelineData.eventID == "OnTransitionOutEnd")
					{
						fullScreenTrans_WhiteOut.Disable();
						if (onFinish != null)
							onFinish();
					}
				}
				
				// Returning Continue lets the timeline keep processing events after this callback.
				return TimelineEventCallbackData.ReturnType.Continue;
			};

			// Playback restarts from time 0; fading to white plays TransitionOut and fading back
			// plays TransitionIn, and one timeline update runs before the grid is shown at z index
			// 200.
			timeline.Time = 0.0f;
			timeline.PlayRange(fadeToWhite ? "TransitionOut" : "TransitionIn", false);
			timeline.Update();
			fullScreenTrans_WhiteOut.Enable(true, true, 200);
		}
		else
		{
			// Without a timeline there is nothing to play, so onFinish is called at once.
			if (onFinish != null)
				onFinish();
		}
	}
	
	public bool GetUsesBottomStrip(MenuModes mode)
	{
		// Only these five modes use the bottom strip; every other mode returns false.
		switch (mode)
		{
			case MenuModes.mainMenu:
			case MenuModes.gacha:
			case MenuModes.squad:
			case MenuModes.archipelago:
			case MenuModes.leaderboards:
				return true;
			default:
				return false;
		}
	}

	static public void BindCommonUIElements()
	{
		// Every common element is searched for by name inside the overlay scene, so that scene
		// must be loaded before this runs.
		GameObject overlaysScene = GetSceneRootNode("MenuScene_Overlays");

		MonoSingleton<MenuController>.Instance.uiCommonElements = new UIElementContainer();
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_commonDialog = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:GenericDialog");
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:Wait");
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_topStrip = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:TopStrip");
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_bottomStrip = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:BottomStrip");
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_leftStrip = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:LeftStrip");
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_tutorialDialog = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:TutorialDialog");
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_toolTipDialog = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:ToolTip");
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_playerStats = Helper.FindInChildren<UIElement>(overlaysScene, "UIRoot:PlayerStats");

		//bind player resource stats
		MonoSingletonAuto<ResourceManager>.Instance.BindStats();

		UIElement overlaysTree = Helper.FindInChildren<UIElement>(overlaysScene, "UI:Overlays");

		// Faders are found by consecutive indexes from 0 and the scan stops at the first missing
		// one; with Fader_0, Fader_1 and Fader_3 only the first two are bound.
		int faderIndex = 0;
		UIBorder faderElement = Helper.FindInChildren<UIBorder>(overlaysTree, string.Format("Image:Fader_{0}", faderIndex));
		while (faderElement != null)
		{
			MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages.AddUnique<UIElementContainer.FaderImage>(new UIElementContainer.FaderImage(faderElement));
			faderIndex++;
			faderElement = Helper.FindInChildren<UIBorder>(overlaysTree, string.Format("Image:Fader_{0}", faderIndex));
		}

		int darkFaderIndex = 0;
		UIBorder darkFaderElement = Helper.FindInChildren<UIBorder>(overlaysTree, string.Format("Image:DarkFader_{0}", darkFaderIndex));
		while (darkFaderElement != null)
		{
			// Dark faders go into the same list with the extra constructor flag set to true.
			MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages.AddUnique<UIElementContainer.FaderImage>(new UIElementContainer.FaderImage(darkFaderElement, true));
			darkFaderIndex++;
			darkFaderElement = Helper.FindInChildren<UIBorder>(overlaysTree, string.Format("Image:DarkFader_{0}", darkFaderIndex));
		}
	}

	static public void HideCommonUIElements()
	{
		// Assumes BindCommonUIElements has filled every field; each element is switched off one by
		// one.
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_commonDialog.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_topStrip.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_bottomStrip.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_leftStrip.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_tutorialDialog.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_toolTipDialog.gameObject.SetActive(false);
		MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_playerStats.gameObject.SetActive(false);
		foreach (UIElementContainer.FaderImage faderImage in MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImages)
		{
			faderImage.uiBorder.gameObject.SetActive(false);
		}

		GameObject overlaysScene = GetSceneRootNode("MenuScene_Overlays");
		// The shared UI:Overlays tree is kept active while its individual elements are off.
		GameObject overlaysTree = Helper.FindInChildren(overlaysScene, "UI:Overlays");
		overlaysTree.SetActive(true);
	}

	static public string[] LogicModeMenuScenes(MenuModes logicMode)
	{
		return MonoSingleton<MenuController>.Instance.menuModeController.ScenesFromMode(logicMode);
	}

	static public string LogicModePrimaryMenuScene(MenuModes logicMode)
	{
		return MonoSingleton<MenuController>.Instance.menuModeController.PrimarySceneFromMode(logicMode);
	}

	static public string CurrentPrimaryMenuScene()
	{
		// Combines GetMode with the controller's primary scene lookup; the -1 returned without a
		// controller is passed on unchanged.
		return LogicModePrimaryMenuScene(GetMode());
	}

	static public MenuSceneRoot LogicModeMenuSceneRoot(MenuModes logicMode)
	{
		string primaryScene = LogicModePrimaryMenuScene(logicMode);
		GameObject sceneRootNode = GetSceneRootNode(primaryScene);
		// Null when the scene root is not loaded or has no MenuSceneRoot component.
		MenuSceneRoot menuSceneRoot = (sceneRootNode != null) ? sceneRootNode.GetComponent<MenuSceneRoot>() : null;
		return menuSceneRoot;
	}

	// Use this carefully - It's easy in editor to create an object with the same name, which could be confusing.
	static public UIElement FindUIElement( string elementName )
	{
		// The first match in the root map's enumeration order is returned.
		foreach (GameObject obj in MonoSingleton<MenuControllerScenes>.Instance.RootNodeMap().Values)
		{			
			UIElement element = Helper.FindInChildren<UIElement>(obj, elementName);
			if (element != null)
			{
				return element;
			}
		}
		
		return null;
	}

	static public UIElement FindUIElement(string rootScene, string elementName)
	{		
		// An unknown scene name gives null instead of failing.
		if (MonoSingleton<MenuControllerScenes>.Instance.RootNodeMap().ContainsKey(rootScene))
		{
			GameObject gameObj = MonoSingleton<MenuControllerScenes>.Instance.RootNodeMap()[rootScene];
			UIElement element = Helper.FindInChildren<UIElement>(gameObj, elementName);
			return element;
		}
		
		return null;
	}

	static public UIElement FindUIElement( GameObject rootNode, string elementName )
	{
		UIElement element = Helper.FindInChildren<UIElement>(rootNode, elementName);
		return element;
	}


	public void ReleaseResources()
	{
		// Atlas materials are destroyed only when the assets singleton is available.
		if (uiAtlases != null)
		{
			uiAtlases.DestroyAtlasMaterials();
		}
	}

	static public void PlayUIMusic()
	{
		Fabric.EventManager em = Fabric.EventManager.Instance;

		bool missionFailEvent = em.IsEventActive("Music/Mission_Fail", null);
		bool missionCompleteEvent = em.IsEventActive("Music/Mission_Complete", null);
		bool menuFadeInEvent = em.IsEventActive("Music/Menu_FadeIn", null);
		bool menuEvent = em.IsEventActive("Music/Menu", null);

		// Does nothing while any failure, completion or menu music is already playing.
		if (missionFailEvent || missionCompleteEvent || menuEvent || menuFadeInEvent)
		{
			return;
		}

		// Boss completion music is stopped and replaced by the menu fade-in; otherwise the plain
		// menu track starts.
		if (em.IsEventActive("Music/Mission_Complete_BOSS", null))
		{
			em.PostEvent("Music/Mission_Complete_BOSS", Fabric.EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Menu_FadeIn");
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent("Music/Menu");
		}

		// The island ambience starts whenever menu music was started here.
		Fabric.EventManager.Instance.PostEvent("Amb/Island");
	}

	public void ShowAttackDialog(string missionUID)
	{
		ModalMissionPopupDialog.InvokeAsync(missionUID);
	}

	// Debug menus

	static public void OnGUI_TestDebugMenu(MenuModes callingMode)
	{
	}

	#region Connectivity

	/// <summary>
	/// Set when a connectivity loss is first seen and cleared only after connectivity returns and
	/// the error dialog is closed.
	/// </summary>
	private bool connectivityErrorActive = false;
	/// <summary>
	/// Remembers whether this code turned control events off, so it only turns back on what it
	/// turned off itself.
	/// </summary>
	private bool connectivityControlsDisabled = false;
	/// <summary>
	/// Fader slot returned by ShowFader, passed back to HideFader on recovery.
	/// </summary>
	private int connectivityFaderSlot = -1;

	private void UpdateConnectivity()
	{
		// Boot, exit and noMode skip the connectivity check entirely.
		MenuModes mode = (MenuModes)menuModeController.CurrentMode;
		if (mode == MenuModes.boot
			|| mode == MenuModes.exit
			|| mode == MenuModes.noMode)
		{
			return;
		}

		if (!ServerErrorHandler.UpdateConnectivity())
		{
			// If have lost connectivity
			if (connectivityErrorActive == false)
			{
				// The fader and the control lock are applied once per loss, not on every frame
				// while the connection stays down.
				connectivityErrorActive = true;
				connectivityFaderSlot = UIHelper.ShowFader(Layers.User_EPSUI, 200, false);
				// If control events were already off, they are left off and not re-enabled on
				// recovery.
				if (UIManager.ProcessControlEvents == true)
				{
					UIManager.ProcessControlEvents = false;
					connectivityControlsDisabled = true;
				}
			}
		}
		else
		{
			// Have regained connectivity before the error dialog has been dismissed
			if (ServerErrorHandler.ConnectivityErrorOpen() == true)
			{
				// The fader stays up until the error dialog has been dismissed, even though the
				// connection is back.
				return;
			}

			// Have regained connectivity after the error dialog has been dismissed
			if (connectivityErrorActive == true)
			{
				UIHelper.HideFader(connectivityFaderSlot);
				if (connectivityControlsDisabled == true)
				{
					UIManager.ProcessControlEvents = true;
				}
				connectivityErrorActive = false;
				connectivityControlsDisabled = false;
			}
		}
	}

	#endregion

	private void DumpResources()
	{
		// Atlases are released with canRestore true, so RestoreResources can reload them later.
		ReleaseAtlases(canRestore: true);
	}

	public void RestoreResources()
	{
		RestoreAtlases();
	}

	/// <summary>
	/// Filled by ReleaseAtlases when canRestore is true and emptied by RestoreAtlases.
	/// </summary>
	private List<UIAtlas> releasedAtlases = new List<UIAtlas>();
	private List<UIRoot> releasedRoots = new List<UIRoot>();

	public void ReleaseAtlases(bool canRestore)
	{
		// FindObjectsOfTypeAll also returns inactive objects, so hidden UI releases its atlas
		// references too.
		UIElement[] uiElements = Resources.FindObjectsOfTypeAll<UIElement>();
		foreach (UIElement element in uiElements)
		{
			IAtlas atlasParent = element as IAtlas;
			UIRoot root = null;
			SceneRoot sceneRoot = null;
			if (atlasParent != null)
			{
				Transform rootT = element.transform.root;
				// Only elements whose topmost transform carries a SceneRoot are touched.
				sceneRoot = rootT.GetComponent<SceneRoot>();
				if (sceneRoot != null)
				{
					// The search for the nearest UIRoot starts at the parent, so a UIRoot on the
					// element itself is not used.
					for (Transform t = element.transform.parent; t != null; t = t.parent)
					{
						root = t.GetComponent<UIRoot>();
						if (root != null)
						{
							break;
						}
					}
					atlasParent.ReleaseAtlasReferences();
					// Roots are recorded only when a later restore is expected, so they can be
					// redrawn after the atlases reload.
					if (root != null && canRestore == true)
					{
						releasedRoots.AddUnique(root);
					}
				}
			}
		}
		UIAtlas[] atlases = Resources.FindObjectsOfTypeAll<UIAtlas>();
		foreach (UIAtlas atlas in atlases)
		{
			if (canRestore == true)
			{
				releasedAtlases.Add(atlas);
			}
			// Every loaded atlas has its material unloaded, whether or not it can be restored
			// later.
			atlas.ForceUnloadMaterial();
		}
	}

	private void RestoreAtlases()
	{
		foreach (UIAtlas atlas in releasedAtlases)
		{
			atlas.ForceLoadMaterial();
		}
		foreach (UIRoot root in releasedRoots)
		{
			// Each recorded root is fully invalidated and updated immediately so its elements
			// redraw with the reloaded materials.
			root.InvalidateRecursive(filter: UIElement.InvalidateFlags.All, forceImmediate: true);
			root.ForceUpdate();
		}
		// releasedRoots is cleared along with the atlases, so each restore redraws only the roots
		// collected since the previous restore.
		releasedAtlases.Clear();
		releasedRoots.Clear();
	}

	public void PlayUIAdMovie(string zone, Func<bool, bool> del)
	{
		List<GameObject> gameObjects = new List<GameObject>();
		// This overload passes an empty array, so no roots are hidden during the ad.
		StartCoroutine(PlayUIAdMovie_Async(zone, gameObjects.ToArray(), del));
	}
	public void PlayUIAdMovie(string zone, GameObject[] currentRoots, Func<bool, bool> del)
	{
		StartCoroutine(PlayUIAdMovie_Async(zone, currentRoots, del));
	}
	private IEnumerator PlayUIAdMovie_Async(string zone, GameObject[] currentRoots, Func<bool, bool> del)
	{
		bool adStarted = false;
		bool adFinished = false;
		bool adShown = false;

		// The ad manager callbacks are static, so they point at this coroutine's locals until they
		// are cleared at its end.
		ZALVATIAAdManager.OnVideoStarted = delegate()
		{
			adStarted = true;
		};
		ZALVATIAAdManager.OnVideoFinished = delegate(bool shown)
		{
			adFinished = true;
			adShown = shown;
		};
		bool dumpResources = false;
		// A small-memory device follows the 512 flag and any other device the 1Gb flag. For
		// example with the 512 flag false and the 1Gb flag true, a small-memory device keeps its
		// resources.
		if (MetaConstsManager.metaConsts.dumpResourcesVideoAd_1Gb || MetaConstsManager.metaConsts.dumpResourcesVideoAd_512)
		{
			if (MonoSingletonAuto<DeviceSettings>.Instance.UseSmallMemoryModel)
			{
				if (MetaConstsManager.metaConsts.dumpResourcesVideoAd_512)
					dumpResources = true;
			}
			else
			{
				if (MetaConstsManager.metaConsts.dumpResourcesVideoAd_1Gb)
					dumpResources = true;
			}
		}

		// The screen fades out and holds before any roots are hidden.
		TransitionManager.StartTransitionOutAndHold(TransitionManager.Type.fade);
		while (!TransitionManager.TransitionComplete())
		{
			yield return Core.WaitForEndOfFrame;
			continue;
		}

		foreach (GameObject root in currentRoots)
		{
			root.SetActive(false);
		}

		// let everything settle down
		for (int f = 0; f < 6; f++)
		{
			yield return Core.WaitForEndOfFrame;
		}

		Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.PauseSound);
		Fabric.EventManager.Instance.PostEvent("Group_SfxALL", Fabric.EventAction.PauseSound);
		Fabric.EventManager.Instance.PostEvent("Group_MusicSfx", Fabric.EventAction.PauseSound);

		TransitionManager.ForceStopTransition();
		if (dumpResources)
		{
			DumpResources();
		}

		// When ShowVideoAd returns false the wait is skipped and adShown stays false.
		if (MonoSingletonAuto<ZALVATIAAdManager>.Instance.ShowVideoAd(zone))
		{
			yield return Core.WaitForEndOfFrame;
			while (!adFinished)
			{
				// The inactivity timer is reset on every frame of the ad, so Update's inactivity
				// check cannot restart the game during playback.
				GameFlowController.ResetInactivityTimeOut();
				yield return Core.WaitForEndOfFrame;
			}
		}

		// A second fade-out is held while the UI is rebuilt behind the wait dialog.
		TransitionManager.StartTransitionOutAndHold(TransitionManager.Type.fade);
		while (!TransitionManager.TransitionComplete())
		{
			yield return Core.WaitForEndOfFrame;
			continue;
		}

		debugTestRestoreResources = false;

		// Properly show Wait Dialog
		global::UIHelper.ShowServerWaitDialog();

		// let everything settle down
		for (int f = 0; f < 6; f++)
		{
			yield return Core.WaitForEndOfFrame;
		}

		// Resources are restored only when they were released above, and before the roots are
		// switched back on.
		if (dumpResources)
		{
			RestoreResources();
		}
		foreach (GameObject root in currentRoots)
		{
			root.SetActive(true);
		}

		// let everything settle down
		for (int f = 0; f < 6; f++)
		{
			yield return Core.WaitForEndOfFrame;
		}

		global::UIHelper.DismissServerWaitDialog();

		TransitionManager.ForceStopTransition();

		Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.UnpauseSound);
		Fabric.EventManager.Instance.PostEvent("Group_SfxALL", Fabric.EventAction.UnpauseSound);
		Fabric.EventManager.Instance.PostEvent("Group_MusicSfx", Fabric.EventAction.UnpauseSound);

		// The caller's delegate runs only after the fade-in completes; its return value is
		// ignored.
		TransitionManager.StartTransitionIn(TransitionManager.Type.fade);
		while (!TransitionManager.TransitionComplete())
		{
			yield return Core.WaitForEndOfFrame;
			continue;
		}
		if (del != null)
		{
			del(adShown);
		}

		// Clearing the static callbacks stops later ads from writing into this finished
		// coroutine's variables.
		ZALVATIAAdManager.OnVideoStarted = null;
		ZALVATIAAdManager.OnVideoFinished = null;
	}
	public bool VideoAdEnabled()
	{
		// A small-memory device needs both enableVideoAd_512 and enableVideoAd; any other device
		// needs only enableVideoAd.
		if (MonoSingletonAuto<DeviceSettings>.Instance.UseSmallMemoryModel
			&& !MetaConstsManager.metaConsts.enableVideoAd_512)
		{
			return false;
		}
		else if (!MetaConstsManager.metaConsts.enableVideoAd)
		{
			return false;
		}
		return true;
	}

	public bool VideoAdAvailable()
	{
		if (MonoSingletonAuto<DeviceSettings>.Instance.UseSmallMemoryModel
			&& !MetaConstsManager.metaConsts.enableVideoAd_512)
		{
			return false;
		}
		else if (!MetaConstsManager.metaConsts.enableVideoAd)
		{
			return false;
		}
		// Passes the same memory and config gate as VideoAdEnabled before asking the ad manager
		// whether a video is ready.
		return MonoSingletonAuto<ZALVATIAAdManager>.Instance.IsVideoAvailable(string.Empty);
	}

	private void TestOfferDialog()
	{
		ModalOfferDialog modalDialog = ModalDialogBase.FindDialogObject<ModalOfferDialog>("UIRoot:ContentOfferDialog2");
		if (modalDialog != null && modalDialog.SetDialogCamera(CurrentPrimaryMenuScene()))
		{
			modalDialog.BindOffer("530E0614", string.Empty);
			modalDialog.LoadAssets(delegate(bool error)
			{
				modalDialog.InvokeDialog();
			});
		}
	}

	static public IEnumerator UnloadScenes(bool destroy)
	{
		// With destroy set, scenes are unloaded through MenuControllerScenes and the
		// FrontEndScenes group is also unloaded; otherwise only the MenuControllerScenes unload
		// runs, with false.
		if (destroy)
		{
			if (MonoSingleton<MenuControllerScenes>.ValidInstance() && MonoSingleton<MenuController>.ValidInstance())
			{
				// Yielding on the started coroutine makes the caller wait until the unload
				// finishes.
				yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuControllerScenes>.Instance.Unload_Async(true));
			}
			if (MonoSingleton<LevelData>.ValidInstance(false))
			{
				SceneGroup sceneHolder = MonoSingleton<LevelData>.Instance.GetSceneGroup("FrontEndScenes");
				if (sceneHolder != null)
				{
					sceneHolder.Unload(true);
				}
			}
		}
		else if (MonoSingleton<MenuControllerScenes>.ValidInstance() && MonoSingleton<MenuController>.ValidInstance())
		{
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuControllerScenes>.Instance.Unload_Async(false));
		}
	}

	public bool ProcessTransitionOut(int thisMode, int nextMode)
	{
		// The scene load and mode change run in a coroutine on this object, so they continue after
		// this method returns.
		StartCoroutine(menuModeController.LoadScenesAndChangeMode((MenuModes) thisMode, (MenuModes) nextMode));
	
		return false;			// Don't do what's in the tool - We're going to wait until the scenes we are changing to are loaded.  This will call SetMode when asynchronous load operations are complete.
	}

	public IEnumerator LoadScenesAndModes(string groupID)
	{
		// The caller waits until the controller has loaded every scene and mode of the group.
		yield return StartCoroutine(menuModeController.LoadScenesAndModes(groupID));
	}
	
	public IEnumerator LoadScenesAndChangeMode(int thisMode, int nextMode)
	{
		yield return StartCoroutine(menuModeController.LoadScenesAndChangeMode((MenuModes)thisMode, (MenuModes)nextMode));
	}

	/// <summary>
	/// Values are numbered implicitly from 0 in declaration order and are cast to and from int
	/// throughout, so boot is 0, mainMenu is 1 and squad is 13; inserting or removing an entry,
	/// LEGACY ones included, renumbers every later mode.
	/// </summary>
	public enum MenuModes
	{
		boot,
		mainMenu,
		LEGACY__chat,
		options,
		LEGACY__optionsGameSettings,
		LEGACY__optionsHelpAndSupport,
		LEGACY__optionsSocial,
		LEGACY__optionsLanguage,
		optionsLegal,
		gacha,
		invite,
		LEGACY__backpack,
		LEGACY__hero,
		squad,
		attributes,
		LEGACY__craftItem,
		squadMember,
		archipelago,
		LEGACY__backpackItems,
		LEGACY__boosters,
		cartel,
		cartelConfig,
		cartelUtils,
		cartelView,
		leaderboards,
		cardCollection,
		islandInspector,
		cinema,
		rewards,
		pickSquadCard,
		squadBuilder,
		LEGACY__dailyLogin,
		exit,
		debug,
		noMode,
		sessionEnd,
		prismBreakVisualization,
		MENUMODE_NONE,
		itemChestSelectionBegin,
		levelAnimation,
	}
}
