using System.Collections.Generic;

/// <summary>
/// A notification received by the device, queued by ZALVATIANotificationManager for its listeners.
/// </summary>
public class ZALVATIANotification
{
	public enum Type
	{
		Local,
		Remote,
	}

	public Type							type;
	public Dictionary<string, string>	userInfo;

	public ZALVATIANotification( Type type, bool didResumeApp, Dictionary<string, string> userInfo )
	{
		this.type = type;
		this.userInfo = userInfo;
	}

	/// <summary>
	/// Only a notification with its user info can be dispatched, and a local one only when it
	/// carries the ID it was scheduled under.
	/// </summary>
	public bool CanBeDispatched()
	{
		if( userInfo == null )
		{
			return false;
		}
		return ( type != Type.Local ) || userInfo.ContainsKey( "ID" );
	}
}
