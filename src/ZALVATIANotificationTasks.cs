/*
 * MonoBehaviour that, on Start, registers the nine notification tasks with the notification
 * manager, including two research tasks for the WarFactory and HQTroops lists. The manager comes
 * from its singleton, or from a component on the same GameObject when the singleton returns null.
 * If neither exists, no tasks are added.
 */
using UnityEngine;

public class ZALVATIANotificationTasks : MonoBehaviour
{
  private void Start ()
  {
    InstallTasks();
  }

  private void InstallTasks ()
  {
    ZALVATIANotificationManager zalvatia = GetZALVATIANotificationManager();
    if (zalvatia != null)
    {
      zalvatia.AddTask(new PushLoginRewardNotificationTask());
      zalvatia.AddTask(new RetentionPullNotificationTask());
      zalvatia.AddTask(new FreeGachaNotificationTask());
      zalvatia.AddTask(new SquadBarracksNotificationTask());
      zalvatia.AddTask(new NotPlayedRecentlyNotificationTask());
      zalvatia.AddTask(new FinishedBuildingNotificationTask());
      zalvatia.AddTask(new FinishedSquadPromoteNotificationTask());
      zalvatia.AddTask(new FinishedResearchNotificationTask(FinishedResearchNotificationTask.ResearchType.WarFactory));
      zalvatia.AddTask(new FinishedResearchNotificationTask(FinishedResearchNotificationTask.ResearchType.HQTroops));
    }
  }

  private ZALVATIANotificationManager GetZALVATIANotificationManager ()
  {
    ZALVATIANotificationManager zalvatia = MonoSingleton<ZALVATIANotificationManager>.Instance;
    if (zalvatia != null)
    {
      return zalvatia;
    }

    zalvatia = GetComponent<ZALVATIANotificationManager>();
    return zalvatia;
  }
}
