/*
 * Loads the dialog scene group if needed, then shows a two-button dialog, skipping the request
 * when it is already shown. Buttons are bound on the first showing only, and their handlers are
 * installed per showing. Dismissal checks IsDialogShown first, so ForceDismissDialog, close and
 * back can be called any time. Quitting dismisses first and then calls Application.Quit.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Asks whether to quit the game, opened by the Android back button on the main menu: confirming
/// quits the application, closing goes back to the game.
/// </summary>
public sealed class ModalQuitDialog : ModalDialogBase
{
	private XUIButton buttonQuit = new XUIButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static ModalQuitDialog FetchDialog()
	{
		ModalQuitDialog dialog = ModalDialogBase.FindDialogObject<ModalQuitDialog>("UIRoot:QuitDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return dialog;
		}
		return null;
	}

	/// <summary>
	/// Lets other code close the dialog without holding a reference; nothing happens if it can't be
	/// fetched or is not shown.
	/// </summary>
	public static void ForceDismissDialog()
	{
		ModalQuitDialog dialog = FetchDialog();
		if (dialog != null)
		{
			dialog.DismissDialog();
		}
	}

	public static void InvokeAsync()
	{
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
		ModalQuitDialog dialog = FetchDialog();
		// A request while the dialog is already open is ignored, so handlers are not installed
		// twice.
		if (dialog != null && !dialog.IsDialogShown())
		{
			dialog.InvokeDialog();
		}
	}

	private void InvokeDialog()
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			buttonQuit.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Quit"), OnClickQuit);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		buttonQuit.InstallEventHandlers();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		buttonQuit.RemoveEventHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void OnClickQuit(UIControl uiControl)
	{
		DismissDialog();
		// Application.Quit does nothing while running in the Unity editor.
		Application.Quit();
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
