/*
 * Shows a modal locked-area notice with a banner, description, level info and level number, plus a
 * Backpack or Clan graphic picked by a type string. InvokeAsync runs a coroutine that loads the
 * "Dialogs" scene group if needed, fetches the dialog from the scene and fills it, and the
 * timeline's "In" range plays on open. The back button plays "Out" once, and the timeline's
 * "Event:End" event hides the dialog and clears its modal flag. No completion callback is reported
 * to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class ModalLockedAreaDialog : ModalDialogBase
{
	private bool canCloseAnimation;

	private UITextBlock uiTextBlockBanner;

	private UITextBlock uiTextBlockDescription;

	private UITextBlock uiTextBlockLevelInfo;

	private UITextBlock uiTextBlockLevelNumber;

	private ZALVATIA.TimelineController timelineController;

	private UIGrid uiGridClan;
	private UIGrid uiGridBackpack;

	public ModalLockedAreaDialog()
		: base(false)
	{
	}

	public static ModalLockedAreaDialog FetchDialog()
	{
		// Returns null when the dialog object isn't found or its camera can't be set to the
		// current primary menu scene.
		ModalLockedAreaDialog modalLockedAreaDialog = ModalDialogBase.FindDialogObject<ModalLockedAreaDialog>("UIRoot:Locked_Area");
		if (modalLockedAreaDialog != null && modalLockedAreaDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return modalLockedAreaDialog;
		}
		return null;
	}

	/// <summary>
	/// Hides at once without playing "Out", and DismissDialogI clears the modal flag too.
	/// </summary>
	public static void ForceDismissDialog()
	{
		ModalLockedAreaDialog modalLockedAreaDialog = ModalLockedAreaDialog.FetchDialog();
		if (modalLockedAreaDialog != null)
		{
			modalLockedAreaDialog.DismissDialogI();
		}
	}

	private void Start()
	{
		base.Start();
		DoBindings();
	}

	private void DoBindings()
	{
		// The timeline controller is the bound-once marker, so the lookups run only once across
		// Start and InvokeDialog.
		if (timelineController == null)
		{
			uiTextBlockBanner = Helper.FindInChildren<UITextBlock>(base.gameObject, "Text:Banner");
			uiTextBlockDescription = Helper.FindInChildren<UITextBlock>(base.gameObject, "Text:Description");
			uiTextBlockLevelInfo = Helper.FindInChildren<UITextBlock>(base.gameObject, "Text:LevelInfo");
			uiTextBlockLevelNumber = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock:LevelNumber");
			GameObject gameObject = Helper.FindInChildren(base.gameObject, "TLC_RewardAnimation");
			this.timelineController = gameObject.GetComponent<ZALVATIA.TimelineController>();
			this.timelineController.EventCallback = TimelineEventCallback;
			this.timelineController.enabled = false;
			uiGridBackpack = Helper.FindInChildren<UIGrid>(base.gameObject, "Backpack");
			uiGridClan = Helper.FindInChildren<UIGrid>(base.gameObject, "Clan");
		}
	}

	public static void InvokeAsync(string banner, string description, string levelInfo, int levelNumber, string type)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(ModalLockedAreaDialog.InvokeAsyncI(banner, description, levelInfo, levelNumber, type));
	}

	private static IEnumerator InvokeAsyncI(string banner, string description, string levelInfo, int levelNumber, string type)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			// The wait dialog covers the scene load; the yield waits until loading has finished.
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalLockedAreaDialog modalDialog = ModalLockedAreaDialog.FetchDialog();
		if (modalDialog != null)
		{
			modalDialog.InvokeDialog(banner, description, levelInfo, levelNumber, type);
		}
		yield break;
	}

	private void InvokeDialog(string banner, string description, string levelInfo, int levelNumber, string type)
	{
		base.gameObject.SetActive(true);
		this.FindDialogRoot();
		// An invoke while the dialog is already modal is ignored entirely, leaving the texts shown
		// unchanged.
		if (this.uiDialogRoot.Modal)
		{
			return;
		}
		this.uiDialogRoot.Modal = true;
		// Binding here covers an invoke that comes before Start has run.
		this.DoBindings();
		// Matching is exact and case-sensitive: "Backpack" shows only that grid, "Clan" only the
		// other, and any other string hides both.
		this.uiGridBackpack.Visibility = (type == "Backpack" ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden);
		this.uiGridClan.Visibility = (type == "Clan" ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden);
		this.uiTextBlockBanner.Text = banner;
		this.uiTextBlockDescription.Text = description;
		this.uiTextBlockLevelInfo.Text = levelInfo;
		this.uiTextBlockLevelNumber.Text = MenuMode_Helpers.FormatNumber(levelNumber);
		this.timelineController.enabled = true;
		this.timelineController.PlayRange("In", false);
		// Arms a single close; the back button clears this before playing "Out", so later presses
		// do nothing.
		this.canCloseAnimation = true;
		base.ShowDialog(true, false, true);
		this.uiDialogRoot.ForceUpdate();
	}

	public override void OnAndroidBackButton()
	{
		if (this.canCloseAnimation)
		{
			this.canCloseAnimation = false;
			this.timelineController.PlayRange("Out", false);
		}
	}

	private ZALVATIA.TimelineEventCallbackData.ReturnType TimelineEventCallback(ZALVATIA.TimelineEventCallbackData cbData)
	{
		// Only the "Event:End" event closes the dialog; all other callbacks just let the timeline
		// continue.
		if (cbData.EventType == ZALVATIA.TimelineEventCallbackData.EventTypeEnum.Event && cbData.TimelineEvent.name == "Event:End")
		{
			this.DismissDialogI();
		}
		return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
	}

	private void DismissDialogI()
	{
		base.ShowDialog(false, false, true);
		// Clearing modal here, rather than in a shutdown override, is what lets the next
		// InvokeDialog pass its early return.
		this.uiDialogRoot.Modal = false;
	}
}
