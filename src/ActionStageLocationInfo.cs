/// <summary>
/// Holds a location's name together with its ambience and music fields, read from JSON.
/// </summary>
public class ActionStageLocationInfo
{
    public string locationName;
    public string locationAmbience;
    public string locationMusic;
}
