/// <summary>
/// A player the local player can chat with privately.
/// </summary>
public class MetaPrivateChatFriend
{
	public MetaID	ProfileID;
}
