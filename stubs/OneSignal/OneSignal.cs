// Stand-in for the OneSignal push notification SDK: there is no push service here, so registering
// and tagging only log, and no notification is ever opened (the handler is never called).
using System.Collections.Generic;
using UnityEngine;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate, bool autoRegister)
	{
		Debug.Log("[OneSignal] init" + (autoRegister ? ", registering for push notifications" : string.Empty));
	}

	public static void RegisterForPushNotifications()
	{
		Debug.Log("[OneSignal] register for push notifications");
	}

	public static void SendTag(string key, string value)
	{
		Debug.Log("[OneSignal] tag " + key + " = " + value);
	}

	public static void SendTags(Dictionary<string, string> tags)
	{
		foreach (KeyValuePair<string, string> tag in tags) {
			SendTag(tag.Key, tag.Value);
		}
	}
}
