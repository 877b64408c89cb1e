/*
 * SendFireData carries the settings for a fire event. The handler delivers them by SendMessage to
 * the timeline controller's GameObject as OnFireEvent, using DontRequireReceiver so that nothing
 * errors when no component there handles it.
 */
using UnityEngine;
using System;
using ZALVATIA;



[Serializable]
public class SendFireData
{
    public enum WaitMode
    {
        None,
        RandomDelay,
        Proximity,
        DelayBulletLife,
    };

    public bool generateVolumeDamage = true;
    public bool killme = true;
    public bool generateHitFX = true;
    public float delayMin = -1.0f;
    public float delayMax = -1.0f;
    public string postWaitJumpRange = "Explode";
    public bool useActivateByLevelGFX = false;
    public WaitMode waitMode = WaitMode.None;

    public bool proximity2D = true;
    public float proximityA = 1.5f;
    public string proximityAJumpRange = "Explode";
    public float proximityB = -1.0f;
    public string proximityBJumpRange = "Explode";
    public string deployWeapon = string.Empty;
}

public class TimelineEventHandlerSendFireMessage : TimelineEventGameBase
{
    public SendFireData fireData;

    public override void FireEvent(TimelineEventCallbackData cbData)
    {
        // A null callback sends nothing.
        if (cbData != null)
        {
			if (cbData.TimelineController != null) {
				cbData.TimelineController.SendMessage("OnFireEvent", fireData, SendMessageOptions.DontRequireReceiver);
			} else {
				// Without a controller, this object's own components receive the callback data
				// itself rather than fireData.
				SendMessage("OnFireEvent", cbData, SendMessageOptions.DontRequireReceiver);
			}
        }
    }
}
