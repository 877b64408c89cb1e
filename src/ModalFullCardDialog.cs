using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows one card full screen (its model or character, stats and rank) on the given layer, with a
/// "new card" banner when asked, until it is tapped or the back button is pressed; onClose runs
/// then.
/// </summary>
public sealed class ModalFullCardDialog : ModalDialogBase
{
	private XUIFullScreenCard fullScreenCard = new XUIFullScreenCard();

	private XUIButton buttonClose = new XUIButton();

	private UIElement uiElementNewBanner;

	private Action onClose;

	private bool bound;

	public static void InvokeAsync(MetaCard card, Action onClose, bool isNewCard, Layers layer)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(card, onClose, isNewCard, layer));
	}

	/// <summary>
	/// onClose runs at once when there is no card or no dialog to show it in.
	/// </summary>
	private static IEnumerator InvokeAsyncI(MetaCard card, Action onClose, bool isNewCard, Layers layer)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalFullCardDialog dialog = (card != null) ? ModalDialogBase.FindDialogObject<ModalFullCardDialog>("UIRoot:FullCardDialog") : null;
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(card, onClose, isNewCard, layer);
		}
		else if (onClose != null)
		{
			onClose();
		}
	}

	private void InvokeDialog(MetaCard card, Action onClose, bool isNewCard, Layers layer)
	{
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			fullScreenCard.Bind(gameObject);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
			uiElementNewBanner = Helper.FindInChildren<UIElement>(gameObject, "Grid: NewCard");
		}
		// Default keeps the dialog's own layer.
		if (layer != Layers.Default)
		{
			Helper.SetLayer(gameObject, (int)layer, true);
		}
		if (uiElementNewBanner != null)
		{
			uiElementNewBanner.Visibility = isNewCard ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		}
		fullScreenCard.CleanUp();
		fullScreenCard.Populate(card);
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
		buttonClose.RemoveEventHandlers();
		fullScreenCard.CleanUp();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		Action close = onClose;
		onClose = null;
		if (close != null)
		{
			close();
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
