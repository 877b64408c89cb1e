/*
 * InvokeAsync loads the Dialogs scene group when needed, then InvokeDialog rebuilds the grid from
 * scratch. It clears the old entries, pairs each squad card with its definition, sorts the pairs
 * and creates one mini card per pair, clickable or greyed out. A pick, or the remove button, goes
 * through Pick, which clears the handler and closes the dialog before calling it. Closing by
 * button or back key never calls the handler. Entries and their mini cards exist only while the
 * dialog is shown and are cleaned up on each dismissal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the squad member for a barracks slot: the player's squad cards, highest rank and level
/// first, those above the barracks' maximum rank greyed out and not choosable, with a remove
/// option when the slot holds a card. The choice goes to the caller's handler with its special type.
/// </summary>
public sealed class ModalPickSquadMemberDialog : ModalDialogBase
{
	/// <summary>
	/// Height that each mini card in the grid is sized from.
	/// </summary>
	private static readonly float miniCardHeight = 150f;

	private sealed class CardEntry
	{
		public MetaCard card;

		public XUIMiniSquadCard miniCard = new XUIMiniSquadCard();
	}

	private UIGrid uiGridCards;

	private XUIButton buttonRemove = new XUIButton();

	private XUIButton buttonClose = new XUIButton();

	private List<CardEntry> entries = new List<CardEntry>();

	/// <summary>
	/// Set on each opening and cleared by Pick, so a choice reaches the caller only once.
	/// </summary>
	private Action<MetaID, XUIGroupedCardList.UICardGroup.SpecialType> onPick;

	private bool bound;

	public static void InvokeAsync(XUISquadBarrackItem barrack, bool slotHasCard, Action<MetaID, XUIGroupedCardList.UICardGroup.SpecialType> onPick)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(barrack, slotHasCard, onPick));
	}

	private static IEnumerator InvokeAsyncI(XUISquadBarrackItem barrack, bool slotHasCard, Action<MetaID, XUIGroupedCardList.UICardGroup.SpecialType> onPick)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalPickSquadMemberDialog dialog = ModalDialogBase.FindDialogObject<ModalPickSquadMemberDialog>("UIRoot:PickSquadMemberDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(barrack, slotHasCard, onPick);
		}
	}

	private void InvokeDialog(XUISquadBarrackItem barrack, bool slotHasCard, Action<MetaID, XUIGroupedCardList.UICardGroup.SpecialType> onPick)
	{
		this.onPick = onPick;
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			uiGridCards = Helper.FindInChildren<UIGrid>(gameObject, "Grid: Cards");
			buttonRemove.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Remove"), OnClickRemove);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		ClearEntries();
		List<KeyValuePair<MetaCard, SquadCardDefinition>> cards = new List<KeyValuePair<MetaCard, SquadCardDefinition>>();
		foreach (MetaCard card in MonoSingletonAuto<ProfileManager>.Instance.SquadCards())
		{
			SquadCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(card.FID);
			// Cards with no definition are left out, since their rank can't be checked.
			if (definition != null)
			{
				cards.Add(new KeyValuePair<MetaCard, SquadCardDefinition>(card, definition));
			}
		}
		// Rank descending, then level descending: rank 3 level 2, rank 4 level 1 and rank 3 level
		// 5 come out as rank 4 level 1, rank 3 level 5, rank 3 level 2.
		cards.Sort((a, b) => (a.Value.rank != b.Value.rank) ? b.Value.rank.CompareTo(a.Value.rank) : b.Value.level.CompareTo(a.Value.level));
		int maxRank = barrack.GetMaxRank();
		foreach (KeyValuePair<MetaCard, SquadCardDefinition> pair in cards)
		{
			CardEntry entry = new CardEntry();
			entry.card = pair.Key;
			entry.miniCard.CreateAndBind(true);
			entry.miniCard.SetSizeFromHeight(miniCardHeight);
			entry.miniCard.Populate(pair.Key, true, true, true);
			// A card ranked above the barracks' maximum is greyed out and gets no click handler:
			// with a maximum of 3, a rank 4 card can't be chosen.
			bool allowed = pair.Value.rank <= maxRank;
			entry.miniCard.SetGreyedOut(!allowed);
			// Cards already in this barracks are labelled but stay choosable when their rank
			// allows.
			if (barrack.IsInBarrack(pair.Key.IID))
			{
				entry.miniCard.ShowImageText(TextManager.Msg("SQUAD_Builder_Pick_InSquad"));
			}
			if (allowed)
			{
				CardEntry picked = entry;
				entry.miniCard.EnableClick(delegate(UIControl uiControl)
				{
					OnPickCard(picked);
				}, true);
			}
			UIElement element = entry.miniCard.GetUIElement();
			Helper.SetLayer(element.gameObject, gameObject.layer, true);
			uiGridCards.AddChild(element);
			entries.Add(entry);
		}
		buttonRemove.SetVisibility(slotHasCard ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		if (slotHasCard)
		{
			buttonRemove.InstallEventHandlers();
		}
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void ClearEntries()
	{
		foreach (CardEntry entry in entries)
		{
			// The element is read before CleanUp and destroyed only when one is present.
			UIElement element = entry.miniCard.GetUIElement();
			entry.miniCard.CleanUp();
			if (element != null)
			{
				uiGridCards.DestroyChild(element);
			}
		}
		entries.Clear();
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		ClearEntries();
		buttonRemove.RemoveEventHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void Pick(MetaID cardIID, XUIGroupedCardList.UICardGroup.SpecialType specialType)
	{
		Action<MetaID, XUIGroupedCardList.UICardGroup.SpecialType> picked = onPick;
		// The handler is cleared before dismissing, so it runs once and only after the dialog has
		// closed.
		onPick = null;
		DismissDialog();
		if (picked != null)
		{
			picked(cardIID, specialType);
		}
	}

	private void OnPickCard(CardEntry entry)
	{
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		Pick(entry.card.IID, XUIGroupedCardList.UICardGroup.SpecialType.None);
	}

	private void OnClickRemove(UIControl uiControl)
	{
		// A null IID with the Remove type tells the caller the remove option was chosen rather
		// than a card.
		Pick(null, XUIGroupedCardList.UICardGroup.SpecialType.Remove);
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
