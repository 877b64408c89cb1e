/*
 * Counts logged exceptions and shows the total on screen. Awake registers HandleException as the
 * log callback, and OnGUI draws the running count every GUI pass.
 */
using UnityEngine;

public sealed class ExceptionHandler : MonoSingletonAuto<ExceptionHandler>
{
    int m_ExceptionCount;

    void Awake()
    {
        Application.RegisterLogCallback(HandleException);
    }

    void HandleException(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            ++m_ExceptionCount;
            // Re-logging at LogType.Log does not increase the count, because only
            // LogType.Exception is counted.
            Debug.Log(string.Format("{0}: {1}\n{2}", type, condition, stackTrace));
        }
    }

    void OnGUI()
    {
        GUILayout.Label(string.Format("Exception Count: {0}", m_ExceptionCount));
    }
}
