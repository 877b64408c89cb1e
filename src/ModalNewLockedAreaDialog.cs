using System;
using UnityEngine;

/// <summary>
/// Pop-up of a bottom strip area still locked: the area's icon, its title, what unlocks it and
/// what it holds. Closing it runs the caller's close handler; a forced dismissal can skip it.
/// </summary>
public sealed class ModalNewLockedAreaDialog : ModalDialogBase
{
	private UIImage uiImageIcon;

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockUnlock;

	private UITextBlock uiTextBlockInfo;

	private XUIButton buttonClose = new XUIButton();

	private Action onClose;

	private bool bound;

	private static ModalNewLockedAreaDialog FetchDialog()
	{
		ModalNewLockedAreaDialog dialog = ModalDialogBase.FindDialogObject<ModalNewLockedAreaDialog>("UIRoot:NewLockedArea");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return dialog;
		}
		return null;
	}

	/// <summary>
	/// A dialog already shown is replaced without running its close handler.
	/// </summary>
	public static void Show(string iconSprite, string title, string unlockText, string infoText, Action onClose)
	{
		ModalNewLockedAreaDialog dialog = FetchDialog();
		if (dialog != null)
		{
			dialog.Dismiss(false);
			dialog.InvokeDialog(iconSprite, title, unlockText, infoText, onClose);
		}
	}

	/// <summary>
	/// Closes the dialog if it is shown; callOnClose says whether its close handler runs.
	/// </summary>
	public static void ForceDismissDialog(bool callOnClose)
	{
		ModalNewLockedAreaDialog dialog = FetchDialog();
		if (dialog != null)
		{
			dialog.Dismiss(callOnClose);
		}
	}

	private void Bind()
	{
		if (bound)
		{
			return;
		}
		bound = true;
		uiImageIcon = Helper.FindInChildren<UIImage>(gameObject, "Image: Icon");
		uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
		uiTextBlockUnlock = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Unlock");
		uiTextBlockInfo = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Info");
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
	}

	private void InvokeDialog(string iconSprite, string title, string unlockText, string infoText, Action onClose)
	{
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		uiImageIcon.AtlasSprite = iconSprite;
		uiTextBlockTitle.Text = title;
		uiTextBlockUnlock.Text = unlockText;
		uiTextBlockInfo.Text = infoText;
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void Dismiss(bool callOnClose)
	{
		if (!IsDialogShown())
		{
			return;
		}
		Action close = onClose;
		onClose = null;
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
		if (callOnClose && close != null)
		{
			close();
		}
	}

	private void OnClickClose(UIControl uiControl)
	{
		Dismiss(true);
	}

	public override void OnAndroidBackButton()
	{
		Dismiss(true);
	}
}
