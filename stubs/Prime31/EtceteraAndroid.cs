// Stand-in for Prime31's Etcetera plugin for Android (native dialogs, composers, web view, review page,
// local notifications). There is no device here: each call logs what it would show or schedule; an
// alert is answered on the next frame as dismissed (alertCancelledEvent), and no notification is ever
// delivered, as none is tapped.
using System;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroidManager
	{
		// Some events answer device events that never happen here, so nothing raises them.
#pragma warning disable 0067
		public static event Action<string> alertButtonClickedEvent;
		public static event Action alertCancelledEvent;
		public static event Action<string> notificationReceivedEvent;
#pragma warning restore 0067

		internal static void RaiseAlertCancelled()
		{
			if (alertCancelledEvent != null) {
				alertCancelledEvent();
			}
		}
	}

	public static class EtceteraAndroid
	{
		public static void showAlert(string title, string message, string positiveButton)
		{
			Debug.Log("[Etcetera] alert: " + title + ": " + message + " [" + positiveButton + "]");
			Device.Post(EtceteraAndroidManager.RaiseAlertCancelled);
		}

		public static void showAlert(string title, string message, string positiveButton, string negativeButton)
		{
			Debug.Log("[Etcetera] alert: " + title + ": " + message + " [" + positiveButton + "] [" + negativeButton + "]");
			Device.Post(EtceteraAndroidManager.RaiseAlertCancelled);
		}

		public static void openReviewPageInPlayStore(bool openAppStorePageIfUnavailable)
		{
			Debug.Log("[Etcetera] open the store's review page");
		}

		// No SMS service on this host.
		public static bool isSMSComposerAvailable()
		{
			return false;
		}

		public static void showSMSComposer(string body)
		{
			Debug.Log("[Etcetera] SMS composer: " + body);
		}

		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
		{
			Debug.Log("[Etcetera] e-mail composer: to " + toAddress + ", subject " + subject + ": " + text);
		}

		public static void showWebView(string url)
		{
			Debug.Log("[Etcetera] web view: " + url);
		}

		// Would report a notification the player tapped to open the game; none is tapped here.
		public static void checkForNotifications()
		{
		}

		public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
		{
			Debug.Log("[Etcetera] notification " + requestCode + " in " + secondsFromNow + " s: " + title + ": " + subtitle);
			return requestCode;
		}

		public static void cancelNotification(int notificationId)
		{
			Debug.Log("[Etcetera] cancel notification " + notificationId);
		}

		public static void cancelAllNotifications()
		{
			Debug.Log("[Etcetera] cancel all notifications");
		}
	}
}
