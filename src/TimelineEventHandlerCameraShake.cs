/*
 * Timeline event handler that starts a camera shake with the configured duration and magnitude
 * when fired.
 */
using UnityEngine;
using ZALVATIA;

public class TimelineEventHandlerCameraShake : TimelineEventGameBase
{
    public float duration = 1.0f;
    public float magnitude = 1.5f;

    public override void FireEvent(TimelineEventCallbackData cbData)
    {
        CameraManager.SetShake(duration, magnitude);
    }
}
