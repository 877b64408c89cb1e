/// <summary>
/// Root of a menu screen's scene, with how the screen transitions in and out: whether its
/// transition timelines run, and whether and how the shared full-screen transition covers it.
/// </summary>
public class MenuSceneRoot : SceneRoot
{
	public bool processTransitions = true;

	public bool processDefaultTransition = true;

	public bool defaultTransitionFadeTopStrip = false;

	public int defaultTransitionZIndex = 0;
}
