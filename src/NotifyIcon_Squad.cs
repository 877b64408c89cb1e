using System;
using System.Collections.Generic;

/// <summary>
/// Badge counter for the squad screen, and the player's favourite squad cards. A squad card is new
/// until its details are opened (RemoveNewCard); the cards owned when the game first checks count
/// as seen. With no new card, the badge counts the squad cards that can be promoted now: the next
/// card of their level-up chain raises the rank and every cost of it is owned. Seen and favourite
/// cards are kept in the player preferences by instance id.
/// </summary>
public sealed class NotifyIcon_Squad
{
	public enum NotifyType
	{
		None,
		New,
		Promote
	}

	static readonly double updateFrequency = 10.0;
	static readonly string preferenceKeySeen = "UI_Squad_SeenCards";
	static readonly string preferenceKeyFavourite = "UI_Squad_FavouriteCards";

	static DateTime timeNextCheck = DateTime.Now;
	static int lastCardsVersion = -1;
	static int countNew;
	static int countPromote;
	static HashSet<string> seenCards;
	static HashSet<string> favouriteCards;

	static HashSet<string> ReadSet(string key)
	{
		HashSet<string> set = new HashSet<string>();
		foreach (string id in PlayerPrefsHelper.ReadString(key, string.Empty).Split(','))
		{
			if (id.Length > 0)
			{
				set.Add(id);
			}
		}
		return set;
	}

	static void WriteSet(string key, HashSet<string> set)
	{
		PlayerPrefsHelper.WriteString(key, string.Join(",", new List<string>(set).ToArray()));
	}

	static string Key(MetaCard card)
	{
		return card != null && card.IID != null ? card.IID.ToString() : null;
	}

	static HashSet<string> SeenCards()
	{
		if (seenCards == null)
		{
			if (PlayerPrefsHelper.ContainsKey(preferenceKeySeen))
			{
				seenCards = ReadSet(preferenceKeySeen);
			}
			else
			{
				seenCards = new HashSet<string>();
				foreach (MetaCard card in MonoSingletonAuto<ProfileManager>.Instance.SquadCards())
				{
					string key = Key(card);
					if (key != null)
					{
						seenCards.Add(key);
					}
				}
				WriteSet(preferenceKeySeen, seenCards);
			}
		}
		return seenCards;
	}

	static HashSet<string> FavouriteCards()
	{
		if (favouriteCards == null)
		{
			favouriteCards = ReadSet(preferenceKeyFavourite);
		}
		return favouriteCards;
	}

	/// <summary>
	/// The number to show and what it counts: new cards first, else promotable ones.
	/// </summary>
	public static int GetNotifyCount(out NotifyType notifyType)
	{
		if (lastCardsVersion != ProfileManager.CardsVersion || timeNextCheck < DateTime.Now)
		{
			Recount();
		}
		if (countNew > 0)
		{
			notifyType = NotifyType.New;
			return countNew;
		}
		if (countPromote > 0)
		{
			notifyType = NotifyType.Promote;
			return countPromote;
		}
		notifyType = NotifyType.None;
		return 0;
	}

	static void Recount()
	{
		lastCardsVersion = ProfileManager.CardsVersion;
		timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(updateFrequency);
		countNew = 0;
		countPromote = 0;
		HashSet<string> seen = SeenCards();
		MetaCard[] squadCards = MonoSingletonAuto<ProfileManager>.Instance.SquadCards();
		foreach (MetaCard card in squadCards)
		{
			string key = Key(card);
			if (key != null && !seen.Contains(key))
			{
				countNew++;
			}
			if (CanPromote(card, squadCards))
			{
				countPromote++;
			}
		}
	}

	static bool CanPromote(MetaCard card, MetaCard[] squadCards)
	{
		CardDefinitionManager definitions = MonoSingletonAuto<CardDefinitionManager>.Instance;
		SquadCardDefinition cardDef = definitions.CardDefinition<SquadCardDefinition>(card.FID);
		if (cardDef == null || string.IsNullOrEmpty(cardDef.levelUpID) || cardDef.levelUpCost == null)
		{
			return false;
		}
		SquadCardDefinition nextDef = definitions.CardDefinition<SquadCardDefinition>(cardDef.levelUpID);
		if (nextDef == null || nextDef.rank <= cardDef.rank)
		{
			return false;
		}
		List<MetaCard> used = new List<MetaCard>();
		foreach (string cost in cardDef.levelUpCost)
		{
			string[] parts = cost.Split(':');
			int amount;
			if (parts.Length == 2 && int.TryParse(parts[1], out amount))
			{
				if (MonoSingletonAuto<ProfileManager>.Instance.Commodity(parts[0]) < amount)
				{
					return false;
				}
			}
			else
			{
				// A card cost takes another owned card of that id, each owned card once.
				MetaCard other = Array.Find(squadCards, x => x.FID == cost && x != card && !used.Contains(x));
				if (other == null)
				{
					return false;
				}
				used.Add(other);
			}
		}
		return true;
	}

	/// <summary>
	/// Marks card as seen, so it no longer counts as new.
	/// </summary>
	public static void RemoveNewCard(MetaCard card)
	{
		string key = Key(card);
		if (key != null && SeenCards().Add(key))
		{
			WriteSet(preferenceKeySeen, seenCards);
			lastCardsVersion = -1;
		}
	}

	public static bool GetIsFavouriteCard(MetaCard card)
	{
		string key = Key(card);
		return key != null && FavouriteCards().Contains(key);
	}

	public static void ToggleFavouriteCard(MetaCard card)
	{
		string key = Key(card);
		if (key == null)
		{
			return;
		}
		if (!FavouriteCards().Remove(key))
		{
			favouriteCards.Add(key);
		}
		WriteSet(preferenceKeyFavourite, favouriteCards);
	}
}
