/// <summary>
/// Checks on chat messages shared by the chat managers.
/// </summary>
public static class ChatHelpers
{
	/// <summary>
	/// A message counts only when it has a valid internal ID and a valid time stamp.
	/// </summary>
	public static bool GetIsValidMessage( MetaChatMessage message )
	{
		return ( message != null ) &&
			( (object)message.InternalID != null ) && message.InternalID.Valid() &&
			( message.TimeStamp != null ) && message.TimeStamp.IsValid();
	}
}
