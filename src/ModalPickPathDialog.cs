/*
 * Fills in the promote-or-prestige choice for promoteCard, a card held by the base class. The base
 * class also runs Promote, and each button passes it the server request to send. Populate previews
 * each path on a copy of the card: it swaps in the target definition's ID and, for prestige,
 * raises the prestige level, then reads hit points and attack from the copy. A path's button is
 * shown only when the definition names a target. It falls back to a plain-text label when no
 * usable cost is found.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Promotes a squad member at the top of rank 5, where two paths split: promotion to the next rank
/// (for its level-up cost) or prestige (for its prestige cost), which starts the card again at the
/// first rank with a higher prestige level. Each path shows the hit points and attack it leads to.
/// </summary>
public sealed class ModalPickPathDialog : ModalBaseEvoDialog
{
	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockPromoteStats;

	private UITextBlock uiTextBlockPrestigeStats;

	private XUIPurchaseButton buttonPromote = new XUIPurchaseButton();

	private XUIPurchaseButton buttonPrestige = new XUIPurchaseButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static ModalPickPathDialog FetchDialog()
	{
		ModalPickPathDialog dialog = ModalDialogBase.FindDialogObject<ModalPickPathDialog>("UIRoot:PickPathDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			return dialog;
		}
		return null;
	}

	protected override void Bind()
	{
		if (!bound)
		{
			bound = true;
			uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
			uiTextBlockPromoteStats = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Promote Stats");
			uiTextBlockPrestigeStats = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Prestige Stats");
			buttonPromote.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Promote"), OnClickPromote);
			buttonPrestige.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Prestige"), OnClickPrestige);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		// Controls are looked up only once, but handlers are added on every call, paired with
		// RemoveHandlers.
		buttonPromote.AddButtonHandlers();
		buttonPrestige.AddButtonHandlers();
		buttonClose.InstallEventHandlers();
	}

	private static string StatsText(MetaCard card)
	{
		return TextManager.Msg("PICKPATH_Stats").Replace("<HP>", MenuMode_Helpers.FormatNumber(SquadCardDefinition.GetHP(card))).Replace("<ATK>", MenuMode_Helpers.FormatNumber(SquadCardDefinition.GetATK(card)));
	}

	protected override void Populate()
	{
		SquadCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(promoteCard.FID);
		// With no definition, the title falls back to the card's FID as the text key suffix.
		uiTextBlockTitle.Text = TextManager.Msg("PICKPATH_Title").Replace("<NAME>", TextManager.Msg("CTITLE_" + ((definition != null) ? definition.baseID : promoteCard.FID)));
		SquadCardDefinition next = (definition != null && !string.IsNullOrEmpty(definition.levelUpID)) ? MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(definition.levelUpID) : null;
		buttonPromote.SetVisibility((next != null) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (next != null)
		{
			// The preview works on a copy, so the player's card is not changed; only the copy's
			// FID points at the next rank.
			MetaCard nextCard = new MetaCard(promoteCard);
			nextCard.FID = next.friendlyID;
			uiTextBlockPromoteStats.Text = StatsText(nextCard);
			List<CommodityAmount> costs = definition.GetLevelUpCost();
			// Only the first level-up cost is shown, as "commodity:amount"; with no cost, or one
			// the button can't show, the button gets the plain label.
			if (costs.Count == 0 || !buttonPromote.PopulateForCommodity(costs[0].Commodity + ":" + costs[0].Amount.ToString(), TextManager.Msg("PICKPATH_ButtonText_Promote")))
			{
				buttonPromote.PopulateForText(TextManager.Msg("PICKPATH_ButtonText_Promote"), null);
			}
		}
		else
		{
			uiTextBlockPromoteStats.Text = string.Empty;
		}
		SquadCardDefinition prestige = (definition != null && !string.IsNullOrEmpty(definition.prestigeID)) ? MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(definition.prestigeID) : null;
		buttonPrestige.SetVisibility((prestige != null) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (prestige != null)
		{
			MetaCard prestigeCard = new MetaCard(promoteCard);
			prestigeCard.FID = prestige.friendlyID;
			// A card at prestige level 2 is previewed as it would be at level 3 under the prestige
			// definition.
			prestigeCard.PrestigeLevel = promoteCard.PrestigeLevel + 1;
			uiTextBlockPrestigeStats.Text = StatsText(prestigeCard);
			// prestigeCost entries are already commodity strings, and only the first is used.
			string cost = (definition.prestigeCost != null && definition.prestigeCost.Length > 0) ? definition.prestigeCost[0] : null;
			if (string.IsNullOrEmpty(cost) || !buttonPrestige.PopulateForCommodity(cost, TextManager.Msg("PICKPATH_ButtonText_Prestige")))
			{
				buttonPrestige.PopulateForText(TextManager.Msg("PICKPATH_ButtonText_Prestige"), null);
			}
		}
		else
		{
			uiTextBlockPrestigeStats.Text = string.Empty;
		}
	}

	protected override UIButton GetPromoteButton()
	{
		// Gives the base class the underlying UIButton behind the promote purchase button.
		return buttonPromote.GetButton().GetUIButton();
	}

	protected override void RemoveHandlers()
	{
		buttonPromote.RemoveButtonHandlers();
		buttonPrestige.RemoveButtonHandlers();
		buttonClose.RemoveEventHandlers();
	}

	private void OnClickPromote(UIControl uiControl)
	{
		// The IID is read when the button is clicked and captured by the request that Promote
		// sends.
		MetaID cardIID = promoteCard.IID;
		Promote(delegate(ServerDataManager.ServerResponseDel onResponse)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(cardIID, 1, false, onResponse);
		});
	}

	private void OnClickPrestige(UIControl uiControl)
	{
		MetaID cardIID = promoteCard.IID;
		Promote(delegate(ServerDataManager.ServerResponseDel onResponse)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestPrestige(cardIID, onResponse);
		});
	}

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}
}
