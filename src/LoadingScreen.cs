using System.Collections;
using UnityEngine;

/// <summary>
/// The screen shown while a level's scenes load, placed in the LoadingScreen scene: loaded over
/// the current scenes before a level load, it shows the level's title for titleDuration seconds
/// and is unloaded once the level is in.
/// </summary>
public class LoadingScreen : MonoSingleton<LoadingScreen>
{
	public const string SceneName = "LoadingScreen";

	public float titleDuration = 1.5f;

	/// <summary>
	/// Loads the screen's scene.
	/// </summary>
	public static IEnumerator Load(string levelName)
	{
		yield return SceneHelper.LoadSceneAdditive(SceneName);
	}

	/// <summary>
	/// Unloads the screen's scene; ends the frame after.
	/// </summary>
	public static IEnumerator Unload()
	{
		SceneHelper.UnloadScene(SceneName);
		yield return null;
	}

	/// <summary>
	/// Shows the level title, ending when it has been up titleDuration seconds of unscaled time.
	/// </summary>
	public IEnumerator RunTitleAnimation()
	{
		float shown = 0f;
		while (shown < titleDuration)
		{
			yield return null;
			shown += Time.unscaledDeltaTime;
		}
	}
}
