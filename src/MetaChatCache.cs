using System.Collections.Generic;

/// <summary>
/// The client's view of one chat room: the hash of the last state the server sent and the
/// message lists of the last reply. When made to keep all, messages instead holds the whole
/// conversation, with each reply's deletions, modifications and additions applied to it.
/// </summary>
public class MetaChatCache
{
	public string					chatHash = string.Empty;
	public List<MetaChatMessage>	messages = new List<MetaChatMessage>();
	public List<MetaChatMessage>	delMessages = new List<MetaChatMessage>();
	public List<MetaChatMessage>	modMessages = new List<MetaChatMessage>();
	public List<MetaChatMessage>	newMessages = new List<MetaChatMessage>();

	bool	keepAll;

	public MetaChatCache( bool keepAll )
	{
		this.keepAll = keepAll;
	}

	public void DeltaChatMessages( MetaChatMessageAll reply )
	{
		if( reply == null )
		{
			return;
		}
		chatHash = reply.Hash ?? string.Empty;
		delMessages = ToList( reply.Del );
		modMessages = ToList( reply.Mod );
		newMessages = ToList( reply.New );
		if( !keepAll )
		{
			messages = ToList( reply.All );
			return;
		}
		// A fresh page replaces the history; then the changes are applied by internal ID.
		if( reply.All != null )
		{
			messages = ToList( reply.All );
		}
		foreach( MetaChatMessage msg in delMessages )
		{
			messages.RemoveAll( x => x.InternalID == msg.InternalID );
		}
		foreach( MetaChatMessage msg in modMessages )
		{
			int index = messages.FindIndex( x => x.InternalID == msg.InternalID );
			if( index >= 0 )
			{
				messages[index] = msg;
			}
		}
		foreach( MetaChatMessage msg in newMessages )
		{
			messages.RemoveAll( x => x.InternalID == msg.InternalID );
			messages.Add( msg );
		}
	}

	static List<MetaChatMessage> ToList( MetaChatMessage[] list )
	{
		return ( list != null ) ? new List<MetaChatMessage>( list ) : new List<MetaChatMessage>();
	}
}
