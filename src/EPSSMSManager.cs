/*
 * Static calls that check for and open the Android SMS composer through EtceteraAndroid.
 */
using Prime31;
using UnityEngine;


public sealed class EPSSMSManager : MonoSingletonAuto<EPSSMSManager>
{
	public static bool IsSMSAvailable()
	{
		return EtceteraAndroid.isSMSComposerAvailable();
	}
	
	public static void ShowComposer(string message)
	{
		EtceteraAndroid.showSMSComposer(message);
	}
}
