/*
 * Shows a modal dialog for choosing, equipping or reloading the consumable a building's defence
 * uses, and for buying it. InvokeAsync loads the "Dialogs" scene group if needed, fetches the
 * dialog object and passes the card ID to InvokeDialog. Populate reads the card, fills the panels,
 * records the reload flags and the building card ID, and selects a consumable panel. Selecting a
 * consumable shows its stats and sets the purchase button to Equip, Reload or disabled. A purchase
 * commits to the profile, rebuilds the building on its grid cell and closes the dialog.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Dialog to show Building defences
/// This can also be used construct or upgrade
/// a building
/// </summary>
public class ModalBuildingDefenceDialog : ModalBuildingDefenceDialogBase
{
	public UITextBlock textBlockDescription;
	public UITextBlock textBlockAlert;
	public UITextBlock textBlockTitle;
	public UIBorder upgradeBorder;
	public UIVariableDecorator decoratorATK;
	public UIVariableDecorator decoratorHP;
	public UIGrid ammoGrid;
	public UIGrid atkGrid;
	// für ammo requirement
	public UITextBlock textBlockAmmoAmount;
	public UIImage ammoBarImage;

	/// <summary>
	/// Set at the end of Populate and read by OnClickPurchase to find the card and commit it.
	/// </summary>
	private MetaID buildingCardID;
	private XUIPurchaseButton buttonPurchase = new XUIPurchaseButton();

	/// <summary>
	/// Current selection, used to ignore repeat clicks on the same panel.
	/// </summary>
	private UIHQDefencePanel selectedConsumablePanel;

	/// <summary>
	/// Both reload flags are set in Populate and read whenever a consumable panel is selected.
	/// </summary>
	private bool isReloadType;
	private bool isPartialReloadType;

	void Start()
	{
		base.Start();
	}

	public override void Bind()
	{
		// Handlers added here are removed again in OnClickClose.
		buttonPurchase.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Purchase"), OnClickPurchase, false);
		buttonPurchase.AddButtonHandlers();
		base.Bind();
	}

	protected override void Populate(MetaID cardID)
	{
		IslandCards islandCards = MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards();
		MetaCard card = islandCards.Card(cardID);
		UIGrid gridTurrets = Helper.FindInChildren<UIGrid>(gameObject, "Grid: Turrets");

		BuildingCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
		string titleMsg = "DEFENCES_BuildingTitle";
		string subType = cardDef.buildingSubType;

		isReloadType = card.BuildingIsReloadType();
		isPartialReloadType = card.BuildingIsPartialReloadType();

		PopulateDialogPanels(card);
		int consumablesAdded = PopulateConsumablePanels(card);
		// With one consumable or none there is nothing to choose between, so the turret grid is
		// hidden.
		if(consumablesAdded <= 1)
			gridTurrets.gameObject.SetActive(false);
		else
			gridTurrets.gameObject.SetActive(true);

		// Must be set before any OnClickConsumablePanel call, because that method uses this
		// panel's slot and assigns to it.
		selectedDialogPanel = dialogPanels[0];

		// Selects the panel matching the first assigned FID; if none matches, no panel is
		// selected. Otherwise the first panel is used, so at least one consumable panel is
		// expected.
		if(card.AssignedFIDs != null)
		{
			foreach(UIHQDefencePanel pnl in consumablePanels)
			{
				if(pnl.AttributeFID() == card.AssignedFIDs[0])
				{
					OnClickConsumablePanel(pnl);
				}
			}
		}
		else
		{
			OnClickConsumablePanel(consumablePanels[0]);
		}

		ammoGrid.Visibility = isReloadType ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		atkGrid.Visibility = !isReloadType ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;

		// Converts a 0–100 percentage to a bar fill, for example 40 becomes 0.4.
		float fillAmount = card.AssignedAmmo();
		if(fillAmount > 0)
		{
			fillAmount /= 100.0f;
		}

		ammoBarImage.FillAmount = fillAmount;
		textBlockAmmoAmount.Text = TextManager.Msg("DEFENCES_Ammo")+" : "+card.AssignedAmmo()+"%";
		if(isReloadType)
		{
			titleMsg = "DEFENCES_BuildingTitleReload";
		}
		textBlockTitle.Text = TextManager.Msg(titleMsg);
		buildingCardID = cardID;
	}

	protected override void OnClickClose(UIControl uiControl)
	{
		DismissDialogI();
		buttonPurchase.GetButton().RestoreToOriginal();
		buttonPurchase.RemoveButtonHandlers();
	}

	public static void InvokeAsync(MetaID cardID)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(cardID));
	}

	static IEnumerator InvokeAsyncI(MetaID cardID)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			// Shows a wait dialog while the scene group loads, then dismisses it.
			UIHelper.ShowServerWaitDialog(1.0f / 15.0f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}

		ModalBuildingDefenceDialog modalDialog = FetchDialog();
		if (modalDialog != null)
			modalDialog.InvokeDialog(cardID);
	}

	public static ModalBuildingDefenceDialog FetchDialog()
	{
		ModalBuildingDefenceDialog modalDialog = ModalDialogBase.FindDialogObject<ModalBuildingDefenceDialog>("UIRoot:BuildingDefenceDialog");
		// Returns null if the object is missing or its camera cannot be set, and the caller then
		// shows nothing.
		if (modalDialog != null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			return modalDialog;
		return null;
	}

	private int GetDialogPanelSlot(UIHQDefencePanel panel)
	{
		return dialogPanels.FindIndex(x => x == panel);
	}

	public override void OnPanelClick(UIHQDefencePanel panel)
	{
		// Ignores clicks on non-consumable panels and on the panel already selected.
		if(consumablePanels.Contains(panel) && selectedConsumablePanel != panel)
		{
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			OnClickConsumablePanel(panel);
		}
	}

	private void OnClickConsumablePanel(UIHQDefencePanel pnl)
	{
		if(consumablePanelMap.ContainsKey(pnl))
		{
			// Slot of the dialog panel chosen in Populate; the profile checks and assignment below
			// are keyed by it.
			int dialogPanelSlot = GetDialogPanelSlot(selectedDialogPanel);
			string fid = consumablePanelMap[pnl];
			bool isLocked = pnl.Locked();
			Vector3 rotation = dialogPanelRotationBD;

			selectedConsumablePanel = pnl;

			selectedDialogPanel.Assign(fid, 25f, dialogPanelOffset, rotation);


			AttributeCardDefinition attrCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid);
			textBlockDescription.Text = attrCardDef.CardDesc();

			int hp = attrCardDef.GetHitPoints();
			float atk = attrCardDef.GetDamagePerSecond();

			string HPString = MenuMode_Helpers.FormatNumber(hp);
			string pdamageString = MenuMode_Helpers.FormatNumber(atk);

			string spriteKey;
			Color tintColour;
			MenuMode_Helpers.GetDamageSpriteAndColour(attrCardDef.GetAttackType(), out spriteKey, out tintColour);
			decoratorATK.Initialise(TextManager.Msg("TROOPS_Info_Stat_Attack"), spriteKey, () => pdamageString);
			decoratorHP.Initialise(TextManager.Msg("TROOPS_Info_Stat_HitPoints"), "Icon_HP", () => HPString);
			decoratorATK.SetDescriptionWidth(150);
			decoratorHP.SetDescriptionWidth(150);
			decoratorATK.Refresh();
			decoratorHP.Refresh();

			if(isLocked == false)
			{
				bool equipped = AssignedToProfile(dialogPanelSlot, fid);
				bool hasAmmo = HasAmmo(dialogPanelSlot);
				float percent = 1.0f;

				// For partial-reload buildings the cost is scaled by the missing ammo fraction and
				// "has ammo" means fully loaded.
				string[] equipCosts = attrCardDef.GetAmmoCosts();
				if(isPartialReloadType)
				{
					hasAmmo = HasFullAmmo(dialogPanelSlot);
					percent = 1.0f - NormalisedAmmo(dialogPanelSlot);
				}

				// The first cost entry is read as "type:value". For example, "X:200" with
				// normalised ammo 0.25 gives percent 0.75 and a cost of "X:150". If parsing fails,
				// amount stays 0.
				string[] parts = equipCosts[0].Split(':');
				string type = parts[0];
				string value = parts[1];
				float amount = 0;
				float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out amount);

				amount *= percent;

				string currencyCost = type+":"+(int)Mathf.Round(amount);

				// The consumable is not equipped, or not loaded enough. It is assigned to the
				// slot, and the button offers Reload if it is already equipped, otherwise Equip.
				if(equipped == false || hasAmmo == false)
				{
					AssignAttributeToSlot(dialogPanelSlot, fid);
					// The last EnableButton call sets the final state, which is enabled here.
					buttonPurchase.EnableButton(false);
					buttonPurchase.EnableButton(true);
					upgradeBorder.Visibility = UIElement.VisibilityType.Collapsed;
					if(equipped == true &&  hasAmmo == false)
					{
						buttonPurchase.PopulateForCommodity(currencyCost, TextManager.Msg("DEFENCES_Reload"));
					}
					else
					{
						buttonPurchase.PopulateForCommodity(currencyCost, TextManager.Msg("DEFENCES_Equip"));
					}
				}
				else
				{
					// Already equipped and loaded: the cost is shown, but the button ends up
					// disabled and an alert explains why.
					string alreadyEquippedKey = "DEFENCES_AlreadyEquipped";
					string equipReloadKey = "DEFENCES_Equip";
					if(isPartialReloadType)
					{
						alreadyEquippedKey = "DEFENCES_FullyLoaded";
						equipReloadKey = "DEFENCES_Reload";
					}

					buttonPurchase.PopulateForCommodity(currencyCost, TextManager.Msg(equipReloadKey));
					textBlockAlert.Text = TextManager.Msg(alreadyEquippedKey);
					upgradeBorder.Visibility = UIElement.VisibilityType.Visible;
					buttonPurchase.EnableButton(true);
					buttonPurchase.EnableButton(false);
				}
			}
			else
			{
				// Locked consumables show the unscaled first cost, an upgrade alert and a disabled
				// button.
				buttonPurchase.PopulateForCommodity(attrCardDef.GetAmmoCosts()[0], TextManager.Msg("DEFENCES_Equip"));
				textBlockAlert.Text = attrCardDef.UpgradeAlertText("buildingWarFactory_", true);
				buttonPurchase.EnableButton(true);
				buttonPurchase.EnableButton(false);
				upgradeBorder.Visibility = UIElement.VisibilityType.Visible;
			}
		}
	}
	private void OnClickPurchase(UIControl ctrl)
	{
		// The card is fetched before committing so the callback can find the building's grid cell.
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(buildingCardID);

		UIHelper.ShowServerWaitDialog();
		// In the callback, err true means the server call failed. The dialog is closed either way,
		// after the building is rebuilt and the wait dialog is removed.
		CommitToProfile(buildingCardID, true, err =>
		{
			IslandCards cardCollection = MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards();
			GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(card);

			if(gridCell != null)
			{
				// recreate the building with the updated values
				//cells not stored in card so we have to search for them
				MonoSingleton<MenuController>.Instance.StartCoroutine(gridCell.CreateBuilding_Async(cardCollection));
			}
			UIHelper.DismissServerWaitDialog();
			if(err == true)
				ServerErrorHandler.ProcessServerError();
			DismissDialogI();
			return;
		});
	}
}
