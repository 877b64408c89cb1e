/*
 * Serializable card-event entry whose per-index queries look up purchaseUIDs[index] in
 * MetaPurchaseManager and return an empty string, false or 0 when no purchase matches. Heading and
 * body text come from localisation keys built from friendlyID, and the background colour is parsed
 * from a hex string with a caller-supplied fallback.
 */
using UnityEngine;
using System;

[Serializable]
public class CardEventItem
{
	public string friendlyID;
	public string uid;
	public string[] purchaseUIDs;
	public string[] exampleRewards;

	public string backgroundColour;
	public string[] assetPath;
	public int GetCount()
	{
		return purchaseUIDs.Length;
	}

	public string Commodity(int index)
	{
		PurchaseItem purchase = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(PurchaseUID(index));
		if(purchase == null) return string.Empty;
		return purchase.Commodity();
	}

	public bool ExtractCommodityTypeAndValue(int index, ref string commodity, ref int value)
	{
		PurchaseItem purchase = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(PurchaseUID(index));
		if(purchase == null) return false;
		return purchase.ExtractCommodityTypeAndValue(ref commodity, ref value);
	}

	public int NumCardPulls(int index)
	{
		PurchaseItem purchase = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(PurchaseUID(index));
		if(purchase == null) return 0;
		// The matched purchase's item count is reported as the number of pulls.
		return purchase.items.Length;
	}

	public string PurchaseUID(int index)
	{
		// An index outside purchaseUIDs throws IndexOutOfRangeException, and every per-index query
		// goes through here.
		return purchaseUIDs[index];
	}


	public string HeadingTextRaw()
	{
		// Unlocalised key, available apart from HeadingText.
		return "CARDEVENT_HDR_"+friendlyID;
	}
	public string HeadingText()
	{
		return TextManager.Msg(HeadingTextRaw());
	}

	public string BodyText()
	{
		return TextManager.Msg("CARDEVENT_BODY_"+friendlyID);
	}

	public Color BackgroundColour(Color fallback)
	{
		return MenuMode_Helpers.ConvertHexToColour(backgroundColour, fallback);
	}
}
