/// <summary>
/// One cartel's row in a cartel leaderboard.
/// </summary>
public class MetaCartelLBSlot
{
	public MetaID			CartelID;
	public MetaUTF8String	CartelName;
	public int				CartelIcon;
	public int				NumMembers;
	public int				Trophies;
	public int				XP;
}
