/// <summary>
/// One player's row in a personal leaderboard. ProfileID is the player's public (analytics) ID;
/// Value is the leaderboard's own measure.
/// </summary>
public class MetaPersonalLBSlot
{
	public MetaID			ProfileID;
	public MetaUTF8String	Name;
	public int				XP;
	public int				League;
	public int				Trophies;
	public int				Value;
	public string			FaceBookID;
	public MetaID			CartelID;
	public MetaUTF8String	CartelName;
	public int				CartelIcon;
}
