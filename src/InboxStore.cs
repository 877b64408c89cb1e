using System.Collections.Generic;

/// <summary>
/// The player's inbox messages, kept per inbox group in the order they arrived. A message whose
/// internal ID is already held replaces the held one.
/// </summary>
public class InboxStore
{
	List<MetaMessage>[] groups;

	public InboxStore()
	{
		groups = new List<MetaMessage>[ (int)MetaMessage.InBoxGroup.Count ];
		for( int i = 0; i < groups.Length; ++i )
		{
			groups[i] = new List<MetaMessage>();
		}
	}

	/// <summary>
	/// The messages of one group (empty for an unknown group); the list is the store's own.
	/// </summary>
	public List<MetaMessage> GetMessages( int group )
	{
		if( group < 0 || group >= groups.Length )
		{
			return new List<MetaMessage>();
		}
		return groups[group];
	}

	public void AddMessage( MetaMessage msg )
	{
		RemoveMessage( msg.InternalID );
		int group = (int)msg.Group;
		// A message filed under an unknown group goes to the default one.
		if( group < 0 || group >= groups.Length )
		{
			group = (int)MetaMessage.InBoxGroup.Default;
		}
		groups[group].Add( msg );
	}

	public void RemoveMessage( MetaID uid )
	{
		foreach( List<MetaMessage> group in groups )
		{
			group.RemoveAll( x => x.InternalID == uid );
		}
	}

	/// <summary>
	/// The held message with this internal ID, or null.
	/// </summary>
	public MetaMessage FindMessage( MetaID uid )
	{
		foreach( List<MetaMessage> group in groups )
		{
			MetaMessage msg = group.Find( x => x.InternalID == uid );
			if( msg != null )
			{
				return msg;
			}
		}
		return null;
	}
}
