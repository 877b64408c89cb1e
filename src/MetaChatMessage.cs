/// <summary>
/// One chat message, identified by its internal ID and stamped with the time it was posted.
/// </summary>
public class MetaChatMessage
{
	public MetaID		InternalID;
	public ServerTime	TimeStamp;
}
