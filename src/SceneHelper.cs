using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Adds and removes whole scenes beside the ones already loaded.
/// </summary>
public static class SceneHelper
{
	/// <summary>
	/// Loads the scene additively and ends once it is loaded; a scene already loaded is left as
	/// it is.
	/// </summary>
	public static IEnumerator LoadSceneAdditive(string sceneName)
	{
		if (SceneManager.GetSceneByName(sceneName).isLoaded)
		{
			yield break;
		}
		AsyncOperation op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		while (op != null && !op.isDone)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Starts unloading the scene with everything in it; a scene that is not loaded is ignored.
	/// </summary>
	public static void UnloadScene(string sceneName)
	{
		if (!SceneManager.GetSceneByName(sceneName).isLoaded)
		{
			return;
		}
		SceneManager.UnloadSceneAsync(sceneName);
	}
}
