/// <summary>
/// The client's summary of a finished mission or PvP attack, sent as JSON with the end request.
/// </summary>
public class MetaEndMissionData
{
}
