/*
 * Shows what is missing as formatted lines and a purchase button priced in gems, taking either an
 * integer gem cost or a ready price string. Callers set the action and close handlers, each with a
 * dismiss flag, before invoking. The purchase button gets callbacks that deactivate the dialog
 * object and reactivate it, and a purchase reactivates it before dismissing. Button handlers are
 * installed per invoke and removed per dismiss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offers to make up missing resources with gems: the list of what is missing and a purchase
/// button with the gem price. The button checks the player has the gems (offering the shop when
/// not) before the action handler runs, which goes on with what needed the resources.
/// </summary>
public sealed class ModalPurchaseResourceDialog : ModalDialogBase
{
	private Action<UIControl> onAction;

	private Action<UIControl> onClose;

	private bool dismissOnAction = true;

	private bool dismissOnClose = true;

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockMissing;

	private XUIPurchaseButton buttonPurchase = new XUIPurchaseButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static ModalPurchaseResourceDialog FetchDialog()
	{
		ModalPurchaseResourceDialog dialog = ModalDialogBase.FindDialogObject<ModalPurchaseResourceDialog>("UIRoot:PurchaseResource");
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
		uiTextBlockMissing = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Missing");
		buttonPurchase.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Purchase"), OnClickPurchase, OnPurchasePrePrompt, OnPurchaseCancelled);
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

	public void InvokeDialog(List<string> missingCommodities, int hardCost)
	{
		// Example: hardCost 40 becomes "commodityGem:40" and goes through the string overload.
		InvokeDialog(missingCommodities, string.Format("commodityGem:{0}", hardCost));
	}

	/// <summary>
	/// missingCommodities are "commodityX:amount" shortfalls, hardCommodity the gem price.
	/// </summary>
	public void InvokeDialog(List<string> missingCommodities, string hardCommodity)
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		List<string> lines = new List<string>();
		// A null list leaves the <VALUE> placeholder replaced by an empty string.
		if (missingCommodities != null)
		{
			foreach (string missing in missingCommodities)
			{
				// Example: "commodityX:1200" becomes a line with the formatted 1200 and the
				// localized name; a missing or unparsable amount shows as 0.
				string[] parts = missing.Split(':');
				int amount = 0;
				if (parts.Length > 1)
				{
					int.TryParse(parts[1], out amount);
				}
				lines.Add(string.Format("{0} {1}", MenuMode_Helpers.FormatNumber(amount), TextManager.Msg(parts[0])));
			}
		}
		uiTextBlockTitle.Text = TextManager.Msg("PURCHASERESOURCE_Title");
		// The lines are joined with newlines into one block that replaces <VALUE>.
		uiTextBlockMissing.Text = TextManager.Msg("PURCHASERESOURCE_Prompt").Replace("<VALUE>", string.Join("\n", lines.ToArray()));
		buttonPurchase.PopulateForCommodity(hardCommodity, TextManager.Msg("PURCHASERESOURCE_ButtonText"));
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
		// The object is reactivated first, in case the pre-prompt callback deactivated it, before
		// dismissing and running the handler.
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
		// Back acts as the close button and hands that button's control to the close handler.
		OnClickClose(buttonClose.GetUIButton());
	}
}
