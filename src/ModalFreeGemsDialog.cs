/*
 * Shows the free gems dialog over the current menu scene, loading the Dialogs scene group first
 * when it is not loaded. The dialog's text blocks and buttons are looked up once, on the first
 * opening. Button handlers are installed on each opening and removed on each dismissal. Update
 * rewrites the time left every frame while the dialog is shown. Go, Close and the back button all
 * close it through DismissDialog.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Explains the free gems quest: the gems it gives, the battles won out of those needed, and the
/// time left, kept current while open. The go button closes it and opens the map, where battles
/// are won.
/// </summary>
public sealed class ModalFreeGemsDialog : ModalDialogBase
{
	private UITextBlock uiTextBlockPrompt;

	private UITextBlock uiTextBlockTime;

	private XUIButton buttonGo = new XUIButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static void InvokeAsync()
	{
		// The MenuController singleton runs the coroutine, because this dialog's object may still
		// be inactive and Unity starts no coroutine on an inactive object.
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI());
	}

	private static IEnumerator InvokeAsyncI()
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		// Nothing is shown when the dialog node is not found or the current scene has no camera.
		ModalFreeGemsDialog dialog = ModalDialogBase.FindDialogObject<ModalFreeGemsDialog>("UIRoot:FreeGemsDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog();
		}
	}

	private void InvokeDialog()
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		// The bound flag keeps later openings from looking up and binding the buttons again.
		if (!bound)
		{
			bound = true;
			uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Prompt");
			uiTextBlockTime = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Time");
			buttonGo.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Go"), OnClickGo);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		// The win count is capped at the number required, so 7 wins with 5 required shows 5 out of
		// 5.
		int wins = Mathf.Min(MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityWinBattle"), MetaConstsManager.metaConsts.freeGemsMissionWinsRequired);
		uiTextBlockPrompt.Text = TextManager.Msg("FREEGEMS_Dialog_Prompt").Replace("<GEMS>", MenuMode_Helpers.FormatNumber(UIFreeGemsInfo.GetRewardGems())).Replace("<WINS>", MenuMode_Helpers.FormatNumber(wins)).Replace("<REQUIRED>", MenuMode_Helpers.FormatNumber(MetaConstsManager.metaConsts.freeGemsMissionWinsRequired));
		UpdateTime();
		buttonGo.InstallEventHandlers();
		buttonClose.InstallEventHandlers();
		// The fader sits one z step below the dialog's child, and the back button is routed to
		// OnAndroidBackButton until the dialog closes.
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void UpdateTime()
	{
		uiTextBlockTime.Text = TextManager.Msg("FREEGEMS_Badge_Time").Replace("<VALUE>", MenuMode_Helpers.FormatTimeShort(UIFreeGemsInfo.GetTimeRemaining()));
	}

	private void Update()
	{
		if (IsDialogShown())
		{
			UpdateTime();
		}
	}

	private void DismissDialog()
	{
		// A second press, or the back button after the dialog has closed, does nothing here.
		if (!IsDialogShown())
		{
			return;
		}
		buttonGo.RemoveEventHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void OnClickGo(UIControl uiControl)
	{
		DismissDialog();
		// Go only changes mode when the map is not already showing.
		if (MenuController.GetMode() != MenuController.MenuModes.archipelago)
		{
			MenuController.TransitionToMode(MenuController.MenuModes.archipelago);
		}
	}

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}

	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}
}
