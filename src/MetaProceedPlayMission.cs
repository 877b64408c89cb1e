/// <summary>
/// The server's go-ahead for a StartMission request; ProfileManager keeps it until the next one.
/// </summary>
public class MetaProceedPlayMission
{
}
