/*
 * Schedules retention pull-reward notifications from RewardManager.PullRewards, taking entries in
 * list order and stopping once retentionPullRewardNumNotifications have been sent. Only entries
 * whose dayToPull lies beyond the current retention day count. Each is timed from the quantised
 * start of tomorrow plus dayToPull days, measured against server time. CanBeScheduled also needs
 * bit 1024 enabled by the server and not opted out in the profile, plus a non-empty reward list.
 */
using System;
using System.Collections.Generic;

public sealed class RetentionPullNotificationTask : ZALVATIANotificationTask
{
  public RetentionPullNotificationTask ()
  {

  }

  public override bool CanBeScheduled ()
  {
    if (!base.CanBeScheduled())
    {
      return false;
    }

    if ((MetaConstsManager.metaConsts.serverNotifsEnabled & 1024/*0x00000400*/) == 0)
    {
      return false;
    }

    if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs & 1024/*0x00000400*/) != 0)
    {
      return false;
    }

    List<RewardManager.RewardEntry> rewards = RewardManager.PullRewards;
    if ((rewards == null) || (rewards.Count <= 0))
    {
      return false;
    }

    return true;
  }

  public override void Schedule (ZALVATIANotificationManager mgr)
  {
    List<RewardManager.RewardEntry> rewards = RewardManager.PullRewards;
    if (rewards == null)
    {
      return;
    }

	// Find the reward day that we are currently on
    DateTime dateToday;
    DateTime dateTomorrow;
    int currentDay = RewardManager.GetRetentionDayAndQuantisedDates(out dateToday, out dateTomorrow);

    DateTime serverTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

    for (int notificationsLeft = (int)MetaConstsManager.metaConsts.retentionPullRewardNumNotifications,
      i = 0; (i < rewards.Count) && (notificationsLeft > 0); i++)
    {
      RewardManager.RewardEntry entry = rewards[i];
      if (entry != null)
      {
        if (currentDay < entry.dayToPull)
        {
          // For example, dayToPull 3 gives three days after tomorrow's quantised boundary, and 120
          // seconds are then added to the delay.
          DateTime rewardTime = dateTomorrow.AddDays(entry.dayToPull);
          double delay = (rewardTime - serverTime).TotalSeconds + 120; // +120sec so server knows to give us a free gacha

          if (delay > 0)
          {
            // Only notifications actually sent use up the budget; null, past or skipped entries do
            // not.
            notificationsLeft--;

            string text = "NOTIF_RetentionPullReward_Body";
            string action = "NOTIF_Default_Action";

            mgr.ScheduleLocalNotification("PullReward-" + entry.dayToPull, delay,
              text, action, null, NotificationDraft.Priority.Low);
          }
        }
      }
    }
  }
}
