using UnityEngine;

/// <summary>
/// Timeline event that forwards its message string to AI brains in the active building.
/// </summary>
public class AITimelineMessager : TimelineEventGameBase
 {
    public string messageString = string.Empty;

    public override void FireEvent(ZALVATIA.TimelineEventCallbackData cbData)
    {
       BuildingController currentBuilding = GunSquadGameController.Instance.GetActiveBuilding(true);

       foreach (AIBrain brain in AIBrainManager.Instance.brainList)
       {
          BuildingController brainBuilding = brain.OwnerBuilding();

          // A brain is messaged if it shares the active building, if there is no active building,
          // or if the brain has none.
          if ((currentBuilding == brainBuilding) || (currentBuilding == null) || (brainBuilding == null))
          {
             brain.OnAnimEvent_AIBrainHandler_string(messageString);
          }
       }
    }
 }
