/*
 * Keeps a last-visit mark in player prefs, holding the tick count of the newest attack seen.
 * promptToVisit compares the profile's battle log against that mark, and each opening moves it
 * forward. InvokeAsync loads the Dialogs scene group if needed before finding the dialog.
 * InvokeDialog rebuilds every row from the profile log each time, clearing the previous rows
 * first. Revenge is checked when a row is built and again on click, since time passes while the
 * dialog is open; a successful request closes the log and hands over to the squad builder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The log of attacks on the player's base: a roundup of how many, then one row per attack with
/// how long ago it was and, while the attack is newer than the meta constants' battle log timeout
/// and not yet avenged, a revenge button that finds that attacker and goes on to the squad
/// builder. promptToVisit is true while the log holds attacks newer than the last visit.
/// </summary>
public sealed class ModalPVPBattleLogDialog : ModalDialogBase
{
	/// <summary>
	/// Player-prefs key whose value is a tick count written as a decimal string.
	/// </summary>
	private static readonly string playerPrefLastVisit = "PVPBattleLog_LastVisit";

	private sealed class LogRow
	{
		public MetaBattleLog entry;

		public UIElement uiElement;

		public XUIButton buttonRevenge = new XUIButton();
	}

	private UIStackPanel uiStackPanelLog;

	private XUIButton buttonClose = new XUIButton();

	private UIElement roundup;

	private List<LogRow> rows = new List<LogRow>();

	private bool bound;

	/// <summary>
	/// Whether an attack arrived since the log was last opened.
	/// </summary>
	public static bool promptToVisit
	{
		get
		{
			if (!MonoSingletonAuto<ProfileManager>.ValidInstance() || MonoSingletonAuto<ProfileManager>.Instance.BattleLog == null)
			{
				return false;
			}
			long lastVisit = LastVisitTicks();
			return MonoSingletonAuto<ProfileManager>.Instance.BattleLog.Exists(x => x.TimeStamp != null && x.TimeStamp.IsValid() && x.TimeStamp.Time().Ticks > lastVisit);
		}
	}

	private static long LastVisitTicks()
	{
		long ticks;
		// A missing or unparsable value reads as 0, so any attack with a valid timestamp counts as
		// new.
		return long.TryParse(PlayerPrefsHelper.ReadString(playerPrefLastVisit, "0"), out ticks) ? ticks : 0L;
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
			// The wait dialog covers the scene load; the dialog object is looked up only after the
			// group is loaded.
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalPVPBattleLogDialog dialog = ModalDialogBase.FindDialogObject<ModalPVPBattleLogDialog>("UIRoot:PVPBattleLogDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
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
			uiStackPanelLog = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Log");
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		ClearRows();
		List<MetaBattleLog> log = new List<MetaBattleLog>();
		if (MonoSingletonAuto<ProfileManager>.Instance.BattleLog != null)
		{
			// Entries without a valid timestamp are dropped, because sorting, the time text and
			// the revenge window all read it.
			log.AddRange(MonoSingletonAuto<ProfileManager>.Instance.BattleLog.FindAll(x => x.TimeStamp != null && x.TimeStamp.IsValid()));
		}
		// Newest first.
		log.Sort((a, b) => b.TimeStamp.Time().CompareTo(a.TimeStamp.Time()));
		UIPrefabContainer prefabs = MonoSingleton<MenuController>.Instance.uiPrefabs;
		if (prefabs.prefabBattleLogRoundupItem != null)
		{
			roundup = AddRow(prefabs.prefabBattleLogRoundupItem);
			// Counts only the kept entries: three valid attacks replace <VALUE> with the formatted
			// 3.
			Helper.FindInChildren<UITextBlock>(roundup, "TextBlock: Count").Text = TextManager.Msg("PVPBATTLELOG_Roundup").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(log.Count));
		}
		if (prefabs.prefabBattleLogItem != null)
		{
			foreach (MetaBattleLog entry in log)
			{
				LogRow row = new LogRow();
				row.entry = entry;
				row.uiElement = AddRow(prefabs.prefabBattleLogItem);
				PopulateRow(row);
				rows.Add(row);
			}
		}
		// Opening the log counts as a visit.
		long newest = (log.Count > 0) ? log[0].TimeStamp.Time().Ticks : 0L;
		// The mark is written only when newer, so it never moves back; with an empty log, newest
		// is 0 and nothing is written.
		if (newest > LastVisitTicks())
		{
			PlayerPrefsHelper.WriteString(playerPrefLastVisit, newest.ToString());
		}
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private UIElement AddRow(GameObject prefab)
	{
		GameObject goRow = UnityEngine.Object.Instantiate(prefab);
		UIElement element = goRow.GetComponent<UIElement>();
		uiStackPanelLog.AddChild(element);
		// Rows take the dialog's layer so its camera draws them, and their scale is reset to one
		// after instantiation.
		Helper.SetLayer(goRow, gameObject.layer, true);
		goRow.transform.localScale = Vector3.one;
		return element;
	}

	private static bool CanRevenge(MetaBattleLog entry)
	{
		// SpanFromServer is the attack's age: with a timeout of 86400, an attack 3600 seconds old
		// can be avenged and one 90000 seconds old cannot.
		return !entry.Revenged && entry.TimeStamp.SpanFromServer().TotalSeconds < MetaConstsManager.metaConsts.pvpBattleLogTimeout;
	}

	private void PopulateRow(LogRow row)
	{
		Helper.FindInChildren<UITextBlock>(row.uiElement, "TextBlock: Time").Text = MenuMode_Helpers.FormatTimeAgo(row.entry.TimeStamp.SpanFromServer());
		row.buttonRevenge.Bind(Helper.FindInChildren<UIButton>(row.uiElement, "Button: Revenge"), delegate(UIControl uiControl)
		{
			OnClickRevenge(row);
		});
		bool canRevenge = CanRevenge(row.entry);
		// Hidden rather than Collapsed, so rows keep the same layout; handlers are installed only
		// on visible buttons.
		row.buttonRevenge.SetVisibility(canRevenge ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden);
		if (canRevenge)
		{
			row.buttonRevenge.InstallEventHandlers();
		}
	}

	private void ClearRows()
	{
		foreach (LogRow row in rows)
		{
			row.buttonRevenge.RemoveEventHandlers();
			// Each row's handler comes off before its element is destroyed, and the list is
			// emptied for the next opening.
			uiStackPanelLog.DestroyChild(row.uiElement);
		}
		rows.Clear();
		if (roundup != null)
		{
			uiStackPanelLog.DestroyChild(roundup);
			roundup = null;
		}
	}

	/// <summary>
	/// The attacker becomes the session's enemy, so the squad builder goes on against them.
	/// </summary>
	private void OnClickRevenge(LogRow row)
	{
		// Checked again because the window may have closed while the log was open.
		if (!CanRevenge(row.entry))
		{
			return;
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		UIHelper.ShowServerWaitDialog();
		MonoSingletonAuto<ProfileManager>.Instance.RequestPvPRevengeEnemy(row.entry, delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
				// On error the log stays open with its rows.
				return;
			}
			DismissDialog();
			MenuMode_SquadBuilder.TransitionToSquadBuilderOrStart(MetaConstsManager.metaConsts.missionUID_pvpEnemy, true);
		});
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

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}

	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}
}
