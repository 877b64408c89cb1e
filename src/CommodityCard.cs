/*
 * Declares an empty commodity card type and MetaCard amount extensions; the amount getter always
 * returns zero and the setters do nothing.
 */
using UnityEngine;

public class CommodityCard : MetaCard
{
}

public static class MetaCardExtensions
{
	public static int CommodityCardAmount(this MetaCard card)
	{
		return 0;
	}

	public static void SetCommodityCardAmount(this MetaCard card, int amount)
	{
	}

	public static void SetWeaponBasePartCardAmount(this MetaCard card, int amount)
	{
	}

	public static void SetAbilityCardAmount(this MetaCard card, int amount)
	{
	}
}
