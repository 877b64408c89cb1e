using UnityEngine;
using ZALVATIA;

// cheeky way to extend basic TS functionality with callbacks and not deal with dependency upon actual Game/Unity functionality
public class TimelineEventGameBase : MonoBehaviour
{
    /// <summary>
    /// Base handler called for each timeline event; subclasses react to it.
    /// </summary>
    public virtual void FireEvent(TimelineEventCallbackData cbData)
    {
    }
}
