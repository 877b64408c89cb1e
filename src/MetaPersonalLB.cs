/// <summary>
/// A personal leaderboard: the top rows, the rows around the player and the player's position
/// (0-based; -1 when the player is not on it).
/// </summary>
public class MetaPersonalLB
{
	public MetaPersonalLBSlot[]	TopN;
	public MetaPersonalLBSlot[]	AroundUs;
	public int					OurPosition = -1;
}
