/// <summary>
/// One member of a cartel. ProfileID is the member's public (analytics) ID, compared with
/// ProfileManager.GetAnalID(); InternalID names the membership in rank changes.
/// </summary>
public class MetaCartelMember
{
	public MetaID			InternalID;
	public MetaID			ProfileID;
	public MetaUTF8String	Name;
	public MetaCartelRank	Rank;
	public int				XP;
	public int				League;
	public int				Trophies;
	public int				VIPTokens;
	public string			FaceBookID;
	public ServerTime		LastActive;
}
