/*
 * Keeps an on-screen debug log. Log appends lines to one static string, which grows without limit,
 * and OnGUI shows it in a full-screen scroll view.
 */
using UnityEngine;

[AddComponentMenu("Utilities/MobileDebug")]
public sealed class MobileDebug : MonoBehaviour
{
    static string debugText = string.Empty;

    public static void Log(string aText)
    {
        debugText += aText + "\n";
    }

    // Draw the debug log
    private Vector2 scrollPos;
    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        scrollPos = GUILayout.BeginScrollView(scrollPos);
        GUILayout.Label(debugText);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
