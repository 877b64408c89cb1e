/// <summary>
/// A mode written as a class: subclasses override Begin, Update, LateUpdate, End, Change and
/// Shutdown.
/// </summary>
public class LogicMode : LogicModeBase
{
	public LogicMode()
	{
	}
}
