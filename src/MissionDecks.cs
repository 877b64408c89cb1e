using System.Collections.Generic;

/// <summary>
/// All enemy decks of one mission by name (the squad's deck is "squad"), and the names of the
/// decks whose enemies the level's spawners use, so their characters can be loaded.
/// </summary>
public class MissionDecks
{
	private Dictionary<string, EnemyDeck> enemyDecks = new Dictionary<string, EnemyDeck>();
	private List<string> assetDecks = new List<string>();

	/// <summary>
	/// A deck added under a name already used replaces the old one.
	/// </summary>
	public void AddEnemyDeck(string deckName, EnemyDeck deck)
	{
		enemyDecks[deckName] = deck;
	}

	public void AddEnemyAssetDeck(string deckName)
	{
		if (!assetDecks.Contains(deckName))
		{
			assetDecks.Add(deckName);
		}
	}

	public IList<string> AssetDeckNames()
	{
		return assetDecks;
	}

	public EnemyDeck GetEnemyDeck(string deckName)
	{
		EnemyDeck deck;
		if (deckName != null && enemyDecks.TryGetValue(deckName, out deck))
		{
			return deck;
		}
		return null;
	}

	public int GetEnemyDeckSize(string deckName)
	{
		EnemyDeck deck = GetEnemyDeck(deckName);
		return deck != null ? deck.Count : 0;
	}

	public EnemyCard PullEnemyCard(string deckName)
	{
		EnemyDeck deck = GetEnemyDeck(deckName);
		return deck != null ? deck.PullCard() : null;
	}

	public IEnumerable<EnemyCard> AllEnemyCards()
	{
		foreach (EnemyDeck deck in enemyDecks.Values)
		{
			foreach (EnemyCard card in deck.AllCards())
			{
				yield return card;
			}
		}
	}

	public float AverageDPS(string deckName)
	{
		EnemyDeck deck = GetEnemyDeck(deckName);
		return deck != null ? deck.AverageDPS() : 0f;
	}
}
