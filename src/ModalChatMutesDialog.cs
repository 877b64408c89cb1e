/*
 * Lists the players muted in the global chat message pool and lets the player unmute them one at a
 * time. FetchDialog finds the dialog object and sets its camera, returning null if either step
 * fails; the caller then runs InvokeDialog, which binds the named elements once and rebuilds the
 * rows. Each row keeps its muted profile ID for its unmute click, which removes the mute from the
 * pool and destroys that row. The stored onClose runs from OnShutDown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the players muted in chat, one row each (from the chat mute item prefab) with an unmute
/// button. onClose runs when the dialog closes, so the options screen can refresh.
/// </summary>
public sealed class ModalChatMutesDialog : ModalDialogBase
{
	private sealed class MuteRow
	{
		/// <summary>
		/// Key of the mute entry, passed to Unmute when this row's button is clicked.
		/// </summary>
		public MetaID profileID;

		public UIElement uiElement;

		public XUIButton buttonUnmute = new XUIButton();
	}

	private UIStackPanel uiStackPanelMutes;

	private XUIButton buttonClose = new XUIButton();

	private List<MuteRow> rows = new List<MuteRow>();

	private Action onClose;

	private bool bound;

	public static ModalChatMutesDialog FetchDialog()
	{
		ModalChatMutesDialog dialog = ModalDialogBase.FindDialogObject<ModalChatMutesDialog>("UIRoot:ChatMutesDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return dialog;
		}
		return null;
	}

	public void InvokeDialog(Action onClose)
	{
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			uiStackPanelMutes = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Mutes");
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		PopulateRows();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void PopulateRows()
	{
		ClearRows();
		// Without the prefab, no rows are built, but the dialog is still shown.
		GameObject prefab = MonoSingleton<MenuController>.Instance.uiPrefabs.prafabChatMuteItem;
		if (prefab == null)
		{
			return;
		}
		// Each entry pairs a profile ID with the name shown in its row.
		foreach (KeyValuePair<MetaID, string> mute in MonoSingletonAuto<ChatGlobalMessagePool>.Instance.GetMutes())
		{
			GameObject goRow = UnityEngine.Object.Instantiate(prefab);
			MuteRow row = new MuteRow();
			row.profileID = mute.Key;
			row.uiElement = goRow.GetComponent<UIElement>();
			uiStackPanelMutes.AddChild(row.uiElement);
			Helper.SetLayer(goRow, gameObject.layer, true);
			goRow.transform.localScale = Vector3.one;
			Helper.FindInChildren<UISystemText>(goRow, "SystemText: Name").Text = mute.Value;
			// The delegate captures this row, so each button unmutes its own profile.
			row.buttonUnmute.Bind(Helper.FindInChildren<UIButton>(goRow, "Button: Unmute"), delegate(UIControl uiControl)
			{
				OnClickUnmute(row);
			});
			row.buttonUnmute.InstallEventHandlers();
			rows.Add(row);
		}
	}

	private void ClearRows()
	{
		foreach (MuteRow row in rows)
		{
			row.buttonUnmute.RemoveEventHandlers();
			uiStackPanelMutes.DestroyChild(row.uiElement);
		}
		rows.Clear();
	}

	/// <summary>
	/// The last unmute closes the dialog, as there is nothing left to manage.
	/// </summary>
	private void OnClickUnmute(MuteRow row)
	{
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		MonoSingletonAuto<ChatGlobalMessagePool>.Instance.Unmute(row.profileID);
		// Only this row is removed, and the other rows keep their bound handlers instead of being
		// rebuilt from the pool.
		row.buttonUnmute.RemoveEventHandlers();
		uiStackPanelMutes.DestroyChild(row.uiElement);
		rows.Remove(row);
		if (rows.Count == 0)
		{
			DismissDialog();
		}
		else
		{
			// Refreshes the dialog root after a row has been destroyed.
			uiDialogRoot.ForceUpdate();
		}
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		ClearRows();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		// The handler is cleared before it is called, so a handler that reopens the dialog keeps
		// its new onClose.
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
