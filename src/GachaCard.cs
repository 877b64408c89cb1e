using System;
using UnityEngine;

/// <summary>
/// Definition data for gacha cards, naming the combat deck they link to.
/// </summary>
public class GachaCardDefinition : CardDefinition
{
	// What combat deck does this link to
	public string gachaDeck;

	// Type of gacha card
    public string type;
}

public class GachaCard : MetaCard
{
}
