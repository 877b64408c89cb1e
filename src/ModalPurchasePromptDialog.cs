using System;
using UnityEngine;

/// <summary>
/// Asks the player to pay a commodity for something: a title, a prompt and a purchase button with
/// the price. The purchase button checks the player can pay (offering to make up a shortfall) before
/// the action handler runs; the close button and the back button run the close handler.
/// </summary>
public sealed class ModalPurchasePromptDialog : ModalDialogBase
{
	private Action<UIControl> onAction;

	private Action<UIControl> onClose;

	private bool dismissOnAction = true;

	private bool dismissOnClose = true;

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockPrompt;

	private XUIPurchaseButton buttonPurchase = new XUIPurchaseButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static ModalPurchasePromptDialog FetchDialog()
	{
		ModalPurchasePromptDialog dialog = ModalDialogBase.FindDialogObject<ModalPurchasePromptDialog>("UIRoot:PurchasePrompt");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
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
		uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Prompt");
		// The dialog hides while a shortfall is offered and shows again if that is cancelled.
		buttonPurchase.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Purchase"), OnClickPurchase, OnPurchasePrePrompt, OnPurchasePrePrompt, OnPurchaseCancelled);
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
	}

	public void SetActionHandler(Action<UIControl> handler = null, bool dismissDialog = true)
	{
		onAction = handler;
		dismissOnAction = dismissDialog;
	}

	public void SetCloseHandler(Action<UIControl> handler = null, bool dismissDialog = true)
	{
		onClose = handler;
		dismissOnClose = dismissDialog;
	}

	/// <summary>
	/// commodity is the price, "commodityX:amount".
	/// </summary>
	public void InvokeDialogForCommodity(string title, string prompt, string commodity, string buttonText)
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		uiTextBlockTitle.Text = title ?? string.Empty;
		uiTextBlockPrompt.Text = prompt ?? string.Empty;
		if (!buttonPurchase.PopulateForCommodity(commodity, buttonText))
		{
			buttonPurchase.PopulateForText(buttonText, null);
		}
		buttonPurchase.EnableButton(true);
		buttonPurchase.AddButtonHandlers();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void DismissDialog()
	{
		buttonPurchase.RemoveButtonHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void OnPurchasePrePrompt(UIControl uiControl)
	{
		gameObject.SetActive(false);
	}

	private void OnPurchaseCancelled(UIControl uiControl)
	{
		gameObject.SetActive(true);
	}

	private void OnClickPurchase(UIControl uiControl)
	{
		gameObject.SetActive(true);
		if (dismissOnAction)
		{
			DismissDialog();
		}
		if (onAction != null)
		{
			onAction(uiControl);
		}
	}

	private void OnClickClose(UIControl uiControl)
	{
		if (dismissOnClose)
		{
			DismissDialog();
		}
		if (onClose != null)
		{
			onClose(uiControl);
		}
	}

	public override void OnAndroidBackButton()
	{
		OnClickClose(buttonClose.GetUIButton());
	}
}
