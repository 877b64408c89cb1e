/*
 * Fills the promotion view from the card the base dialog holds as promoteCard, and supplies the
 * hooks the base dialog declares: binding, populating, the promote button and handler removal.
 * Elements are looked up by name once, while the button handlers are added on every Bind and taken
 * off in RemoveHandlers, so the two calls are meant to pair. Promoting hands the base a delegate
 * that asks the server to level the card up by one, with the response callback supplied by the
 * base.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Promotes a squad member at the top level of its rank to the next rank: the card's rank and the
/// next one, the hit points and attack it will have there, how long the promotion takes, and the
/// promote button with its cost.
/// </summary>
public sealed class ModalSquadEvoDialog : ModalBaseEvoDialog
{
	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockRank;

	private UITextBlock uiTextBlockNextRank;

	private UITextBlock uiTextBlockHP;

	private UITextBlock uiTextBlockATK;

	private UITextBlock uiTextBlockTime;

	private XUIPurchaseButton buttonPromote = new XUIPurchaseButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static ModalSquadEvoDialog FetchDialog()
	{
		ModalSquadEvoDialog dialog = ModalDialogBase.FindDialogObject<ModalSquadEvoDialog>("UIRoot:SquadEvoDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return dialog;
		}
		return null;
	}

	protected override void Bind()
	{
		// The name lookups run only on the first Bind; later calls reuse the elements found then.
		if (!bound)
		{
			bound = true;
			uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
			uiTextBlockRank = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Rank");
			uiTextBlockNextRank = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Next Rank");
			uiTextBlockHP = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: HP");
			uiTextBlockATK = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: ATK");
			uiTextBlockTime = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Time");
			buttonPromote.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Promote"), OnClickPromote);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		// These run outside the guard because RemoveHandlers takes them off each time, so each
		// Bind has to add them again.
		buttonPromote.AddButtonHandlers();
		buttonClose.InstallEventHandlers();
	}

	/// <summary>
	/// The stats shown are the card's at the next rank, with its own base values and prestige.
	/// </summary>
	protected override void Populate()
	{
		// definition is null when promoteCard.FID has no squad definition. The title then uses the
		// raw FID for its CTITLE_ key and the rank is left blank.
		SquadCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(promoteCard.FID);
		SquadCardDefinition next = (definition != null && !string.IsNullOrEmpty(definition.levelUpID)) ? MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(definition.levelUpID) : null;
		uiTextBlockTitle.Text = TextManager.Msg("SQUADEVO_Title").Replace("<NAME>", TextManager.Msg("CTITLE_" + ((definition != null) ? definition.baseID : promoteCard.FID)));
		uiTextBlockRank.Text = (definition != null) ? MenuMode_Helpers.GetRankName(definition.rank) : string.Empty;
		// With no next rank (no definition, or no levelUpID) the button is collapsed and every
		// stat row is cleared, so nothing from an earlier card stays on screen.
		buttonPromote.SetVisibility((next != null) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (next == null)
		{
			uiTextBlockNextRank.Text = string.Empty;
			uiTextBlockHP.Text = string.Empty;
			uiTextBlockATK.Text = string.Empty;
			uiTextBlockTime.Text = string.Empty;
			return;
		}
		// A new card built from promoteCard with only its FID switched to the next rank's, so
		// GetHP and GetATK read next-rank stats while promoteCard's own FID is left unchanged.
		MetaCard nextCard = new MetaCard(promoteCard);
		nextCard.FID = next.friendlyID;
		uiTextBlockNextRank.Text = MenuMode_Helpers.GetRankName(next.rank);
		uiTextBlockHP.Text = MenuMode_Helpers.FormatNumber(SquadCardDefinition.GetHP(nextCard));
		uiTextBlockATK.Text = MenuMode_Helpers.FormatNumber(SquadCardDefinition.GetATK(nextCard));
		// The time and cost come from the current rank's definition, because levelling that rank
		// up is what produces the next one.
		uiTextBlockTime.Text = MenuMode_Helpers.FormatTime(definition.GetBuffedLevelUpTime());
		List<CommodityAmount> costs = definition.GetLevelUpCost();
		// Only the first cost is offered, formatted as "Commodity:Amount". With no costs, or when
		// the button can't show that commodity, it falls back to the plain label.
		if (costs.Count == 0 || !buttonPromote.PopulateForCommodity(costs[0].Commodity + ":" + costs[0].Amount.ToString(), TextManager.Msg("SQUADEVO_ButtonText_Promote")))
		{
			buttonPromote.PopulateForText(TextManager.Msg("SQUADEVO_ButtonText_Promote"), null);
		}
	}

	protected override UIButton GetPromoteButton()
	{
		return buttonPromote.GetButton().GetUIButton();
	}

	protected override void RemoveHandlers()
	{
		buttonPromote.RemoveButtonHandlers();
		buttonClose.RemoveEventHandlers();
	}

	private void OnClickPromote(UIControl uiControl)
	{
		// The IID is read into a local now, so the request targets the card that was shown when
		// the button was pressed, even if promoteCard changes before the delegate runs.
		MetaID cardIID = promoteCard.IID;
		Promote(delegate(ServerDataManager.ServerResponseDel onResponse)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(cardIID, 1, false, onResponse);
		});
	}

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}
}
