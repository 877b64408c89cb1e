/*
 * Rearms the single building selected in UIContextPanel; only minefields map to a rearm attribute.
 * Awake captures the selected card, binds the buttons, registers an Android back handler and
 * chooses the attribute FID. Update rebuilds the cost text and the purchase button on every frame
 * from the first ammo cost of the attribute's "_1" definition. The dialog hides itself before a
 * purchase prompt and reappears if that prompt is cancelled. On confirm, a coroutine builds the
 * attribute, attaches it to the building and refreshes the building and the context panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class UIRearmDialog : MonoBehaviour
{
	private static GameObject dialog = null;

	private UITextBlock textBlockContent;
	private UITextBlock textBlockAmount;

	private MetaID selectedCardID;
	/// <summary>
	/// Stays empty for any building other than a minefield, and Update then looks up the FID "_1".
	/// </summary>
	private string rearmAttributeFID;

	private XUIButton buttonCancel = new XUIButton();
	private XUIPurchaseButton buttonRearm = new XUIPurchaseButton();

	//-------------------------------------------------------------------------

	public static void Show()
	{
		if (!dialog)
		{
			dialog = Instantiate(MonoSingleton<UIGame>.Instance.prefabDialogRearm);
		}

		if (dialog)
		{
			dialog.SetActive(true);
		}
	}

	public static void Hide()
	{
		if (dialog)
		{
			dialog.SetActive(false);
			Destroy(dialog);
			dialog = null;
		}
	}

	//-------------------------------------------------------------------------

	private void Awake()
	{
		// Read once per instance. Because Hide destroys the dialog and Show creates a new one,
		// each new dialog reads the selection again.
		selectedCardID = MonoSingleton<UIContextPanel>.Instance.SelectedCardID;

		buttonCancel.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Cancel"), OnCancel, XUIButton.StateType.AnimateBorderColours);
		buttonCancel.InstallEventHandlers();

		buttonRearm.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button:Rearm"), OnRearm, OnRearmPrePrompt, OnRearmCancelled, false);
		buttonRearm.AddButtonHandlers();

		UITextBlock uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Title");
		if (uiTextBlockTitle)
		{
			uiTextBlockTitle.Text = "REARM";
		}

		textBlockContent = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Content");
		textBlockAmount = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Amount");

		rearmAttributeFID = string.Empty;

		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(selectedCardID);
		if (card != null)
		{
			BuildingCardDefinition bDef = BuildingCardDefinition.Definition(card);
			
			if (bDef != null)
			{
				switch (bDef.baseID)
				{
					case "buildingMinefield":
						rearmAttributeFID = "attributeMine";
						break;
				}
			}
		}

		// Paired with PopBackButtonDelegate in OnDestroy.
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, false);
	}

	private void Update()
	{
		MetaCard masterCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(selectedCardID);

		string masterFID = rearmAttributeFID + "_1";
		AttributeCardDefinition masterDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(masterFID);

		if (masterCard != null && masterDef != null)
		{
			string rearmCost = string.Empty;
			int rearmCommodityCost_HalfHour = 0;

			string[] rearmCosts = masterDef.GetAmmoCosts();
			if (rearmCosts != null && rearmCosts.Length > 0)
			{
				rearmCost = rearmCosts[0];
				// Cost strings have the form "commodity:amount", and the amount is read from the
				// second part. With no costs or an amount of 0, the button gets "commodityGem:0"
				// and the label reads "Free".
				rearmCommodityCost_HalfHour = int.Parse(rearmCosts[0].Split(':')[1]);
			}

			if (rearmCommodityCost_HalfHour == 0)
			{
				rearmCost = string.Format("commodityGem:{0}", rearmCommodityCost_HalfHour);
			}

			BuildingCardDefinition bDef = BuildingCardDefinition.Definition(masterCard);
			if (textBlockContent)
			{
				textBlockContent.Text = string.Format("Do you want to rearm {0} for", TextManager.Msg(bDef.name));
			}

			if (textBlockAmount)
			{
				if (rearmCommodityCost_HalfHour == 0) textBlockAmount.Text = "Free";
				else textBlockAmount.Text = string.Format("{0:n0}", rearmCommodityCost_HalfHour);
			}

			buttonRearm.PopulateForCommodity(rearmCost, string.Empty);
		}
	}

	//-------------------------------------------------------------------------

	private void OnDestroy()
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);

		buttonCancel.RemoveEventHandlers();
		buttonRearm.RemoveButtonHandlers();
	}

	//-------------------------------------------------------------------------

	private void OnCancel(UIControl control)
	{
		Hide();
	}

	//-------------------------------------------------------------------------

	private void OnAndroidBackButton()
	{
		OnCancel(buttonCancel.GetUIButton());
	}

	//-------------------------------------------------------------------------

	private void OnRearmPrePrompt(UIControl control)
	{
		// Hiding destroys this dialog before the purchase prompt is shown.
		Hide();
	}

	private void OnRearmCancelled(UIControl control)
	{
		// Show creates a fresh instance, so Awake runs again and rebinds everything.
		Show();
	}

	private void OnRearm(UIControl control)
	{
		UIHelper.ShowServerWaitDialog(-1);
		MonoSingleton<MenuController>.Instance.StartCoroutine(Rearm_Async());
	}

	private IEnumerator Rearm_Async()
	{
		bool responseComplete = false;
		bool responseError = false;

		// First request: build the attribute card. Its result is then attached to the selected
		// building in a second request. Each request waits for its callback, and an error at
		// either step dismisses the wait dialog and reports the server error.
		MonoSingletonAuto<ProfileManager>.Instance.RequestStartBuilding(rearmAttributeFID, -1, -1, -1, delegate(bool errorOccurred)
		{
			responseComplete = true;
			responseError = errorOccurred;
		});

		while (!responseComplete) yield return null;

		if (responseError)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
			yield break;
		}

		// The newly built attribute card is looked up by FID. If it is missing, this is treated as
		// a server error.
		MetaCard newAttributeCard = AttributeCardDefinition.GetCard(rearmAttributeFID);

		if (newAttributeCard == null)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
			yield break;
		}

		string[] consumableFIDs = new string[1] { newAttributeCard.FID };

		responseComplete = false;
		responseError = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestAttachConsumable(selectedCardID, consumableFIDs, delegate(bool errorOccurred)
		{
			responseComplete = true;
			responseError = errorOccurred;
		});

		while (!responseComplete) yield return null;

		if (responseError)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
			yield break;
		}

		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(selectedCardID);
		if (card == null)
		{
			UIHelper.DismissServerWaitDialog();
			yield break;
		} 

		// GridLocation takes the row (Y) first, then the column (X).
		GridLocation location = new GridLocation(card.GridY, card.GridX);
		GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(location);
		if (gridCell != null)
		{
			BuildingController building = gridCell.BuildingController;
			if (building != null)
			{
				// Marks the building's controller dirty after the attribute has been attached.
				building.SetDirty();
			}
		}

		MonoSingleton<UIContextPanel>.Instance.Refresh();

		// The dialog is hidden before the wait dialog is dismissed; if the card is gone, only the
		// wait dialog is dismissed.
		Hide();

		UIHelper.DismissServerWaitDialog();
	}
}
