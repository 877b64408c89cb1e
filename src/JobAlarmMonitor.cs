/*
 * Singleton holding a private list of fired job alarm IDs and an event whose listeners receive
 * such a list of IDs.
 */
using System.Collections.Generic;

public sealed class JobAlarmMonitor : MonoSingleton<JobAlarmMonitor>
{
  private List<string> firedJobAlarms;
  public delegate void FiredAlarmDelegate (List<string> jobIds);

  event FiredAlarmDelegate alarmListeners;
}
