using System.Collections.Generic;

/// <summary>
/// The private chat: the chat cache of the player's private messages plus the friends they can
/// write to.
/// </summary>
public class MetaPrivateChatCache : MetaChatCache
{
	public List<MetaPrivateChatFriend>	friends = new List<MetaPrivateChatFriend>();

	public MetaPrivateChatCache( bool keepAll ) : base( keepAll )
	{
	}

	/// <summary>
	/// Adds friends from a server reply; a friend already known by ProfileID is replaced.
	/// </summary>
	public void AddFriends( List<MetaPrivateChatFriend> newFriends )
	{
		if( newFriends == null )
		{
			return;
		}
		foreach( MetaPrivateChatFriend friend in newFriends )
		{
			int index = friends.FindIndex( x => x.ProfileID == friend.ProfileID );
			if( index >= 0 )
			{
				friends[index] = friend;
			}
			else
			{
				friends.Add( friend );
			}
		}
	}
}
