using UnityEngine;

using System;

public sealed class NotPlayedRecentlyNotificationTask : ZALVATIANotificationTask
{
  public NotPlayedRecentlyNotificationTask ()
  {

  }

  public override bool CanBeScheduled ()
  {
    if (!base.CanBeScheduled())
    {
      return false;
    }

    if ((MetaConstsManager.metaConsts.serverNotifsEnabled & 1/*0x00000001*/) == 0)
    {
      return false;
    }

    if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs & 1/*0x00000001*/) != 0)
    {
      return false;
    }

    // Both comeback arrays must be present, because Schedule pairs text[i] with days[i].
    if (MetaConstsManager.metaConsts.comebackNotifText == null)
    {
      return false;
    }

    if (MetaConstsManager.metaConsts.comebackNotifDays == null)
    {
      return false;
    }

    return true;
  }

  public override void Schedule (ZALVATIANotificationManager mgr)
  {
    int maxText = MetaConstsManager.metaConsts.comebackNotifText.Length;
    if (maxText != MetaConstsManager.metaConsts.comebackNotifDays.Length)
    {
      UnityEngine.Debug.LogError("[ZALVATIANotificationTask] Size of comebackNotifText[] != comebackNotifDays[]");
      // If the lengths differ, only the shorter length of pairs is scheduled, and the error is
      // logged.
      maxText = Mathf.Min(maxText, MetaConstsManager.metaConsts.comebackNotifDays.Length);
    }

    for (int i = 0; i < maxText; ++i)
    {
      string text = MetaConstsManager.metaConsts.comebackNotifText[i];
      double maxDays = MetaConstsManager.metaConsts.comebackNotifDays[i];

		// Take the current date and add the specified number of days to it
      DateTime time = System.DateTime.Now.AddDays(maxDays);

		// Make this new time be at exactly 12pm on the day in question
      DateTime newTime = new DateTime(time.Year, time.Month, time.Day, 12, 0, 0, DateTimeKind.Local);

		// Calculate the amount of seconds between now and the new locked-in time
      double seconds = (newTime - System.DateTime.Now).TotalSeconds;
      // Because the time is pinned to noon, a 0-day entry scheduled after midday comes out
      // negative and is dropped. For example, 0 days at 15:00 gives noon today, which is -3 hours.
      if (seconds > 0)
      {
        // The IDs are indexed by position, so rescheduling reuses "Comeback-0", "Comeback-1" and
        // so on.
        mgr.ScheduleLocalNotification("Comeback-" + i, seconds, text, "NOTIF_Default_Action", null, NotificationDraft.Priority.Low);
      }
    }
  }
}
