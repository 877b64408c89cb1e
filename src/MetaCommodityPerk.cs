using System.Collections.Generic;

/// <summary>
/// Reads commodity amounts (a ProfileManager.CommoditySummary's Stock or Capacity) by the
/// commodity's name without its "commodity" prefix, e.g. "Gold".
/// </summary>
public static class MetaCommodityPerk
{
	/// <summary>
	/// The amount held under name; 0 when there is none.
	/// </summary>
	public static int Value( Dictionary<string, int> amounts, string name )
	{
		int amount;
		if( amounts != null && amounts.TryGetValue( name, out amount ) )
		{
			return amount;
		}
		return 0;
	}
}
