/// <summary>
/// Reply carrying the member list of a cartel.
/// </summary>
public class CardMessageResponseCartelMembers
{
	public MetaCartelMember[]	Members;
}
