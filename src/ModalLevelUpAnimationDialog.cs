/*
 * Shows a modal level-up screen with the hero's current level and, when positive, the hero points
 * awarded, then tells the caller which menu mode to move to once it closes. InvokeAsync runs a
 * coroutine on the menu controller that loads the "MissionDialogs" scene group if needed, fetches
 * the dialog from the scene and fills it, and the timeline's "In" range plays on open. The back
 * button or ForceProgression plays the "Out" range once, and the timeline's "Event:End" event
 * hides the dialog. OnShutDown then clears the modal flag and passes transitionModeOnClose to the
 * stored callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class ModalLevelUpAnimationDialog : ModalDialogBase
{
	private List<MetaCard> rewardCards;

	private Action<MenuController.MenuModes> onComplete;

	private UIGrid uiGridHeroPoints;

	private UITextBlock uiTextBlockHeroPoints;

	private UITextBlock uiTextBlockLevelNumber;

	private bool canDismiss;

	private ZALVATIA.TimelineController timelineController;

	/// <summary>
	/// Stays noMode until InvokeDialog picks a mode; OnShutDown passes whatever value it holds at
	/// that moment.
	/// </summary>
	private MenuController.MenuModes transitionModeOnClose = MenuController.MenuModes.noMode;

	public ModalLevelUpAnimationDialog()
		: base(false)
	{
	}

	/// <summary>
	/// Returns null when the dialog object isn't found or its camera can't be set to the current
	/// primary menu scene, so every caller checks for null.
	/// </summary>
	public static ModalLevelUpAnimationDialog FetchDialog()
	{
		ModalLevelUpAnimationDialog modalLevelUpAnimationDialog = ModalDialogBase.FindDialogObject<ModalLevelUpAnimationDialog>("UIRoot:LevelUpAnimationDialog");
		if (modalLevelUpAnimationDialog != null && modalLevelUpAnimationDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return modalLevelUpAnimationDialog;
		}
		return null;
	}

	/// <summary>
	/// Hides the dialog directly, without playing the "Out" range.
	/// </summary>
	public static void ForceDismissDialog()
	{
		ModalLevelUpAnimationDialog modalLevelUpAnimationDialog = ModalLevelUpAnimationDialog.FetchDialog();
		if (modalLevelUpAnimationDialog != null)
		{
			modalLevelUpAnimationDialog.DismissDialogI();
		}
	}

	private void Start()
	{
		base.Start();
		DoBindings();
	}

	private void DoBindings()
	{
		// The level text block acts as the bound-once marker, so the child lookups run only the
		// first time, whether Start or InvokeDialog calls first.
		if (uiTextBlockLevelNumber == null)
		{
			uiGridHeroPoints = Helper.FindInChildren<UIGrid>(base.gameObject, "Grid:HeroPoints");
			uiTextBlockHeroPoints = Helper.FindInChildren<UITextBlock>(base.gameObject, "Text:HeroPoints");
			uiTextBlockLevelNumber = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock:LevelNumber");
			GameObject gameObject = Helper.FindInChildren(base.gameObject, "TLC_RewardAnimation");
			this.timelineController = gameObject.GetComponent<ZALVATIA.TimelineController>();
			this.timelineController.EventCallback = TimelineEventCallback;
			// Kept disabled until InvokeDialog enables it, so nothing plays before the dialog is
			// shown.
			this.timelineController.enabled = false;
		}
	}

	public static void InvokeAsync(int heroPoints, List<MetaCard> rewardCards, Action<MenuController.MenuModes> onComplete)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(heroPoints, rewardCards, onComplete));
	}

	private static IEnumerator InvokeAsyncI(int heroPoints, List<MetaCard> rewardCards, Action<MenuController.MenuModes> onComplete)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("MissionDialogs"))
		{
			// The wait dialog covers the scene load; the yield resumes only after the load
			// coroutine finishes.
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("MissionDialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalLevelUpAnimationDialog modalDialog = ModalLevelUpAnimationDialog.FetchDialog();
		if (modalDialog != null)
		{
			modalDialog.InvokeDialog(heroPoints, rewardCards, onComplete);
		}
		yield break;
	}

	private void InvokeDialog(int heroPoints, List<MetaCard> rewardCards, Action<MenuController.MenuModes> onComplete)
	{
		this.rewardCards = rewardCards;
		this.onComplete = onComplete;
		base.gameObject.SetActive(true);
		this.FindDialogRoot();
		// A second invoke while the dialog is already modal stops here, after the reward cards and
		// callback fields above have already been overwritten.
		if (this.uiDialogRoot.Modal)
		{
			return;
		}
		this.uiDialogRoot.Modal = true;
		// Binding here as well covers an invoke that arrives before Start has run.
		this.DoBindings();
		int level = HeroCardDefinition.GetHeroCardDefinition().level;
		this.uiTextBlockLevelNumber.Text = MenuMode_Helpers.FormatNumber(HeroCardDefinition.GetHeroCardDefinition().level);
		// Zero or negative points hide the hero points grid.
		if (heroPoints > 0)
		{
			this.uiGridHeroPoints.Visibility = UIElement.VisibilityType.Visible;
			this.uiTextBlockHeroPoints.Text = MenuMode_Helpers.FormatNumber(heroPoints);
		}
		else
		{
			this.uiGridHeroPoints.Visibility = UIElement.VisibilityType.Hidden;
		}
		this.timelineController.enabled = true;
		this.timelineController.PlayRange("In", false);
		// Lets the first dismiss request play "Out" and flip this back to false, so repeated
		// requests do nothing.
		this.canDismiss = true;
		// Example: with a minimum of 5 and the hero at level 3, closing goes to
		// itemChestSelectionBegin; at level 5 or above it goes to levelAnimation.
		this.transitionModeOnClose = ((level < MetaConstsManager.metaConsts.minLevelForLevelAnimationOptions) ? MenuController.MenuModes.itemChestSelectionBegin : MenuController.MenuModes.levelAnimation);
		base.ShowDialog(true, true, true);
		this.uiDialogRoot.ForceUpdate();
	}

	public override void OnAndroidBackButton()
	{
		if (this.canDismiss)
		{
			this.timelineController.PlayRange("Out", false);
			this.canDismiss = false;
		}
	}

	public void ForceProgression()
	{
		if (this.canDismiss)
		{
			this.timelineController.PlayRange("Out", false);
			this.canDismiss = false;
		}
	}

	private ZALVATIA.TimelineEventCallbackData.ReturnType TimelineEventCallback(ZALVATIA.TimelineEventCallbackData cbData)
	{
		if (cbData.EventType == ZALVATIA.TimelineEventCallbackData.EventTypeEnum.Event)
		{
			// Only the "Event:End" event closes the dialog; other events and event types are
			// ignored, and playback always continues.
			if (cbData.TimelineEvent.name == "Event:End")
			{
				this.DismissDialogI();
			}
		}
		return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
	}

	private void DismissDialogI()
	{
		base.ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		// Clearing the flag lets a later InvokeDialog get past its early return.
		this.uiDialogRoot.Modal = false;
		if (this.onComplete != null)
		{
			this.onComplete(transitionModeOnClose);
		}
	}
}
