using System.Collections.Generic;

/// <summary>
/// The troops a player holds: Troops[i] is a troop FID and TroopCount[i] how many of it. While
/// ShieldUntil is in the future the player's base cannot be attacked.
/// </summary>
public class MetaTroops
{
	public List<string>	Troops;
	public List<int>	TroopCount;
	public ServerTime	ShieldUntil;
}
