using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The enemies one spawner group draws from. A random-draw deck deals every card once per round
/// in shuffled order; otherwise cards come in order, round after round. Single-use cards leave
/// the deck when drawn. The deck holds its own copies of the cards, so buffs on it change no
/// other deck.
/// </summary>
public class EnemyDeck
{
	public string name;

	private List<EnemyCard> cards = new List<EnemyCard>();
	private bool randomDrawDeck;
	private List<int> drawOrder = new List<int>();

	public EnemyDeck(string name, IList<EnemyCard> cards, bool randomDrawDeck)
	{
		this.name = name;
		this.randomDrawDeck = randomDrawDeck;
		if (cards != null)
		{
			foreach (EnemyCard card in cards)
			{
				this.cards.Add(new EnemyCard(card));
			}
		}
	}

	public EnemyDeck(string name, IList<string> cardTokens, bool randomDrawDeck)
	{
		this.name = name;
		this.randomDrawDeck = randomDrawDeck;
		if (cardTokens != null)
		{
			foreach (string token in cardTokens)
			{
				cards.Add(new EnemyCard(token));
			}
		}
	}

	public int Count
	{
		get { return cards.Count; }
	}

	public IEnumerable<EnemyCard> AllCards()
	{
		return cards;
	}

	/// <summary>
	/// The next card, or null when the deck is empty.
	/// </summary>
	public EnemyCard PullCard()
	{
		if (cards.Count == 0)
		{
			return null;
		}

		if (drawOrder.Count == 0)
		{
			for (int i = 0; i < cards.Count; i++)
			{
				drawOrder.Add(i);
			}
			if (randomDrawDeck)
			{
				// Fisher-Yates shuffle of the round.
				for (int i = drawOrder.Count - 1; i > 0; i--)
				{
					int j = Random.Range(0, i + 1);
					int swap = drawOrder[i];
					drawOrder[i] = drawOrder[j];
					drawOrder[j] = swap;
				}
			}
		}

		int index = drawOrder[0];
		drawOrder.RemoveAt(0);
		EnemyCard card = cards[index];

		if (card.consumeCard)
		{
			cards.RemoveAt(index);
			for (int i = 0; i < drawOrder.Count; i++)
			{
				if (drawOrder[i] > index)
				{
					drawOrder[i]--;
				}
			}
		}
		return card;
	}

	/// <summary>
	/// How many of the deck's enemies, taken in order (round after round), have together at least
	/// the given hit points: the kills a building of that health is worth. 0 when the deck cannot
	/// add up to it (empty, or no card with hit points).
	/// </summary>
	public int CardCountFromHealth(int health)
	{
		if (health <= 0)
		{
			return 0;
		}

		int total = 0;
		foreach (EnemyCard card in cards)
		{
			total += Mathf.Max(card.hitPoints, 0);
		}
		if (total <= 0)
		{
			return 0;
		}

		int count = 0;
		int sum = 0;
		while (sum < health)
		{
			sum += Mathf.Max(cards[count % cards.Count].hitPoints, 0);
			count++;
		}
		return count;
	}

	/// <summary>
	/// Applies a buff meant for this deck (by name, or by the name after the building prefix of
	/// MetaCard.TargetEnemyDeckName) to every card; false when it is for another
	/// deck or changes nothing.
	/// </summary>
	public bool TryApplyBuffCard(EnemyBuffCard buff)
	{
		if (buff == null || (buff.name != name && !name.EndsWith("__" + buff.name)))
		{
			return false;
		}

		bool applied = false;
		foreach (EnemyCard card in cards)
		{
			applied |= buff.ApplyTo(card);
		}
		return applied;
	}

	/// <summary>
	/// Mean of each card's DPS range midpoint; 0 for an empty deck.
	/// </summary>
	public float AverageDPS()
	{
		if (cards.Count == 0)
		{
			return 0f;
		}

		float total = 0f;
		foreach (EnemyCard card in cards)
		{
			total += (card.DPSMin + card.DPSMax) * 0.5f;
		}
		return total / cards.Count;
	}
}
