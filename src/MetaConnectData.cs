/// <summary>
/// Reply to Connect: whether maintenance is scheduled, and when the server goes down and is up again.
/// </summary>
public class MetaConnectData
{
	public bool			ScheduleDown;
	public ServerTime	DownDateTime;
	public ServerTime	UpDateTime;
}
