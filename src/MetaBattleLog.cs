/// <summary>
/// One attack on the player's base. TimeStamp identifies the entry to the server (sent back as
/// its raw text to take revenge); Revenged is set once revenge has been started.
/// </summary>
public class MetaBattleLog
{
	public ServerTime	TimeStamp;
	public bool			Revenged;
}
