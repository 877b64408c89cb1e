/*
 * Base for notification tasks. CanBeScheduled needs a valid logged-in profile, loaded meta
 * constants and both the UserEnabled and PlatformEnabled bits, and the subclasses check it before
 * their own bits. Schedule and OnTaskAdded do nothing here. The helpers convert minutes, hours and
 * days to seconds and move a delay into an allowed hour window.
 */
using System;

using UnityEngine;

public abstract class ZALVATIANotificationTask : ZALVATIANotificationManager.INotificationTask
{
  //--------------------------------------------------------------------------

  protected ZALVATIANotificationTask ()
  {
    
  }

  //--------------------------------------------------------------------------
  // INotificationTask

  public virtual void OnTaskAdded (ZALVATIANotificationManager mgr)
  {
    
  }

  public virtual bool CanBeScheduled ()
  {
    if (!MonoSingletonAuto<ProfileManager>.ValidInstance())
    {
      return false;
    }

    // The profile's bits are read only after login has ended.
    if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus != ProfileManager.LogInStatus.Ended)
    {
      return false;
    }

    if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile() == null)
    {
      return false;
    }

    if (MetaConstsManager.metaConsts == null)
    {
      return false;
    }

    int bitmask = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs;
    const int required = ((int)ProfileManager.PushNotifIDMask.UserEnabled | (int)ProfileManager.PushNotifIDMask.PlatformEnabled);
    if ((bitmask & required) != required)
    {
      return false;
    }

    return true;
  }

  public virtual void Schedule (ZALVATIANotificationManager mgr)
  {
    
  }

  //--------------------------------------------------------------------------
  // Helpers

  protected double MinutesToSeconds (double minutes)
  {
    return (minutes * 60);
  }

  protected double HoursToSeconds (double hours)
  {
    return (hours * 60 * 60);
  }

  protected double DaysToSeconds (double days)
  {
    double hours = (days * 24);
    return HoursToSeconds(hours);
  }

  protected double GetIdealSecondsFromNow (double seconds, int minHour, int maxHour)
  {
    if (seconds <= MinutesToSeconds(30))
    {
      return seconds;
    }

    DateTime schedTime = DateTime.Now.AddSeconds(seconds);
    if ((schedTime.Hour >= minHour) && (schedTime.Hour <= maxHour))
    {
      return seconds;
    }

    int hoursRequired = 0;
    // A time before the window moves to minHour the same day, and a time after it moves to minHour
    // the next day. For example, with minHour 9 and maxHour 21, 23:40 gets 10 hours added to reach
    // 09:40, and dropping the minutes then gives 09:00.
    if (schedTime.Hour < minHour)
    {
      hoursRequired = minHour - schedTime.Hour;
    }
    else if (schedTime.Hour > maxHour)
    {
      // go to next day
      hoursRequired = (24 - schedTime.Hour) + minHour;
    }

    DateTime finalTime = schedTime.AddHours(hoursRequired);
    finalTime = new DateTime(finalTime.Year, finalTime.Month, finalTime.Day,
      finalTime.Hour, 0, 0, DateTimeKind.Local);

    return (finalTime - DateTime.Now).TotalSeconds;
  }
}
