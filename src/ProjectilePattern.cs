using System;

[Serializable]
public class ProjectilePattern
{
    public string patternPreset;
    public float shotsPerSecond;
    public string pattern;

    // This function is a quick safe-guard against NULLs to make sure the 'someData' is never a null.
    public override string ToString()
    {
        // Null parts are skipped, so an empty pattern prints only the prefix.
        string someData = "ProjectilePattern - ";
        if (patternPreset != null)
        {
            someData += patternPreset + " : ";
        }
        if (pattern != null)
        {
            someData += pattern;
        }
        return someData;
    }
}
