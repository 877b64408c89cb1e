/// <summary>
/// A cartel (clan) as the server describes it.
/// </summary>
public class MetaCartel
{
	/// <summary>
	/// Who may join. AnyoneCanJoin (also called Open) joins at once; InviteOnly needs a request.
	/// </summary>
	public enum Accessibility
	{
		AnyoneCanJoin = 0,
		Open = AnyoneCanJoin,
		InviteOnly = 1,
	}

	public MetaID			InternalID;
	public MetaUTF8String	Name;
	public MetaUTF8String	Motto;
	public int				Icon;
	public Accessibility	Access;
	public int				MinTrophies;			// trophies needed to join
	public int				NumMembers;
	public int				Trophies;				// the members' trophies together
	public int				MaxVIPToken;
	public ServerTime		HaloCartel;				// the cartel's halo lasts until this time; null if none
}
