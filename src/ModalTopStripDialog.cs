using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The strip across the top of the menu screens (the common TopStrip element of the overlays
/// scene): the player's name, a back button the screens show and hide, the Android back button
/// when no screen or dialog handles it, and the hero level-up, shown once the hero's level has
/// risen above the level last seen and then broadcast as "OnLevelUp".
/// </summary>
public sealed class ModalTopStripDialog : MonoBehaviour
{
	private UITextBlock uiTextBlockName;

	private XUIButton buttonBack = new XUIButton();

	private Action<UIControl> onBack;

	private bool backButtonShown;

	private bool updateSuspended;

	private bool bound;

	/// <summary>
	/// The hero level the player has seen the level-up of; -1 until it is first read.
	/// </summary>
	private static int lastSeenHeroLevel = -1;

	private static bool levelUpShowing;

	private static UIRoot GetUIRoot()
	{
		if (MonoSingleton<MenuController>.ValidInstance(false) && MonoSingleton<MenuController>.Instance.uiCommonElements != null)
		{
			return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_topStrip as UIRoot;
		}
		return null;
	}

	private static ModalTopStripDialog GetDialog()
	{
		UIRoot uiRoot = GetUIRoot();
		ModalTopStripDialog dialog = (uiRoot != null) ? uiRoot.GetComponent<ModalTopStripDialog>() : null;
		if (dialog != null)
		{
			dialog.Bind();
		}
		return dialog;
	}

	public static void Enable()
	{
		UIRoot uiRoot = GetUIRoot();
		if (uiRoot != null)
		{
			uiRoot.gameObject.SetActive(true);
			uiRoot.Activate(true);
		}
	}

	public static void Disable()
	{
		UIRoot uiRoot = GetUIRoot();
		if (uiRoot != null)
		{
			uiRoot.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the back button; onClick runs when it is pressed, or, when null, the menu goes back
	/// to the previous mode. The offsets move the button from its place in the strip.
	/// </summary>
	public static void ShowBackButton(Action<UIControl> onClick = null, int offsetX = 0, int offsetY = 0)
	{
		ModalTopStripDialog dialog = GetDialog();
		if (dialog == null)
		{
			return;
		}
		dialog.onBack = onClick;
		dialog.backButtonShown = true;
		UIButton uiButton = dialog.buttonBack.GetUIButton();
		if (uiButton != null)
		{
			uiButton.Offset = new Vector2(offsetX, offsetY);
		}
		dialog.buttonBack.SetVisibility(UIElement.VisibilityType.Visible);
		dialog.buttonBack.InstallEventHandlers();
	}

	public static void HideBackButton()
	{
		ModalTopStripDialog dialog = GetDialog();
		if (dialog == null)
		{
			return;
		}
		dialog.onBack = null;
		dialog.backButtonShown = false;
		dialog.buttonBack.RemoveEventHandlers();
		dialog.buttonBack.SetVisibility(UIElement.VisibilityType.Hidden);
	}

	public static UIButton GetUIBackButton()
	{
		ModalTopStripDialog dialog = GetDialog();
		return (dialog != null) ? dialog.buttonBack.GetUIButton() : null;
	}

	/// <summary>
	/// The Android back button with nothing else to handle it: it presses the back button when it
	/// is shown, asks to quit on the main menu, and otherwise goes back a mode.
	/// </summary>
	public static void HandleAndroidBackButton()
	{
		ModalTopStripDialog dialog = GetDialog();
		if (dialog != null && dialog.backButtonShown && dialog.gameObject.activeInHierarchy)
		{
			dialog.OnClickBack(dialog.buttonBack.GetUIButton());
		}
		else if (MenuController.GetMode() == MenuController.MenuModes.mainMenu)
		{
			ModalQuitDialog.InvokeAsync();
		}
		else
		{
			MenuController.TransitionToPreviousMode();
		}
	}

	/// <summary>
	/// A new boot reads the hero's level afresh, so a level reached before it shows no level-up.
	/// </summary>
	public static void OnBeginBootFlow()
	{
		lastSeenHeroLevel = -1;
		levelUpShowing = false;
		ModalTopStripDialog dialog = GetDialog();
		if (dialog != null)
		{
			dialog.updateSuspended = false;
		}
		HideBackButton();
	}

	/// <summary>
	/// Stops the strip refreshing (and showing level-ups) until ResumeUpdate.
	/// </summary>
	public static void SuspendUpdate()
	{
		ModalTopStripDialog dialog = GetDialog();
		if (dialog != null)
		{
			dialog.updateSuspended = true;
		}
	}

	public static void ResumeUpdate()
	{
		ModalTopStripDialog dialog = GetDialog();
		if (dialog != null)
		{
			dialog.updateSuspended = false;
		}
	}

	/// <summary>
	/// True while the hero has levels not yet seen: the hero card and its definition's level, the
	/// new level, and how many levels were gained.
	/// </summary>
	public static bool GetLevelUpInfo(out MetaCard card, out int cardLevel, out int newTier, out int amountLeveledToValue)
	{
		card = HeroCardDefinition.GetHeroCard();
		HeroCardDefinition definition = HeroCardDefinition.GetHeroCardDefinition();
		cardLevel = (definition != null) ? definition.level : 0;
		newTier = cardLevel;
		amountLeveledToValue = (lastSeenHeroLevel >= 0) ? Mathf.Max(0, cardLevel - lastSeenHeroLevel) : 0;
		return card != null && (amountLeveledToValue > 0 || levelUpShowing);
	}

	private void Bind()
	{
		if (bound)
		{
			return;
		}
		bound = true;
		uiTextBlockName = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Name");
		buttonBack.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Back"), OnClickBack);
		if (!backButtonShown)
		{
			buttonBack.SetVisibility(UIElement.VisibilityType.Hidden);
		}
	}

	private void Start()
	{
		Bind();
	}

	private void Update()
	{
		if (updateSuspended || !MonoSingletonAuto<ProfileManager>.ValidInstance())
		{
			return;
		}
		if (uiTextBlockName != null)
		{
			uiTextBlockName.Text = MonoSingletonAuto<ProfileManager>.Instance.GetName();
		}
		UpdateLevelUp();
	}

	/// <summary>
	/// On the main menu, with no dialog up, a level risen above the last seen one shows the
	/// level-up dialog with the hero points the passed levels reward.
	/// </summary>
	private void UpdateLevelUp()
	{
		HeroCardDefinition definition = HeroCardDefinition.GetHeroCardDefinition();
		if (definition == null)
		{
			return;
		}
		if (lastSeenHeroLevel < 0)
		{
			lastSeenHeroLevel = definition.level;
			return;
		}
		if (levelUpShowing || definition.level <= lastSeenHeroLevel || MenuController.GetMode() != MenuController.MenuModes.mainMenu || UIRoot.IsModalActive())
		{
			return;
		}
		int heroPoints = 0;
		List<MetaCard> rewardCards = new List<MetaCard>();
		foreach (HeroCardDefinition passed in MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<HeroCardDefinition>())
		{
			if (passed.level < lastSeenHeroLevel || passed.level >= definition.level || passed.levelUpReward == null)
			{
				continue;
			}
			foreach (string reward in passed.levelUpReward)
			{
				string[] parts = reward.Split(':');
				int amount;
				if (parts[0] == "commodityHero" && parts.Length > 1 && int.TryParse(parts[1], out amount))
				{
					heroPoints += amount;
				}
				MetaCard rewardCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(parts[0]);
				if (rewardCard != null && !rewardCards.Contains(rewardCard))
				{
					rewardCards.Add(rewardCard);
				}
			}
		}
		levelUpShowing = true;
		int shownLevel = definition.level;
		int previousLevel = lastSeenHeroLevel;
		ModalLevelUpAnimationDialog.InvokeAsync(heroPoints, rewardCards, delegate(MenuController.MenuModes nextMode)
		{
			lastSeenHeroLevel = shownLevel;
			levelUpShowing = false;
			bool changingMode = MonoSingleton<MenuController>.Instance.RawLogicMode(nextMode) != null;
			// The level-up is told once the player has seen it, so what it unlocks follows it.
			LevelUpEventArgs levelUpArgs = new LevelUpEventArgs();
			levelUpArgs.Level = previousLevel;
			levelUpArgs.TargetLevel = shownLevel;
			levelUpArgs.MenuModeChanging = changingMode;
			EventManager.BroadcastEvent("OnLevelUp", this, levelUpArgs);
			if (changingMode)
			{
				MenuController.TransitionToMode(nextMode);
			}
		});
	}

	private void OnClickBack(UIControl uiControl)
	{
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		if (onBack != null)
		{
			onBack(uiControl);
		}
		else
		{
			MenuController.TransitionToPreviousMode();
		}
	}
}
