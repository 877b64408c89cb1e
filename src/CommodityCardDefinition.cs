using System;
using UnityEngine;

/// <summary>
/// commodity card
/// 
/// just extends the base card definition and adds a few values used in the gameplay
/// </summary>
/// <example>
///   "wood-A000": {
/// 		"id": "Wood-103",
/// 		"name": "Wood",
/// 		"type": "Basic",
/// 		"element": "Wood",
/// 		"rarity": "Common",
/// 		"produceFID": "~Wood",
/// 		"produceRate": 7.5,
/// 		"produceCap": 5,
/// 		"costs": ["~Oxygen:1", "~Vapour:1", "~Hydrogen:1", "~Carbon:1"],
/// 		"colour": [213, 220, 75],
/// 		"cardIcon": "wood",
/// 		"cardModel": "wood1"
/// 	},
/// </example>
	
[System.Serializable]
public class CommodityCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	public string type;
	
	// simple production rates
	public string rarity; // Common/Standard || uncommon || Rare
	public string produceFID; // fid of the commodity that this card produces over time.
	public float produceRate;
	public int produceCap; // in mass unit. this is the cargo bay storage limit on the produced item.
	public string[] costs; // FID:qty
	
	public int[] colour; // base colour of the card

	public string cardIcon; // icon on the card art
	public string cardModel; // 3d model of the card

	public void OnBeforeSerialize() {}

	public void OnAfterDeserialize()
	{
		// The base fields are shared first, then this class's own text fields.
		PoolBaseStrings();
		produceFID = GlobalStringCache.String( produceFID, typeof( CommodityCardDefinition ), "produceFID" );
		type = GlobalStringCache.String( type, typeof( CommodityCardDefinition ), "type" );
		cardIcon = GlobalStringCache.String( cardIcon, typeof( CommodityCardDefinition ), "cardIcon" );
		cardModel = GlobalStringCache.String( cardModel, typeof( CommodityCardDefinition ), "cardModel" );
	}

	public static MetaCard CardInstanceDelegate( CardDefinition def, MetaCard card, object initialiser )
	{
		var s = (string)initialiser;
		var parts = s.Split( ':' );
		card.FID = parts[0];

		int qty;
		// Without a parseable quantity, card.V keeps whatever value it already had. Parts after
		// the second are ignored. For example, "~Wood:3" gives FID "~Wood" and V 3.
		if( parts.Length > 1 && int.TryParse( parts[1], out qty ) )
		{
			card.V = qty;
		}

		return card;
	}

	/// <summary>
	/// Expose the base colour of the card.
	/// </summary>
	public Color ExtractColour()
	{
		// A missing colour, or one without exactly three entries, falls back to black.
		if( colour != null && colour.Length == 3 ) 
			return (Color)new Color32( (byte)colour[0], (byte)colour[1], (byte)colour[2], 255 );
		return Color.black;
	}
}
