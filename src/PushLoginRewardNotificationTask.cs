using System;
using System.Collections.Generic;

public sealed class PushLoginRewardNotificationTask : ZALVATIANotificationTask
{
  public PushLoginRewardNotificationTask ()
  {

  }

  public static List<RewardEntry> pushRewards = new List<RewardEntry>();

  public override bool CanBeScheduled ()
  {
    if (!base.CanBeScheduled())
    {
      return false;
    }

    if (!MetaConstsManager.metaConsts.enablePushLoginRewards)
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

    if ((pushRewards == null) || (pushRewards.Count == 0))
    {
      return false;
    }

    return true;
  }

  public override void Schedule (ZALVATIANotificationManager mgr)
  {
    // This fixed UTC anchor is the start of cycle 0. Changing it shifts every reward boundary.
    DateTime NotificationsDecayDay = new DateTime(2016,1,23,0,0,0, DateTimeKind.Utc);
    DateTime serverTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

	// Find out how many hours in the past our notification decay day was
    double totalHours = Math.Floor((serverTime - NotificationsDecayDay).TotalHours);

	// Work out how many cycles have occurred based on the repeatHours value
    int currentCycleIndex = (int)(totalHours / MetaConstsManager.metaConsts.pushLoginRewardRepeatHours);

	// Work out the number of that cycle we should be showing first. (+1 to skip the next one from first)
    int firstRewardIndex =
      currentCycleIndex + 1 + (int)MetaConstsManager.metaConsts.pushLoginRewardNotifyMissedCycles;

	// Work out how many hours should have passed from the beginning
    double totalHoursPassed = firstRewardIndex * MetaConstsManager.metaConsts.pushLoginRewardRepeatHours;
	
	// Find when that reward index should have happened
    DateTime firstRewardTime = NotificationsDecayDay.AddHours(totalHoursPassed);

	// And find the seconds until that happens
    double secondsFromNow = (firstRewardTime - serverTime).TotalSeconds + 300; // +300sec so server knows to give us a reward

    // Example: with repeatHours 24, 100.5 hours since the anchor gives floor 100, so cycle 4. With
    // missedCycles 0, the first index is 5, at hour 120, which is 19.5 hours plus 300 seconds from
    // now.
    int notificationsRequired = (int)MetaConstsManager.metaConsts.pushLoginRewardNumNotifications;
    string action = TextManager.Msg("NOTIF_Default_Action");
    for (int nextNotification = 0; nextNotification < notificationsRequired; ++nextNotification)
    {
      if (secondsFromNow > 0)
      {
        // The reward message wraps around pushRewards, so the index cycles through the list no
        // matter how many notifications are asked for.
        int rewardID = (firstRewardIndex + nextNotification) % pushRewards.Count;
        RewardEntry entry = pushRewards[rewardID];

        string text = TextManager.Msg(entry.pushMsg);
        mgr.ScheduleLocalNotification("pushReward-" + nextNotification, secondsFromNow, 
          text, action, null, NotificationDraft.Priority.Low, true);
      }
      
      // Add time for the next one
      firstRewardTime = firstRewardTime.AddHours(MetaConstsManager.metaConsts.pushLoginRewardRepeatHours);
      // Each further notification comes one repeat period later. Entries whose time is already
      // past still advance the timeline but are not scheduled.
      secondsFromNow += HoursToSeconds(MetaConstsManager.metaConsts.pushLoginRewardRepeatHours);
    }
  }

#region Data

  public static int EnumerateData ()
  {
    return 1; // force only 1 download
  }

  public static void LoadData ()
  {
    MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("PushLoginRewards.JSON", (string data) => {
      // This replaces the whole list once the file arrives. Until then, CanBeScheduled rejects the
      // task because the list is empty.
      pushRewards = ZALVATIAJson.ToObject<List<RewardEntry>, ListRewardEntry>(data, ZALVATIAJson.JsonLib.UnityJson);
    });
  }

#endregion

[System.Serializable]
  public sealed class RewardEntry
  {
    public string[] reward;
    public string pushMsg;
  }

  public class ListRewardEntry
  {
    public List<RewardEntry> data;
  }
}
