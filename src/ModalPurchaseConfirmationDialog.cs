/*
 * Finds the confirmation dialog under the current menu scene, binds its title, prompt and two
 * buttons on first use, fills them from a "commodityX:amount" string and shows it. Callers set the
 * action and close handlers before invoking; each handler and its dismiss flag stay set across
 * showings until set again. Confirm, close and the Android back button all follow one order:
 * dismiss first when the flag asks, then run the handler. Button handlers are installed on each
 * invoke and removed on each dismiss.
 */
using System;
using UnityEngine;

/// <summary>
/// Asks the player to confirm a spend that reaches the meta constants' confirmation threshold:
/// the amount and commodity, a confirm button showing the price and a close button. The price has
/// already been checked, so confirming runs the action handler at once.
/// </summary>
public sealed class ModalPurchaseConfirmationDialog : ModalDialogBase
{
	private Action<UIControl> onAction;

	private Action<UIControl> onClose;

	/// <summary>
	/// When false, confirming leaves the dialog up and its handlers attached, so the action handler
	/// decides when it goes away.
	/// </summary>
	private bool dismissOnAction = true;

	private bool dismissOnClose = true;

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockPrompt;

	private XUIPurchaseButton buttonConfirm = new XUIPurchaseButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static ModalPurchaseConfirmationDialog FetchDialog()
	{
		ModalPurchaseConfirmationDialog dialog = ModalDialogBase.FindDialogObject<ModalPurchaseConfirmationDialog>("UIRoot:PurchaseConfirmation");
		// Null comes back both when the dialog object is absent and when SetDialogCamera fails for
		// the current menu scene, so callers must check it.
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return dialog;
		}
		return null;
	}

	private void Bind()
	{
		// Child lookups and button binding happen on the first invoke only; later invokes reuse
		// what was found.
		if (bound)
		{
			return;
		}
		bound = true;
		uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
		uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Prompt");
		buttonConfirm.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Confirm"), OnClickConfirm, true);
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
	}

	/// <summary>
	/// Both parameters have defaults, so a bare call clears the handler and restores dismissal.
	/// </summary>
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
	/// commodity is the spend, "commodityX:amount"; the prompt names both.
	/// </summary>
	public void InvokeDialogForCommodity(string commodity)
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		// Example: "commodityGem:250" gives the name "commodityGem" and amount 250; with no colon
		// or an unparsable number the amount stays 0.
		string[] parts = commodity.Split(':');
		int amount = 0;
		if (parts.Length > 1)
		{
			int.TryParse(parts[1], out amount);
		}
		uiTextBlockTitle.Text = TextManager.Msg("PURCHASECONFIRMATION_Title");
		// The localized prompt's <VALUE> and <COMMODITY> placeholders take the formatted amount
		// and the localized commodity name.
		uiTextBlockPrompt.Text = TextManager.Msg("PURCHASECONFIRMATION_Prompt").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(amount)).Replace("<COMMODITY>", TextManager.Msg(parts[0]));
		buttonConfirm.PopulateForCommodity(commodity, TextManager.Msg("PURCHASECONFIRMATION_ButtonText"));
		buttonConfirm.AddButtonHandlers();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void DismissDialog()
	{
		buttonConfirm.RemoveButtonHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void OnClickConfirm(UIControl uiControl)
	{
		// Dismissal comes before the handler, so a handler that opens another dialog does so after
		// this one has unhooked its buttons.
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
		// Back acts as the close button and hands that button's control to the close handler.
		OnClickClose(buttonClose.GetUIButton());
	}
}
