using System;
using System.Collections.Generic;

/// <summary>
/// A buff on one enemy deck, as a building or attribute lists it:
/// "deckName:H:+10%,+20%,+30%|DPS:+5%". Each stat has one modifier per level; the buff's level
/// picks one (the last for higher levels). name is the deck it buffs.
/// </summary>
public class EnemyBuffCard
{
	public string name = string.Empty;
	public int level;

	private List<KeyValuePair<string, string>> modifiers = new List<KeyValuePair<string, string>>();

	public EnemyBuffCard(string cardFID, int level = 0)
	{
		this.level = Math.Max(0, level);
		if (string.IsNullOrEmpty(cardFID))
		{
			return;
		}

		int colon = cardFID.IndexOf(':');
		if (colon < 0)
		{
			name = cardFID;
			return;
		}

		name = cardFID.Substring(0, colon);
		foreach (string part in cardFID.Substring(colon + 1).Split('|'))
		{
			int statColon = part.IndexOf(':');
			if (statColon <= 0)
			{
				continue;
			}

			string stat = part.Substring(0, statColon).Trim();
			string[] perLevel = part.Substring(statColon + 1).Split(',');
			string modifier = perLevel[Math.Min(this.level, perLevel.Length - 1)].Trim();
			if (modifier.Length > 0)
			{
				modifiers.Add(new KeyValuePair<string, string>(stat, modifier));
			}
		}
	}

	/// <summary>
	/// Applies every modifier to the card; true when at least one applied.
	/// </summary>
	public bool ApplyTo(EnemyCard card)
	{
		bool applied = false;
		foreach (KeyValuePair<string, string> modifier in modifiers)
		{
			applied |= card.ApplyModifier(modifier.Key, modifier.Value);
		}
		return applied;
	}
}
