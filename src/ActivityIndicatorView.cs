/// <summary>
/// The device's own busy spinner, shown over the game at a point given as fractions of the screen.
/// The device view does not exist here; the spinner's state and place are kept.
/// </summary>
public static class ActivityIndicatorView
{
	static bool active;
	static float positionX;
	static float positionY;

	public static bool IsActive
	{
		get { return active; }
	}

	public static void StartActivityIndicator(float x, float y)
	{
		positionX = x;
		positionY = y;
		active = true;
	}

	public static void StopActivityIndicator()
	{
		active = false;
	}
}
