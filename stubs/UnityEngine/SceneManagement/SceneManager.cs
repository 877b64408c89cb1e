// Stand-in for UnityEngine.SceneManagement (Unity engine): SceneManager, Scene and LoadSceneMode.
// Scenes are not written, so a loaded scene is empty. The load happens at the start of the next
// frame, as in the engine: in Single mode every root object not marked DontDestroyOnLoad is destroyed
// then, and the async operation is done.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		internal Scene(string name)
		{
			this.name = name;
		}

		public string name { get; private set; }

		public bool isLoaded {
			get { return name != null && SceneManager.loaded.Contains(name); }
		}

		// A loaded scene brings no objects; those made at run time go to the active scene, except
		// the ones kept across loads.
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			if (isLoaded && name == SceneManager.GetActiveScene().name) {
				foreach (GameObject go in GameObject.AllGameObjects()) {
					if (go.transform.parent == null && !go.dontDestroyOnLoad) {
						roots.Add(go);
					}
				}
			}
			return roots.ToArray();
		}
	}

	public static class SceneManager
	{
		// Names of the loaded scenes; the first is the active one. The boot scene has no name here.
		internal static List<string> loaded = new List<string> { string.Empty };

		public static Scene GetActiveScene()
		{
			return new Scene(loaded.Count > 0 ? loaded[0] : null);
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene(loaded.Contains(name) ? name : null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Device.Post(() => {
				if (mode == LoadSceneMode.Single) {
					GameObject.DestroyAll(true);
					loaded.Clear();
				}
				loaded.Add(sceneName);
				op.isDone = true;
			});
			return op;
		}

		// Null when no scene of that name is loaded, as in the engine. The scene holds no objects.
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			if (!loaded.Contains(sceneName)) {
				Debug.LogError("Scene to unload is invalid: " + sceneName);
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			Device.Post(() => {
				loaded.Remove(sceneName);
				op.isDone = true;
			});
			return op;
		}

		internal static void Reset()
		{
			loaded.Clear();
			loaded.Add(string.Empty);
		}
	}
}
