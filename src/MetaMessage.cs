/// <summary>
/// One inbox (post box) message. Its strings follow the layout of its type (see MetaMessageType);
/// Criteria, when set, is an expression the player must still meet for the message to stay.
/// </summary>
public class MetaMessage
{
	/// <summary>
	/// The inbox tabs a message can be filed in; Count is their number.
	/// </summary>
	public enum InBoxGroup
	{
		Default = 0,
		News = 1,
		Rewards = 2,
		Count = 3,
	}

	public MetaID				InternalID;
	public MetaMessageType		MsgType;
	public InBoxGroup			Group;
	public MetaUTF8String[]		Strs;
	public MetaUTF8String		Criteria;
	public ServerTime			TimeStamp;			// when sent
	public ServerTime			OpenedDate;			// when read; earlier than TimeStamp while unread
	public ServerTime			ExpiryDate;			// null or invalid when it never expires

	/// <summary>
	/// True once the message's expiry time has passed.
	/// </summary>
	public bool HasExpired()
	{
		return ( ExpiryDate != null ) && ExpiryDate.IsValid() && !ExpiryDate.IsInTheFuture();
	}

	/// <summary>
	/// The FID of the card a card message carries: its first string for a cartel gift, its third
	/// for the other card messages; null when the message has none.
	/// </summary>
	public string Card()
	{
		int index = ( MsgType == MetaMessageType.MsgTypeRequestedCard ) ? 0 : 2;
		if( Strs == null || Strs.Length <= index || Strs[index] == null )
		{
			return null;
		}
		return Strs[index].text;
	}
}
