/*
 * A coroutine entry loads the Dialogs scene group if needed, then the dialog stores the caller's
 * arguments, looks its elements up once and builds the list. Populate walks the groups dictionary.
 * Each group with troops gets a heading panel when it has a title key, and each troop whose
 * definition exists gets a troop-card panel, recorded in entries. Clear destroys every panel built
 * and removes its handlers; it runs before each rebuild and on dismissal. While the dialog is
 * shown, Update keeps the upgrade timers current, and the info dialog's close callback rebuilds
 * the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The research list of a troop building (boot camp or war factory): its troops, grouped by the
/// caller's ID prefixes under their group names, each as a troop card with its level, or locked,
/// and the time left of a running upgrade. Tapping a troop opens its info dialog with the caller's
/// stat rows; the list refreshes when that closes, and onClose runs when this one closes.
/// </summary>
public sealed class ModalTroopUpgradeDialog : ModalDialogBase
{
	/// <summary>
	/// One built troop card: its panel, its tap button, the optional time text, the owned card
	/// (null when not owned) and the definition being shown.
	/// </summary>
	private sealed class TroopEntry
	{
		public UIElement uiElement;

		public XUIButton button = new XUIButton();

		public UITextBlock uiTextBlockTime;

		public MetaCard card;

		public AttributeCardDefinition cardDef;
	}

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockPrompt;

	private UIStackPanel uiStackPanelTroops;

	private XUIButton buttonClose = new XUIButton();

	/// <summary>
	/// These are the panels Populate builds, and Clear destroys exactly these, so every panel added
	/// to the stack must be recorded in one of the two lists.
	/// </summary>
	private List<TroopEntry> entries = new List<TroopEntry>();

	private List<UIElement> groupHeadings = new List<UIElement>();

	private string unlockBuildingFIDPrefix;

	private string[] troopList;

	/// <summary>
	/// Passed through unchanged to the info dialog.
	/// </summary>
	private string[] statFilter;

	/// <summary>
	/// Maps an ID prefix to a group title text key. Troops that match no non-empty prefix are
	/// listed only if the dictionary has an empty key, and an empty title gives no heading.
	/// </summary>
	private Dictionary<string, string> groups;

	private bool showAttackTypes;

	private Action onClose;

	private bool bound;

	public static void InvokeAsync(string titleKey, string promptKey, string unlockBuildingFIDPrefix, string[] troopList, string[] statFilter, Dictionary<string, string> groups, bool showAttackTypes, Action onClose)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(titleKey, promptKey, unlockBuildingFIDPrefix, troopList, statFilter, groups, showAttackTypes, onClose));
	}

	private static IEnumerator InvokeAsyncI(string titleKey, string promptKey, string unlockBuildingFIDPrefix, string[] troopList, string[] statFilter, Dictionary<string, string> groups, bool showAttackTypes, Action onClose)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalTroopUpgradeDialog dialog = ModalDialogBase.FindDialogObject<ModalTroopUpgradeDialog>("UIRoot:TroopUpgradeDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(titleKey, promptKey, unlockBuildingFIDPrefix, troopList, statFilter, groups, showAttackTypes, onClose);
		}
	}

	private void InvokeDialog(string titleKey, string promptKey, string unlockBuildingFIDPrefix, string[] troopList, string[] statFilter, Dictionary<string, string> groups, bool showAttackTypes, Action onClose)
	{
		this.unlockBuildingFIDPrefix = unlockBuildingFIDPrefix;
		// Null arguments become empty collections, so Populate and GroupOf need no null checks. An
		// empty groups dictionary leaves the list empty.
		this.troopList = troopList ?? new string[0];
		this.statFilter = statFilter;
		this.groups = groups ?? new Dictionary<string, string>();
		this.showAttackTypes = showAttackTypes;
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
			uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Prompt");
			uiStackPanelTroops = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Troops");
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		uiTextBlockTitle.Text = TextManager.Msg(titleKey);
		uiTextBlockPrompt.Text = TextManager.Msg(promptKey);
		Populate();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	/// <summary>
	/// The group of a troop: the first non-empty prefix its ID starts with, else the empty one.
	/// </summary>
	private string GroupOf(string friendlyID)
	{
		// The first match in enumeration order wins. If one prefix starts with another, an ID
		// matching both goes to whichever the dictionary yields first.
		foreach (KeyValuePair<string, string> group in groups)
		{
			if (!string.IsNullOrEmpty(group.Key) && friendlyID.StartsWith(group.Key))
			{
				return group.Key;
			}
		}
		return string.Empty;
	}

	private void Populate()
	{
		Clear();
		UIPrefabContainer prefabs = MonoSingleton<MenuController>.Instance.uiPrefabs;
		MetaCard[] attributeCards = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
		foreach (KeyValuePair<string, string> group in groups)
		{
			// Every listed ID is regrouped for each group, so GroupOf runs once per troop per
			// group. An ID listed twice gets two cards.
			List<string> troops = new List<string>(Array.FindAll(troopList, x => GroupOf(x) == group.Key));
			if (troops.Count == 0)
			{
				continue;
			}
			// A heading is added only when the group has a title key and the heading prefab
			// exists.
			if (!string.IsNullOrEmpty(group.Value) && prefabs.prefabItemGroupPanel != null)
			{
				UIElement heading = AddPanel(prefabs.prefabItemGroupPanel);
				Helper.FindInChildren<UITextBlock>(heading, "TextBlock: Title").Text = TextManager.Msg(group.Value);
				groupHeadings.Add(heading);
			}
			foreach (string troopFID in troops)
			{
				// The player's own card of the troop, if any; otherwise the listed definition, which
				// the info dialog shows as locked.
				string troopKey = troopFID.Split('_')[0];
				// Matching only the part before the first '_' finds the owned card at whatever
				// level its FID carries. For example, "rifle_3" matches a listed "rifle_1".
				int ownIndex = Array.FindIndex(attributeCards, x => x.FID.Split('_')[0] == troopKey);
				MetaCard card = (ownIndex >= 0) ? attributeCards[ownIndex] : null;
				// An owned card's own FID selects the definition for its current level; otherwise
				// the listed ID's definition is used.
				AttributeCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>((card != null) ? card.FID : troopFID);
				// A troop with no definition, or with no card prefab, gets no panel.
				if (cardDef == null || prefabs.prefabTroopCard == null)
				{
					continue;
				}
				TroopEntry entry = new TroopEntry();
				entry.card = card;
				entry.cardDef = cardDef;
				entry.uiElement = AddPanel(prefabs.prefabTroopCard);
				Helper.FindInChildren<UITextBlock>(entry.uiElement, "TextBlock: Name").Text = TextManager.Msg("CTITLE_" + troopKey);
				// A level is shown only for an owned troop whose definition level is above zero;
				// anything else reads as locked.
				Helper.FindInChildren<UITextBlock>(entry.uiElement, "TextBlock: Level").Text = (card != null && cardDef.level > 0) ? MenuMode_Helpers.FormatNumber(cardDef.level) : TextManager.Msg("TROOPS_Upgrade_Locked");
				entry.uiTextBlockTime = Helper.FindInChildren<UITextBlock>(entry.uiElement, "TextBlock: Time");
				// The panel itself may carry the button; otherwise its child named "Button" is
				// used. The lambda captures this iteration's entry.
				entry.button.Bind(entry.uiElement.GetComponent<UIButton>() ?? Helper.FindInChildren<UIButton>(entry.uiElement, "Button"), delegate(UIControl uiControl)
				{
					OnClickTroop(entry);
				});
				entry.button.InstallEventHandlers();
				entries.Add(entry);
			}
		}
		// The timers are filled right away, so a new list doesn't wait for the next frame.
		UpdateTimes();
	}

	private UIElement AddPanel(GameObject prefab)
	{
		// New panels go to the end of the stack, so headings and cards appear in the order they
		// are added. Each one is moved to the dialog's layer and has its scale reset to one.
		GameObject goPanel = UnityEngine.Object.Instantiate(prefab);
		UIElement element = goPanel.GetComponent<UIElement>();
		uiStackPanelTroops.AddChild(element);
		Helper.SetLayer(goPanel, gameObject.layer, true);
		goPanel.transform.localScale = Vector3.one;
		return element;
	}

	private void Clear()
	{
		foreach (TroopEntry entry in entries)
		{
			// Handlers are removed before the panel is destroyed.
			entry.button.RemoveEventHandlers();
			uiStackPanelTroops.DestroyChild(entry.uiElement);
		}
		entries.Clear();
		foreach (UIElement heading in groupHeadings)
		{
			uiStackPanelTroops.DestroyChild(heading);
		}
		groupHeadings.Clear();
	}

	/// <summary>
	/// A troop being upgraded shows the time left; others show nothing.
	/// </summary>
	private void UpdateTimes()
	{
		foreach (TroopEntry entry in entries)
		{
			if (entry.uiTextBlockTime == null)
			{
				continue;
			}
			ServerTime endTime = (entry.card != null) ? entry.card.LevelUpTime : null;
			// A timer shows only when the owned card has a valid LevelUpTime still in the future.
			// An unowned troop never shows one.
			bool upgrading = endTime != null && endTime.IsValid() && endTime.IsInTheFuture();
			entry.uiTextBlockTime.Visibility = upgrading ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
			if (upgrading)
			{
				entry.uiTextBlockTime.Text = MenuMode_Helpers.FormatTimeShort(endTime.AbsSpanFromServer());
			}
		}
	}

	private void Update()
	{
		if (IsDialogShown())
		{
			UpdateTimes();
		}
	}

	private void OnClickTroop(TroopEntry entry)
	{
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		ModalTroopInfoDialog.Payload payload = new ModalTroopInfoDialog.Payload();
		payload.card = entry.card;
		payload.cardDef = entry.cardDef;
		// The info dialog gets the whole troop list, not just the tapped troop.
		payload.cardFilter = troopList;
		payload.statFilter = statFilter;
		payload.unlockBuildingFIDPrefix = unlockBuildingFIDPrefix;
		payload.showAttackTypes = showAttackTypes;
		ModalUpgradeDialogBase.InvokeAsync<ModalTroopInfoDialog>("UIRoot:TroopInfoDialog", payload, delegate
		{
			// The list is rebuilt only if this dialog is still open when the info dialog closes,
			// so changes to the player's cards show up.
			if (IsDialogShown())
			{
				Populate();
				uiDialogRoot.ForceUpdate();
			}
		});
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		// The panels are destroyed on dismissal, so the next open builds them again.
		Clear();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		// onClose is cleared before it runs, so a repeated shutdown doesn't call it a second time.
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
