/*
 * Keeps lists of gacha, commodity, property and access card definitions and offers mission hooks
 * that finish at once. LoadData runs a setup method whose body is empty. Commodity body text comes
 * from a message keyed on the card's FID with its amount filled in, and an instance handler reads
 * an amount from a colon-separated initialiser string.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ItemManager : MonoSingletonAuto<ItemManager> 
{
	List<GachaCardDefinition> gachaCardDefs = new List<GachaCardDefinition>();
	List<CommodityCardDefinition> commodityCardDefs = new List<CommodityCardDefinition>();
	List<PropertyCardDefinition> propertyCardDefs= new List<PropertyCardDefinition>();
	List<AccessCardDefinition> accessCardDefs= new List<AccessCardDefinition>();


	public void Awake()
	{
	}
	public void LoadData()
	{
		CreateDebugData();
	}

	void CreateDebugData()
	{
	}

		// Called when the user starts a weapon select mission
	public IEnumerator OnStartMission_Async()
	{
		yield break;
	}
	
	public IEnumerator OnEndMission_Async(int tierIndex, int missionIndex)
	{
		yield break;
	}

	string GetCommodityCardBodyText(MetaCard card)
	{
		if (card == null)
		{
			return string.Empty;
		}

		string bodyText = TextManager.Msg("CBODY_" + card.FID);
		return bodyText.Replace("<VALUE>", card.CommodityCardAmount().ToString());
	}

	MetaCard OnCommodityCardInstanced(CardDefinition d, MetaCard c, object initialiser)
	{
		CommodityCardDefinition etd = d as CommodityCardDefinition;
		MetaCard card = c;

		// Handle the instance initialiser
		string initString = (string)initialiser;

		if (initString != null)
		{
			// An initialiser such as "gold:25" splits into two parts and sets amount 25; any other
			// part count, or a second part that is not an integer, sets amount 0.
			string[] param = initString.Split(new char[]{':'});
			int amount = 0;

			if (param.Length == 2)
			{
				Int32.TryParse(param[1], out amount);
			}

			card.SetCommodityCardAmount(amount);
		}

		return card;
	}
}
