// Stand-in for the HockeyApp crash reporting and feedback SDK for Android: no crash reports are sent
// from here and the feedback form is not shown (it is logged); the player id the game sets is kept.
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public static string playerID;

	public static void ShowFeedbackActivity()
	{
		Debug.Log("[HockeyApp] feedback form");
	}
}
