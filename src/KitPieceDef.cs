using System;

/// <summary>
/// Kit piece settings shared by the island's building definitions: whether a battle can attack the
/// piece, and how that is read from a definition's attackableType string.
/// </summary>
public class KitPieceDef
{
	public enum Attackable
	{
		No,
		RouteOnly,
		RouteAndAdjacent
	}

	/// <summary>
	/// Reads an Attackable name, ignoring case ("no", "RouteOnly", "routeandadjacent"). Anything
	/// else gives RouteOnly, the same as a definition with no attackable type.
	/// </summary>
	public static Attackable AttackableFromString(string value)
	{
		Attackable result;
		if (value != null && Enum.TryParse<Attackable>(value.Trim(), true, out result) && Enum.IsDefined(typeof(Attackable), result))
		{
			return result;
		}
		return Attackable.RouteOnly;
	}
}
