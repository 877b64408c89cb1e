using UnityEngine;

public static class HockeyAppErrors
{
    // If something is very wrong and we're going to exclude it, we can kick out of the reporting loop.
    public static bool Exclude(string logString, LogType type)
    {
        // Matching is an ordinal, case-sensitive substring test; the log type is not used.
        if (logString.Contains("CollisionMeshData couldn't be created because the mesh has been marked as non-accessible"))
        {
            return true;
        }
        if (logString.Contains("An invalid object handle was used"))
        {
            return true;
        }
        return false;
    }
}
