/// <summary>
/// The server's result for a finished PvP attack; ProfileManager keeps it until the next one.
/// </summary>
public class MetaProceedEndMission
{
}
