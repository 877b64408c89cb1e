using System;
using UnityEngine;

/// <summary>
/// The common message box of the overlays scene: a title, a message, one or two buttons and a
/// close button. The handlers set before InvokeDialog run when their button is pressed; a handler
/// set to dismiss closes the dialog first. The back button counts as the close button.
/// </summary>
public sealed class ModalGenericDialog : ModalDialogBase
{
	private Action<UIControl> onAction;

	private Action<UIControl> onAction2;

	private Action<UIControl> onClose;

	private bool dismissOnAction = true;

	private bool dismissOnAction2 = true;

	private bool dismissOnClose = true;

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockMessage;

	private UIImage uiImageIcon;

	private XUIButton buttonAction = new XUIButton();

	private XUIButton buttonAction2 = new XUIButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	/// <summary>
	/// The dialog of the overlays scene, or null before the common elements are bound.
	/// </summary>
	public static ModalGenericDialog FetchDialog()
	{
		if (!MonoSingleton<MenuController>.ValidInstance(false) || MonoSingleton<MenuController>.Instance.uiCommonElements == null || MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_commonDialog == null)
		{
			return null;
		}
		ModalGenericDialog dialog = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_commonDialog.GetComponent<ModalGenericDialog>();
		if (dialog != null && dialog.SetDialogCamera("MenuScene_Overlays"))
		{
			return dialog;
		}
		return null;
	}

	private void Bind()
	{
		if (bound)
		{
			return;
		}
		bound = true;
		uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
		uiTextBlockMessage = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Message");
		uiImageIcon = Helper.FindInChildren<UIImage>(gameObject, "Image: Icon");
		buttonAction.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Action"), OnClickAction);
		buttonAction2.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Action2"), OnClickAction2);
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
	}

	public void SetActionHandler(Action<UIControl> handler = null, bool dismissDialog = true)
	{
		onAction = handler;
		dismissOnAction = dismissDialog;
	}

	public void SetAction2Handler(Action<UIControl> handler = null, bool dismissDialog = true)
	{
		onAction2 = handler;
		dismissOnAction2 = dismissDialog;
	}

	public void SetCloseHandler(Action<UIControl> handler = null, bool dismissDialog = true)
	{
		onClose = handler;
		dismissOnClose = dismissDialog;
	}

	public void InvokeDialog(string title, string message, string buttonText)
	{
		Invoke(title, message, buttonText, null, null, null);
	}

	public void InvokeDialog(string title, string message, string buttonText, string button2Text)
	{
		Invoke(title, message, buttonText, button2Text, null, null);
	}

	public void InvokeDialog(string title, string message, string buttonText, string button2Text, Layers layer)
	{
		Invoke(title, message, buttonText, button2Text, null, layer);
	}

	/// <summary>
	/// iconSprite, when given, is shown beside the message.
	/// </summary>
	public void InvokeDialog(string title, string message, string buttonText, string button2Text, string iconSprite, Layers layer)
	{
		Invoke(title, message, buttonText, button2Text, iconSprite, layer);
	}

	/// <summary>
	/// The second button shows only with a text of its own; the dialog moves to layer when one is
	/// given.
	/// </summary>
	private void Invoke(string title, string message, string buttonText, string button2Text, string iconSprite, Layers? layer)
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		if (layer.HasValue)
		{
			Helper.SetLayer(gameObject, (int)layer.Value, true);
		}
		uiTextBlockTitle.Text = title ?? string.Empty;
		uiTextBlockMessage.Text = message ?? string.Empty;
		if (uiImageIcon != null)
		{
			uiImageIcon.Visibility = string.IsNullOrEmpty(iconSprite) ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible;
			if (!string.IsNullOrEmpty(iconSprite))
			{
				uiImageIcon.AtlasSprite = iconSprite;
			}
		}
		buttonAction.SetText(buttonText ?? string.Empty);
		bool hasButton2 = !string.IsNullOrEmpty(button2Text);
		buttonAction2.SetVisibility(hasButton2 ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (hasButton2)
		{
			buttonAction2.SetText(button2Text);
		}
		buttonAction.InstallEventHandlers();
		buttonAction2.InstallEventHandlers();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void DismissDialog()
	{
		buttonAction.RemoveEventHandlers();
		buttonAction2.RemoveEventHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	/// <summary>
	/// Dismisses first when asked, so a handler may open this dialog again.
	/// </summary>
	private void Press(UIControl uiControl, Action<UIControl> handler, bool dismiss)
	{
		if (dismiss)
		{
			DismissDialog();
		}
		if (handler != null)
		{
			handler(uiControl);
		}
	}

	private void OnClickAction(UIControl uiControl)
	{
		Press(uiControl, onAction, dismissOnAction);
	}

	private void OnClickAction2(UIControl uiControl)
	{
		Press(uiControl, onAction2, dismissOnAction2);
	}

	private void OnClickClose(UIControl uiControl)
	{
		Press(uiControl, onClose, dismissOnClose);
	}

	public override void OnAndroidBackButton()
	{
		OnClickClose(buttonClose.GetUIButton());
	}
}
