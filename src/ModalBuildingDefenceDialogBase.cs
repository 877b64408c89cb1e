using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the defence dialogs of a building (its turret or ammunition type) and of the HQ (its
/// turret slots). The dialog panels show the building's attribute slots, the consumable panels the
/// attribute types it can take, locked when the player hasn't researched them yet. A choice is
/// held in a working copy of the slots until CommitToProfile buys and attaches it.
/// </summary>
public abstract class ModalBuildingDefenceDialogBase : ModalDialogBase
{
	/// <summary>
	/// Friendly ID prefix of the attribute whose level counts the HQ's turret slots.
	/// </summary>
	public static readonly string attributeTurretCount = "attributeTurretCount_";

	/// <summary>
	/// Friendly ID that marks an empty attribute slot.
	/// </summary>
	public static readonly string attributeEmpty = "attributeEmpty";

	private static ModalBuildingDefenceDialogBase activeDialog;

	protected static readonly float consumablePanelScale = 18f;

	protected Vector3 dialogPanelOffset = new Vector3(0f, -30f, 0f);

	protected Vector3 dialogPanelRotationBD = new Vector3(0f, 150f, 0f);

	protected Vector3 consumablePanelOffset = new Vector3(0f, -20f, 0f);

	protected Vector3 consumablePanelRotation = new Vector3(0f, 150f, 0f);

	protected List<UIHQDefencePanel> dialogPanels = new List<UIHQDefencePanel>();

	protected List<UIHQDefencePanel> consumablePanels = new List<UIHQDefencePanel>();

	protected Dictionary<UIHQDefencePanel, string> consumablePanelMap = new Dictionary<UIHQDefencePanel, string>();

	protected UIHQDefencePanel selectedDialogPanel;

	private XUIButton buttonClose = new XUIButton();

	private UIStackPanel uiStackPanelSlots;

	private UIStackPanel uiStackPanelConsumables;

	private MetaID cardID;

	private List<string> workingFIDs = new List<string>();

	/// <summary>
	/// The defence dialog being shown, to which the panels report their clicks.
	/// </summary>
	public static ModalBuildingDefenceDialogBase ActiveDialog()
	{
		return activeDialog;
	}

	public virtual void Bind()
	{
		buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		buttonClose.InstallEventHandlers();
		uiStackPanelSlots = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Slots");
		uiStackPanelConsumables = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Turrets");
	}

	public void InvokeDialog(MetaID cardID)
	{
		activeDialog = this;
		this.cardID = cardID;
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		ShowDialog(true, true, true);
		Populate(cardID);
		uiDialogRoot.ForceUpdate();
	}

	protected abstract void Populate(MetaID cardID);

	/// <summary>
	/// The number of attribute slots shown for the card; a building has at least one.
	/// </summary>
	protected virtual int DialogPanelCount(MetaCard card)
	{
		return (card.AssignedFIDs != null) ? Mathf.Max(1, card.AssignedFIDs.Length) : 1;
	}

	/// <summary>
	/// One panel per slot, showing what the card has in it; the working copy starts as the card's
	/// own slots, padded with empty ones.
	/// </summary>
	protected void PopulateDialogPanels(MetaCard card)
	{
		ReleasePanels(dialogPanels, uiStackPanelSlots);
		workingFIDs.Clear();
		int count = DialogPanelCount(card);
		for (int i = 0; i < count; i++)
		{
			string fid = (card.AssignedFIDs != null && i < card.AssignedFIDs.Length && !string.IsNullOrEmpty(card.AssignedFIDs[i])) ? card.AssignedFIDs[i] : attributeEmpty;
			workingFIDs.Add(fid);
			UIHQDefencePanel panel = CreatePanel(uiStackPanelSlots);
			if (panel == null)
			{
				continue;
			}
			if (fid != attributeEmpty && MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid) != null)
			{
				panel.Assign(fid, 25f, dialogPanelOffset, dialogPanelRotationBD);
			}
			else
			{
				panel.ShowEmpty();
			}
			dialogPanels.Add(panel);
		}
		selectedDialogPanel = (dialogPanels.Count > 0) ? dialogPanels[0] : null;
		SelectDialogPanel(selectedDialogPanel);
	}

	/// <summary>
	/// One panel per attribute type the building takes, at the highest level the player owns;
	/// a type the player doesn't own shows its first level, locked. Returns the number of panels.
	/// </summary>
	protected int PopulateConsumablePanels(MetaCard card)
	{
		ReleasePanels(consumablePanels, uiStackPanelConsumables);
		consumablePanelMap.Clear();
		BuildingCardDefinition definition = BuildingCardDefinition.Definition(card);
		List<string> validAttributes = (definition != null) ? definition.ValidAttributes() : null;
		if (validAttributes == null)
		{
			return 0;
		}
		List<string> bases = new List<string>();
		Dictionary<string, List<string>> levelsByBase = new Dictionary<string, List<string>>();
		foreach (string fid in validAttributes)
		{
			int underscore = fid.LastIndexOf('_');
			string baseID = (underscore > 0) ? fid.Substring(0, underscore) : fid;
			if (!levelsByBase.ContainsKey(baseID))
			{
				levelsByBase[baseID] = new List<string>();
				bases.Add(baseID);
			}
			levelsByBase[baseID].Add(fid);
		}
		MetaCard[] ownedAttributes = MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
		foreach (string baseID in bases)
		{
			List<string> levels = levelsByBase[baseID];
			string fid = levels[0];
			bool locked = true;
			int ownedLevel = -1;
			foreach (MetaCard owned in ownedAttributes)
			{
				if (owned.FID.StartsWith(baseID + "_") || owned.FID == baseID)
				{
					AttributeCardDefinition ownedDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(owned.FID);
					int level = (ownedDefinition != null) ? ownedDefinition.level : 0;
					if (level > ownedLevel)
					{
						ownedLevel = level;
						locked = false;
						// The owned level is used when the building takes it, else the highest
						// level it takes.
						fid = levels.Contains(owned.FID) ? owned.FID : levels[levels.Count - 1];
					}
				}
			}
			if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid) == null)
			{
				continue;
			}
			UIHQDefencePanel panel = CreatePanel(uiStackPanelConsumables);
			if (panel == null)
			{
				continue;
			}
			panel.Assign(fid, consumablePanelScale, consumablePanelOffset, consumablePanelRotation, false, locked, gameObject.layer);
			consumablePanels.Add(panel);
			consumablePanelMap[panel] = fid;
		}
		return consumablePanels.Count;
	}

	private UIHQDefencePanel CreatePanel(UIStackPanel parent)
	{
		UIPrefabContainer prefabs = MonoSingleton<MenuController>.Instance.uiPrefabs;
		if (prefabs == null || prefabs.prefabHQDefencePanel == null || parent == null)
		{
			return null;
		}
		GameObject goPanel = UnityEngine.Object.Instantiate(prefabs.prefabHQDefencePanel);
		parent.AddChild(goPanel.GetComponent<UIElement>());
		Helper.SetLayer(goPanel, gameObject.layer);
		goPanel.transform.localScale = Vector3.one;
		return goPanel.GetComponent<UIHQDefencePanel>();
	}

	private void ReleasePanels(List<UIHQDefencePanel> panels, UIStackPanel parent)
	{
		foreach (UIHQDefencePanel panel in panels)
		{
			if (panel != null)
			{
				panel.Release();
				parent.DestroyChild(panel.GetComponent<UIElement>());
			}
		}
		panels.Clear();
	}

	protected void SelectDialogPanel(UIHQDefencePanel panel)
	{
		selectedDialogPanel = panel;
		foreach (UIHQDefencePanel dialogPanel in dialogPanels)
		{
			dialogPanel.SetSelected(dialogPanel == panel);
		}
	}

	/// <summary>
	/// A click on a slot selects it; the subclasses handle the consumable panels.
	/// </summary>
	public virtual void OnPanelClick(UIHQDefencePanel panel)
	{
		if (dialogPanels.Contains(panel))
		{
			SelectDialogPanel(panel);
		}
	}

	protected MetaCard DialogCard()
	{
		return MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardID);
	}

	/// <summary>
	/// Whether the card itself (not the working copy) holds fid in the slot.
	/// </summary>
	protected bool AssignedToProfile(int slot, string fid)
	{
		MetaCard card = DialogCard();
		return card != null && card.AssignedFIDs != null && slot >= 0 && slot < card.AssignedFIDs.Length && card.AssignedFIDs[slot] == fid;
	}

	/// <summary>
	/// The card's ammunition in the slot, 0 to 100; a card still on its default attributes is full.
	/// </summary>
	private int SlotAmmo(int slot)
	{
		MetaCard card = DialogCard();
		if (card == null || slot < 0)
		{
			return 0;
		}
		if (card.AssignedAmmos == null)
		{
			return 100;
		}
		return (slot < card.AssignedAmmos.Length) ? card.AssignedAmmos[slot] : 0;
	}

	protected bool HasAmmo(int slot)
	{
		return SlotAmmo(slot) > 0;
	}

	protected bool HasFullAmmo(int slot)
	{
		return SlotAmmo(slot) >= 100;
	}

	protected float NormalisedAmmo(int slot)
	{
		return Mathf.Clamp01(SlotAmmo(slot) / 100f);
	}

	/// <summary>
	/// Puts fid in the slot of the working copy; nothing reaches the profile before CommitToProfile.
	/// </summary>
	protected void AssignAttributeToSlot(int slot, string fid)
	{
		if (slot < 0)
		{
			return;
		}
		while (workingFIDs.Count <= slot)
		{
			workingFIDs.Add(attributeEmpty);
		}
		workingFIDs[slot] = fid;
	}

	/// <summary>
	/// Sends the working copy of the slots to the card. With purchase set, each slot whose attribute
	/// differs from the card's, or whose ammunition isn't full, is bought first (its ammo cost).
	/// onComplete gets whether an error occurred.
	/// </summary>
	protected void CommitToProfile(MetaID buildingCardID, bool purchase, Action<bool> onComplete)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(CommitToProfile_Async(buildingCardID, purchase, new List<string>(workingFIDs), onComplete));
	}

	private IEnumerator CommitToProfile_Async(MetaID buildingCardID, bool purchase, List<string> fids, Action<bool> onComplete)
	{
		bool responseComplete = false;
		bool responseError = false;
		if (purchase)
		{
			for (int slot = 0; slot < fids.Count; slot++)
			{
				string fid = fids[slot];
				if (fid == attributeEmpty || (AssignedToProfile(slot, fid) && HasFullAmmo(slot)))
				{
					continue;
				}
				responseComplete = false;
				responseError = false;
				MonoSingletonAuto<ProfileManager>.Instance.RequestStartBuilding(fid, -1, -1, -1, delegate(bool errorOccurred)
				{
					responseComplete = true;
					responseError = errorOccurred;
				});
				while (!responseComplete)
				{
					yield return null;
				}
				if (responseError)
				{
					if (onComplete != null)
					{
						onComplete(true);
					}
					yield break;
				}
			}
		}
		responseComplete = false;
		responseError = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestAttachConsumable(buildingCardID, fids.ToArray(), delegate(bool errorOccurred)
		{
			responseComplete = true;
			responseError = errorOccurred;
		});
		while (!responseComplete)
		{
			yield return null;
		}
		if (onComplete != null)
		{
			onComplete(responseError);
		}
	}

	protected virtual void OnClickClose(UIControl uiControl)
	{
		DismissDialogI();
	}

	public override void OnAndroidBackButton()
	{
		OnClickClose(buttonClose.GetUIButton());
	}

	protected void DismissDialogI()
	{
		if (!IsDialogShown())
		{
			return;
		}
		buttonClose.RemoveEventHandlers();
		ReleasePanels(dialogPanels, uiStackPanelSlots);
		ReleasePanels(consumablePanels, uiStackPanelConsumables);
		consumablePanelMap.Clear();
		selectedDialogPanel = null;
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		if (activeDialog == this)
		{
			activeDialog = null;
		}
	}
}
