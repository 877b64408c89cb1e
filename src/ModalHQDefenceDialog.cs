using System.Collections;
using UnityEngine;

/// <summary>
/// The HQ's defences: one slot per turret slot the player's turret count attribute gives, and the
/// turret types the HQ takes. Choosing a type for the selected slot asks for confirmation (with
/// its price), then buys it and attaches it to the HQ, and the dialog shows the result.
/// </summary>
public sealed class ModalHQDefenceDialog : ModalBuildingDefenceDialogBase
{
	private static readonly Vector3 confirmIconOffset = new Vector3(0f, -30f, 0f);

	private static readonly float confirmIconScale = 25f;

	private MetaID hqCardID;

	public static void InvokeAsync()
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI());
	}

	private static IEnumerator InvokeAsyncI()
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		MetaCard[] buildingCards = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
		int hqIndex = (buildingCards != null) ? System.Array.FindIndex(buildingCards, x => x.FID.StartsWith("buildingHQ_")) : -1;
		ModalHQDefenceDialog dialog = ModalDialogBase.FindDialogObject<ModalHQDefenceDialog>("UIRoot:HQDefenceDialog");
		if (hqIndex >= 0 && dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(buildingCards[hqIndex].IID);
		}
	}

	/// <summary>
	/// The HQ has as many slots as the player's turret count attribute gives.
	/// </summary>
	protected override int DialogPanelCount(MetaCard card)
	{
		IslandCards islandCards = MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards();
		return (islandCards != null) ? islandCards.CountAvailableHQTurretSlots() : base.DialogPanelCount(card);
	}

	protected override void Populate(MetaID cardID)
	{
		hqCardID = cardID;
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardID);
		if (card == null)
		{
			return;
		}
		PopulateDialogPanels(card);
		PopulateConsumablePanels(card);
	}

	public override void OnPanelClick(UIHQDefencePanel panel)
	{
		base.OnPanelClick(panel);
		if (!consumablePanelMap.ContainsKey(panel) || selectedDialogPanel == null)
		{
			return;
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		int slot = dialogPanels.IndexOf(selectedDialogPanel);
		string fid = consumablePanelMap[panel];
		UIDefenceConfirmDialog.Show(fid, panel.Locked(), confirmIconOffset, consumablePanelRotation, confirmIconScale, delegate(bool confirmed)
		{
			if (confirmed)
			{
				EquipSlot(slot, fid);
			}
		});
	}

	private void EquipSlot(int slot, string fid)
	{
		AssignAttributeToSlot(slot, fid);
		UIHelper.ShowServerWaitDialog();
		CommitToProfile(hqCardID, true, delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
			// The slots are shown again from the card, with or without the change.
			if (IsDialogShown())
			{
				Populate(hqCardID);
				uiDialogRoot.ForceUpdate();
			}
		});
	}
}
