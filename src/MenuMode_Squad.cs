/*
 * Lists the player's squad cards as mini cards in a grid, sorted by rank and then by level. The
 * player can open a card, or in sell mode select several cards and sell them after a confirmation.
 * The outer mode binds the page once in Awake, fills it on Begin and clears it on End. The page
 * rebuilds its whole list on each Populate, including after a sale. Sell mode is a static flag
 * that can be set before the screen opens and is reset to off when the screen ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The squad screen of the bottom strip: the player's squad cards, highest rank and level first.
/// Tapping a card opens it in the squad member screen; in sell mode taps select cards instead,
/// and the sell button sells them, after a prompt naming what they give.
/// </summary>
public sealed class MenuMode_Squad : MenuMode
{
	public static readonly string modeScene = "MenuScene_Squad";

	/// <summary>
	/// The page listing the player's squad.
	/// </summary>
	public sealed class PageMySquad
	{
		private static readonly float miniCardHeight = 170f;

		/// <summary>
		/// Set before entering the squad screen to open it in sell mode.
		/// </summary>
		public static bool sellModeActive;

		private sealed class CardEntry
		{
			public MetaCard card;

			public XUIMiniSquadCard miniCard = new XUIMiniSquadCard();

			public bool selected;
		}

		private UIGrid uiGridCards;

		private UITextBlock uiTextBlockCount;

		private XUIButton buttonSellMode = new XUIButton();

		private XUIButton buttonSell = new XUIButton();

		/// <summary>
		/// Holds one entry per mini card in the grid, in display order. The sell selection lives on
		/// these entries, so it is lost whenever the list is rebuilt.
		/// </summary>
		private List<CardEntry> entries = new List<CardEntry>();

		public void Bind(GameObject sceneRoot)
		{
			uiGridCards = Helper.FindInChildren<UIGrid>(sceneRoot, "Grid: Cards");
			uiTextBlockCount = Helper.FindInChildren<UITextBlock>(sceneRoot, "TextBlock: Count");
			buttonSellMode.Bind(Helper.FindInChildren<UIButton>(sceneRoot, "Button: Sell Mode"), OnClickSellMode);
			buttonSell.Bind(Helper.FindInChildren<UIButton>(sceneRoot, "Button: Sell"), OnClickSell);
		}

		public void Populate()
		{
			// Clearing first removes the old mini cards and the button handlers, so calling
			// Populate again, as a sale does, neither duplicates cards nor installs the handlers
			// twice.
			CleanUp();
			List<KeyValuePair<MetaCard, SquadCardDefinition>> cards = new List<KeyValuePair<MetaCard, SquadCardDefinition>>();
			foreach (MetaCard card in MonoSingletonAuto<ProfileManager>.Instance.SquadCards())
			{
				SquadCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(card.FID);
				// Cards with no squad definition are left out of both the grid and the count.
				if (definition != null)
				{
					cards.Add(new KeyValuePair<MetaCard, SquadCardDefinition>(card, definition));
				}
			}
			// Sorts in descending order: a rank 3, level 1 card comes before a rank 2, level 9
			// card, and of two rank 2 cards the level 9 one comes first.
			cards.Sort((a, b) => (a.Value.rank != b.Value.rank) ? b.Value.rank.CompareTo(a.Value.rank) : b.Value.level.CompareTo(a.Value.level));
			foreach (KeyValuePair<MetaCard, SquadCardDefinition> pair in cards)
			{
				CardEntry entry = new CardEntry();
				entry.card = pair.Key;
				entry.miniCard.CreateAndBind(true);
				entry.miniCard.SetSizeFromHeight(miniCardHeight);
				entry.miniCard.Populate(pair.Key, true, true, true);
				// Each iteration has its own entry variable, so every card's click handler toggles
				// or opens that card.
				entry.miniCard.EnableClick(delegate(UIControl uiControl)
				{
					OnClickCard(entry);
				}, true);
				UIElement element = entry.miniCard.GetUIElement();
				Helper.SetLayer(element.gameObject, uiGridCards.gameObject.layer, true);
				uiGridCards.AddChild(element);
				entries.Add(entry);
			}
			uiTextBlockCount.Text = MenuMode_Helpers.FormatNumber(entries.Count);
			RefreshSellMode();
			buttonSellMode.InstallEventHandlers();
			buttonSell.InstallEventHandlers();
		}

		public void CleanUp()
		{
			foreach (CardEntry entry in entries)
			{
				UIElement element = entry.miniCard.GetUIElement();
				entry.miniCard.CleanUp();
				if (element != null)
				{
					uiGridCards.DestroyChild(element);
				}
			}
			entries.Clear();
			buttonSellMode.RemoveEventHandlers();
			buttonSell.RemoveEventHandlers();
		}

		/// <summary>
		/// Leaving sell mode drops the selection; the sell button shows only in sell mode and is
		/// enabled while something is selected.
		/// </summary>
		private void RefreshSellMode()
		{
			int selected = 0;
			foreach (CardEntry entry in entries)
			{
				if (!sellModeActive)
				{
					entry.selected = false;
				}
				// In sell mode every unselected card is greyed out, and outside sell mode no card
				// is.
				entry.miniCard.SetGreyedOut(sellModeActive && !entry.selected);
				if (entry.selected)
				{
					selected++;
				}
			}
			buttonSellMode.SelectButton(sellModeActive);
			buttonSell.SetVisibility(sellModeActive ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
			buttonSell.EnableButton(selected > 0);
		}

		private void OnClickCard(CardEntry entry)
		{
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			if (sellModeActive)
			{
				entry.selected = !entry.selected;
				RefreshSellMode();
				return;
			}
			// The card's instance ID is handed to the squad member screen through its static field
			// before the transition.
			MenuMode_SquadMember.squadCardIID = entry.card.IID;
			MenuController.TransitionToMode(MenuController.MenuModes.squadMember);
		}

		private void OnClickSellMode(UIControl uiControl)
		{
			sellModeActive = !sellModeActive;
			RefreshSellMode();
		}

		/// <summary>
		/// The prompt totals the selected cards' sell rewards per commodity.
		/// </summary>
		private void OnClickSell(UIControl uiControl)
		{
			// If two selected cards each have a sell reward "X:100", the prompt shows one total of
			// 200 for X. Reward entries without exactly one colon and a whole number are skipped,
			// but the card is still sold.
			List<MetaID> selected = new List<MetaID>();
			Dictionary<string, int> rewards = new Dictionary<string, int>();
			foreach (CardEntry entry in entries)
			{
				if (!entry.selected)
				{
					continue;
				}
				selected.Add(entry.card.IID);
				SquadCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(entry.card.FID);
				if (definition != null && definition.sellReward != null)
				{
					foreach (string reward in definition.sellReward)
					{
						string[] parts = reward.Split(':');
						int amount;
						if (parts.Length == 2 && int.TryParse(parts[1], out amount))
						{
							int total;
							rewards.TryGetValue(parts[0], out total);
							rewards[parts[0]] = total + amount;
						}
					}
				}
			}
			// With nothing selected no prompt is shown; RefreshSellMode keeps the sell button
			// disabled in that case as well.
			if (selected.Count == 0)
			{
				return;
			}
			List<string> rewardTexts = new List<string>();
			// The reward list follows the dictionary's enumeration order, not the order in which
			// the cards are shown.
			foreach (KeyValuePair<string, int> reward in rewards)
			{
				rewardTexts.Add(string.Format("{0} {1}", MenuMode_Helpers.FormatNumber(reward.Value), TextManager.Msg(reward.Key)));
			}
			ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
			if (dialog != null)
			{
				// The confirm handler captures the ID list built above, so the cards sold are the
				// ones selected when the prompt opened.
				dialog.SetActionHandler(delegate
				{
					SellCards(selected);
				}, true);
				dialog.SetCloseHandler(null, true);
				dialog.InvokeDialog(TextManager.Msg("SQUAD_Sell_Title"), TextManager.Msg("SQUAD_Sell_Prompt").Replace("<COUNT>", MenuMode_Helpers.FormatNumber(selected.Count)).Replace("<VALUE>", string.Join(", ", rewardTexts.ToArray())), TextManager.Msg("SQUAD_Sell_ButtonText"), null, Layers.User_UIBluescreen);
			}
		}

		private void SellCards(List<MetaID> cardIIDs)
		{
			UIHelper.ShowServerWaitDialog();
			MonoSingletonAuto<ProfileManager>.Instance.RequestSellCards(cardIIDs.ToArray(), delegate(bool error)
			{
				UIHelper.DismissServerWaitDialog();
				if (error)
				{
					ServerErrorHandler.ProcessServerError();
					return;
				}
				Fabric.EventManager.Instance.PostEvent("Hud/Spend_Gold");
				// Rebuilding the list after a successful sale drops the sold cards and the
				// selection, while sell mode itself stays on.
				Populate();
			});
		}
	}

	private PageMySquad pageMySquad = new PageMySquad();

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		pageMySquad.Bind(MenuController.GetSceneRootNode(modeScene));
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		ModalTopStripDialog.HideBackButton();
		pageMySquad.Populate();
		MenuController.ForceUIRootUpdate(modeScene);
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	public override void End(MenuController menuController, int nextMode)
	{
		pageMySquad.CleanUp();
		// Reset here so the next visit opens in normal mode unless a caller sets the flag again
		// first.
		PageMySquad.sellModeActive = false;
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
		base.End(menuController, nextMode);
	}

	private void OnAndroidBackButton()
	{
		// The device back button always goes to the main menu, since this screen hides the top
		// strip's back button in Begin.
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
}
