/// <summary>
/// A cartel leaderboard: the top rows, the rows around the player's cartel and its position
/// (0-based; -1 when it is not on it).
/// </summary>
public class MetaCartelLB
{
	public MetaCartelLBSlot[]	TopN;
	public MetaCartelLBSlot[]	AroundUs;
	public int					OurPosition = -1;
}
