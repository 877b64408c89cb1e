using System.Collections;
using UnityEngine;

/// <summary>
/// The home screen: the player's island with the top, bottom and left strips and the player's
/// stats (trophies and shield once PVP is unlocked). On entry it opens
/// the chat on a tab asked for beforehand, then, once the screen is in, runs the tutorials waiting
/// for the main menu (inProcessingOverlay is set until then). The tutorial arrow points at the build
/// button for a build step, or selects the building an upgrade step is about.
/// </summary>
public sealed class MenuMode_MainMenu : MenuMode
{
	public static readonly string modeScene = "MenuScene_MainMenu";

	/// <summary>
	/// A chat tab to open the next time the main menu begins.
	/// </summary>
	public static ChatWindow.ActiveTab? autoShowChatTab;

	/// <summary>
	/// True from Begin until the tutorials waiting for the main menu have been started.
	/// </summary>
	public bool inProcessingOverlay;

	private UIBuildButton buildButton;

	private GridCell trackedBuildingCell;

	private bool transitionInEnded;

	/// <summary>
	/// Stats shown on the home screen: XP, builders, gems, gold, elixir, oil, free gems and free
	/// gacha (bits 0, 1, 5 to 10 of ResourceManager.EnableStats).
	/// </summary>
	private static readonly int homeStatFlags = 2019;

	/// <summary>
	/// Trophies and shield, shown once PVP is unlocked.
	/// </summary>
	private static readonly int pvpStatFlags = 12;

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject sceneRoot = MenuController.GetSceneRootNode(modeScene);
		buildButton = (sceneRoot != null) ? sceneRoot.GetComponentInChildren<UIBuildButton>(true) : null;
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		inProcessingOverlay = true;
		transitionInEnded = false;
		base.Begin(menuController, prevMode);
		ModalTopStripDialog.Enable();
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();
		ModalLeftStripDialog.Enable();
		ModalLeftStripDialog.ShowChatButton();
		if (autoShowChatTab.HasValue)
		{
			ModalLeftStripDialog.OpenChat(autoShowChatTab.Value);
			autoShowChatTab = null;
		}
		int statFlags = homeStatFlags;
		if (MonoSingletonAuto<ProfileManager>.Instance.FindCard("attributePVPUnlock_1") != null)
		{
			statFlags |= pvpStatFlags;
		}
		MonoSingletonAuto<ResourceManager>.Instance.EnableStats(statFlags);
		MenuController.PlayUIMusic();
		MenuController.ForceUIRootUpdate(modeScene);
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
		MonoSingleton<MenuController>.Instance.StartCoroutine(ProcessOverlays_Async());
	}

	public override void OnEndTransitionIn()
	{
		base.OnEndTransitionIn();
		transitionInEnded = true;
	}

	/// <summary>
	/// Waits for the screen to be in (a screen without transitions is in at once), then starts the
	/// first tutorial waiting for the main menu and points the arrow.
	/// </summary>
	private IEnumerator ProcessOverlays_Async()
	{
		while (!transitionInEnded && TransitionInActive && MenuController.GetMode() == MenuController.MenuModes.mainMenu)
		{
			yield return null;
		}
		if (MenuController.GetMode() == MenuController.MenuModes.mainMenu)
		{
			UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
			UpdateTutorialArrowI();
		}
		inProcessingOverlay = false;
	}

	public override void End(MenuController menuController, int nextMode)
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
		TutorialRemoveTrackBuilding();
		ModalLeftStripDialog.HideChatButton();
		MonoSingletonAuto<ResourceManager>.Instance.EnableStats(0);
		inProcessingOverlay = false;
		base.End(menuController, nextMode);
	}

	private void OnAndroidBackButton()
	{
		ModalQuitDialog.InvokeAsync();
	}

	private static MenuMode_MainMenu ActiveMainMenu()
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false) || MenuController.GetMode() != MenuController.MenuModes.mainMenu)
		{
			return null;
		}
		return MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_MainMenu>();
	}

	/// <summary>
	/// Starts the first tutorial now waiting for the main menu, when it is shown and no tutorial
	/// dialog is up.
	/// </summary>
	public static void CheckForNewTutorial()
	{
		MenuMode_MainMenu mainMenu = ActiveMainMenu();
		if (mainMenu != null && !mainMenu.inProcessingOverlay && !TutorialDialog.IsActiveCheap())
		{
			UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
			mainMenu.UpdateTutorialArrowI();
		}
	}

	public static void UpdateTutorialArrow()
	{
		MenuMode_MainMenu mainMenu = ActiveMainMenu();
		if (mainMenu != null)
		{
			mainMenu.UpdateTutorialArrowI();
		}
	}

	public static void TutorialRemoveTrackBuildingS()
	{
		MenuMode_MainMenu mainMenu = (MonoSingleton<MenuController>.ValidInstance(false)) ? MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_MainMenu>() : null;
		if (mainMenu != null)
		{
			mainMenu.TutorialRemoveTrackBuilding();
		}
	}

	/// <summary>
	/// Whether the building can level up and the player holds its (buffed) level-up costs.
	/// </summary>
	public static bool IsBuildingAffordable(BuildingCardDefinition definition)
	{
		return definition != null && !string.IsNullOrEmpty(definition.levelUpID) && definition.CanAffordToBuild();
	}

	private void TutorialRemoveTrackBuilding()
	{
		if (trackedBuildingCell != null)
		{
			trackedBuildingCell = null;
			if (MonoSingleton<UIGame>.ValidInstance(false))
			{
				MonoSingleton<UIGame>.Instance.HideSelection(false);
			}
		}
	}

	/// <summary>
	/// Build steps point at the build button; upgrade steps select the first owned building whose
	/// ID starts with the step's data, centring the camera on it so its context panel shows. Other
	/// steps are pointed at by the bottom strip.
	/// </summary>
	private void UpdateTutorialArrowI()
	{
		if (inProcessingOverlay && !transitionInEnded && TransitionInActive)
		{
			return;
		}
		TutorialEventManager.TutorialData focus = UITutorialArrowHelpers.GetFocusOn_MainMenu();
		if (focus == null || TutorialDialog.IsActiveCheap())
		{
			TutorialRemoveTrackBuilding();
			return;
		}
		switch (focus.friendlyID)
		{
		case "buildTurretOnPath":
		case "buildMine_1":
		case "buildStorage_1":
			TutorialRemoveTrackBuilding();
			if (buildButton != null && buildButton.GetUIButton() != null && !UIRoot.IsModalActive())
			{
				UITutorialArrow.Track(buildButton.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
			}
			break;
		case "upgradeTurret":
		case "upgradeHQ_1":
		case "secondBuilder_1":
			TrackBuilding(focus);
			break;
		default:
			TutorialRemoveTrackBuilding();
			ModalBottomStripDialog.UpdateTutorialArrow();
			break;
		}
	}

	private void TrackBuilding(TutorialEventManager.TutorialData focus)
	{
		if (focus.data == null || focus.data.Length == 0 || !MonoSingleton<UIGame>.ValidInstance(false))
		{
			return;
		}
		foreach (MetaCard card in MonoSingletonAuto<ProfileManager>.Instance.BuildingCards())
		{
			if (!card.FID.StartsWith(focus.data[0]))
			{
				continue;
			}
			GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(card);
			if (gridCell != null && gridCell != trackedBuildingCell)
			{
				trackedBuildingCell = gridCell;
				MonoSingleton<UIGame>.Instance.CenterCameraOnGridCell(gridCell, true);
				MonoSingleton<UIGame>.Instance.ShowSelection(gridCell);
			}
			return;
		}
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
}
