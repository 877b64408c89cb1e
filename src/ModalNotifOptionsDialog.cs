/*
 * Builds the toggle list each time the dialog opens: InvokeDialog snapshots the profile mask, maps
 * each filled slot to its notification bit in toggleBits, and collapses the unused slots. Clicks
 * flip bits in a working copy, notifFlags. The close button compares that copy with the snapshot
 * to decide whether a server request is needed before the dialog is dismissed. The caller's
 * onClose runs from OnShutDown, not from the close path, and Bind must run before any slot or
 * button is touched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches the push notifications on and off: one toggle per notification the server enables
/// (serverNotifsEnabled), in the meta constants' order, labelled with their text. A set bit in the
/// profile's PushNotifs switches that notification off. Closing sends a changed mask to the server,
/// then runs onClose.
/// </summary>
public sealed class ModalNotifOptionsDialog : ModalDialogBase
{
	/// <summary>
	/// Upper bound on slots: buttons are looked up as "Button: Notif_0" to "Button: Notif_11", so
	/// at most twelve notifications can be shown.
	/// </summary>
	private static readonly int maxToggles = 12;

	private XUIButton[] buttonToggles = new XUIButton[maxToggles];

	/// <summary>
	/// Maps a slot index to its notification bit; only the entries InvokeDialog filled on this
	/// opening are valid.
	/// </summary>
	private int[] toggleBits = new int[maxToggles];

	private XUIButton buttonClose = new XUIButton();

	private int notifFlags;

	private int originalFlags;

	private Action onClose;

	private bool bound;

	public static ModalNotifOptionsDialog FetchDialog()
	{
		ModalNotifOptionsDialog dialog = ModalDialogBase.FindDialogObject<ModalNotifOptionsDialog>("UIRoot:NotifOptionsDialog");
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
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		for (int i = 0; i < maxToggles; i++)
		{
			UIButton uiButton = Helper.FindInChildren<UIButton>(gameObject, "Button: Notif_" + i.ToString());
			if (uiButton != null)
			{
				buttonToggles[i] = new XUIButton();
				buttonToggles[i].Bind(uiButton, OnClickToggle);
				// The slot index is stored on the button so OnClickToggle can find that slot's
				// bit.
				uiButton.UserData = i;
			}
		}
	}

	public void InvokeDialog(Action onClose)
	{
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		originalFlags = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs;
		notifFlags = originalFlags;
		MetaConsts consts = MetaConstsManager.metaConsts;
		int slot = 0;
		if (consts.serverNotifsUIOrder != null)
		{
			foreach (int bit in consts.serverNotifsUIOrder)
			{
				int bitMask = 1 << bit;
				// Slots fill only with enabled bits, in UI order: with order [3,0,5] and enabled
				// mask 9 (bits 0 and 3), bit 3 takes slot 0, bit 0 takes slot 1, and bit 5 is
				// skipped.
				if (slot >= maxToggles || buttonToggles[slot] == null || (consts.serverNotifsEnabled & bitMask) == 0)
				{
					continue;
				}
				toggleBits[slot] = bit;
				string textKey = (consts.serverNotifsText != null && bit < consts.serverNotifsText.Length) ? consts.serverNotifsText[bit] : string.Empty;
				buttonToggles[slot].SetText(TextManager.Msg(textKey));
				buttonToggles[slot].SetVisibility(UIElement.VisibilityType.Visible);
				buttonToggles[slot].InstallEventHandlers();
				slot++;
			}
		}
		for (int i = slot; i < maxToggles; i++)
		{
			if (buttonToggles[i] != null)
			{
				buttonToggles[i].RemoveEventHandlers();
				buttonToggles[i].SetVisibility(UIElement.VisibilityType.Collapsed);
			}
		}
		RefreshToggles(slot);
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	/// <summary>
	/// A toggle shows selected while its notification is on (its bit clear).
	/// </summary>
	private void RefreshToggles(int count)
	{
		for (int i = 0; i < count; i++)
		{
			buttonToggles[i].SelectButton((notifFlags & (1 << toggleBits[i])) == 0);
		}
	}

	private void OnClickToggle(UIControl uiControl)
	{
		int slot = ((UIButton)uiControl).UserData;
		// XOR flips only this bit: flags 0 with bit 3 becomes 8, which switches that notification
		// off and deselects its toggle.
		notifFlags ^= 1 << toggleBits[slot];
		buttonToggles[slot].SelectButton((notifFlags & (1 << toggleBits[slot])) == 0);
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		foreach (XUIButton button in buttonToggles)
		{
			if (button != null)
			{
				button.RemoveEventHandlers();
			}
		}
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	/// <summary>
	/// An unchanged mask closes at once; a changed one is sent first.
	/// </summary>
	private void OnClickClose(UIControl uiControl)
	{
		if (notifFlags == originalFlags)
		{
			DismissDialog();
			return;
		}
		UIHelper.ShowServerWaitDialog();
		// The dialog closes once the server replies, even on error, after the error has been
		// handled.
		MonoSingletonAuto<ProfileManager>.Instance.RequestRegisterNotifications(notifFlags, delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
			DismissDialog();
		});
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		// The handler is taken and cleared before the call, so it runs at most once per opening.
		Action close = onClose;
		onClose = null;
		if (close != null)
		{
			close();
		}
	}

	public override void OnAndroidBackButton()
	{
		OnClickClose(null);
	}
}
