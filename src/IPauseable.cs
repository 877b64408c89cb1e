/// <summary>
/// An object that stops its own updates while the game is paused.
/// </summary>
public interface IPauseable
{
	void OnPause(bool doPause);
}
