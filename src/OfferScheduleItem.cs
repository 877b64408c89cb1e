/*
 * Schedules offer groups; FinishTime adds startTime plus duration, both taken as hours, to
 * startDate.
 */
using System;

public class OfferScheduleItem
{
  public string groupID;
  public DateTime startDate;
  public int startTime;
  public int duration;
  public string[] offerIDs;

  public DateTime FinishTime()
  {
    return startDate.AddHours(startTime + duration);
  }
}
