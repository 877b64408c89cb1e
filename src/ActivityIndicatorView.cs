/// <summary>
/// The device's own busy spinner, shown over the game at a point given as fractions of the screen.
/// The device view does not exist here: nothing is shown.
/// </summary>
public static class ActivityIndicatorView
{
	public static void StartActivityIndicator(float x, float y)
	{
	}

	public static void StopActivityIndicator()
	{
	}
}
