/*
 * Routes events from the first TimelineController in its children, inactive ones included, to
 * every TimelineEventGameBase under each event's object, and always lets the timeline continue.
 */
using UnityEngine;
using ZALVATIA;

public class TimelineEventHandlerGeneric : MonoBehaviour, IPoolRecycleable
{
    TimelineController timelineController;

    void IPoolRecycleable.PoolObject_Warmup()
    {
    }

    public void PoolObject_Start()
    {
        // Reused pooled instances rerun Start, which reassigns the callback.
        Start();
    }

    public void PoolObject_OnDestroy()
    {
    }

    void Start()
    {
        TimelineController[] controllers = GetComponentsInChildren<TimelineController>(true);
        if (controllers != null && controllers.Length > 0)
        {
            this.timelineController = controllers[0];
            // The assignment replaces any callback already set on that controller.
            this.timelineController.EventCallback = EventCallback;
        }
    }

    TimelineEventCallbackData.ReturnType EventCallback(TimelineEventCallbackData cbData)
    {
        TimelineEventGameBase[] handlers = cbData.TimelineEvent.GetComponentsInChildren<TimelineEventGameBase>(true);
        foreach (var h in handlers)
        {
            h.FireEvent(cbData);
        }
        return TimelineEventCallbackData.ReturnType.Continue;
    }

}
