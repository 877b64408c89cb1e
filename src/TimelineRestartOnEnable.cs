/*
 * Rewinds the TimelineController on the same GameObject to time zero each time this component is
 * enabled, the first time included.
 */
using UnityEngine;
using ZALVATIA;

public class TimelineRestartOnEnable : MonoBehaviour
{
    TimelineController controller;
    void Awake()
    {
        controller = GetComponent<TimelineController>();

    }
    void OnEnable()
    {
        if (controller != null)
        {
            controller.Time = 0;
        }
    }

    void OnDestroy()
    {
        controller = null;
    }

}
