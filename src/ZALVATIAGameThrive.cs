/*
 * Wraps OneSignal push notifications. Init starts the SDK once per run with a handler that prints
 * opened notifications, and RegisterForPushNotifications registers on demand. SendTag and SendTags
 * forward player tags only while the shared disabled flag is false.
 */
using UnityEngine;
using System.Collections.Generic;



public sealed class ZALVATIAGameThrive : MonoSingletonAuto<ZALVATIAGameThrive> {
	
	private static bool initialised = false;
	private static string extraMessage;

	private static bool disabled = false;


	void Start () {
	}




	public void Init ( bool autoRegister = true ) {
		// extraMessage is cleared on every call, even after the first.
		extraMessage = null;

		if ( !initialised ) {
			initialised = true;

			disabled = !MetaConstsManager.metaConsts.enableGameThriveAndroid; // meta const 
			disabled = false;
			if (!disabled ) {
				// With autoRegister false, registration waits for RegisterForPushNotifications.
				OneSignal.Init ("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification, autoRegister);
								
			}
		}
	}
	
	public void RegisterForPushNotifications(){
		disabled = !MetaConstsManager.metaConsts.enableGameThriveAndroid; // meta const 
		disabled = false;

		if (!disabled ) {
			OneSignal.RegisterForPushNotifications();
		}

	
	}


	// Gets called when the player opens the notification.
	private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive) {
		
		print("GameControllerExample:HandleNotification");
		print(message);
	}
	
	
	public static void SendTag( string name , string value )
	{
		// When disabled is true, a warning is logged and the tag is not sent.
		if ( !disabled )
			OneSignal.SendTag (name, value);
		else
			Debug.LogWarning ("ZALVATIAGameThrive : SendTag called before Init");
	}
	
	
	public static void SendTags( Dictionary < string , string > tags )
	{
		// The whole dictionary goes to OneSignal in one call, under the same disabled check as
		// SendTag.
		if ( !disabled )
			OneSignal.SendTags (tags);
		else
			Debug.LogWarning ("ZALVATIAGameThrive : SendTags called before Init");
	}
	
	

}
