/*
 * Singleton holding a private event whose listeners take no arguments, for a fired alarm.
 */
using UnityEngine;

public class DailyPlayAlarmMonitor : MonoSingleton<DailyPlayAlarmMonitor>
{
  public delegate void FiredAlarmDelegate ();

  event FiredAlarmDelegate alarmListeners;
}
