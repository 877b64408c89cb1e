/*
 * Starts Adjust attribution tracking once per run when the meta constant enables it. Two seconds
 * later it reports an event tagged with the player's analytics ID.
 */
using UnityEngine;
using System.Collections;
using System;
using com.adjust.sdk;

public sealed class ZALVATIAAdjustManager : MonoSingletonAuto<ZALVATIAAdjustManager> {



	private static bool initialised = false;

	void Start () {
	}

	public void Init () {

		if ( !initialised ) {
			// The flag is set before the enable check, so a first call made while disabled is
			// never retried.
			initialised = true;

			bool disabled = !MetaConstsManager.metaConsts.enableAdAttributionAndroid; // meta const 

			string appToken = "YOUR_ADJUST_APP_TOKEN";

			if (!disabled ) {

				// to test: AdjustEnvironment.Sandbox
				// to go live: AdjustEnvironment.Production
				
				AdjustConfig config = new AdjustConfig (appToken, AdjustEnvironment.Production);

				config.setLogLevel(AdjustLogLevel.Warn);
				// Attribution changes are routed to responseDelegate.
				config.setAttributionChangedDelegate(responseDelegate, "Adjust");

				Adjust.start(config);

				StartCoroutine(DelayInit());
			}
		}
	}

	IEnumerator DelayInit(){
		yield return new WaitForSeconds(2f);

		// The analytics ID is converted to a string, UTF-8 encoded and then Base64 encoded, and
		// the result is sent as the playerid partner parameter.
		string playerid = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(MonoSingletonAuto<ProfileManager>.Instance.GetAnalID().ToString()));
		AdjustEvent adjustEvent = new AdjustEvent("YOUR_ADJUST_EVENT_TOKEN");
		adjustEvent.addPartnerParameter("playerid", playerid);
		Adjust.trackEvent(adjustEvent);
	}


	public static void responseDelegate(AdjustAttribution responseData) {

		if ( responseData != null ) {

		
		}
	}
}
