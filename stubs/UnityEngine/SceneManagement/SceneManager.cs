// Stand-in for UnityEngine.SceneManagement (Unity engine): SceneManager, Scene and LoadSceneMode.
// Scenes are not written, so a loaded scene is empty. The load happens at the start of the next
// frame, as in the engine: in Single mode every root object not marked DontDestroyOnLoad is destroyed
// then, sceneLoaded is raised (the host makes the scene's objects there), and the async operation is
// done.
using System.Collections.Generic;
using UnityEngine.Events;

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
		// the ones kept across loads and the ones moved to another scene.
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			if (isLoaded) {
				foreach (GameObject go in GameObject.AllGameObjects()) {
					if (go.transform.parent == null && !go.dontDestroyOnLoad && (go.scene ?? SceneManager.GetActiveScene().name) == name) {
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

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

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
				if (sceneLoaded != null) {
					sceneLoaded(new Scene(sceneName), mode);
				}
				op.isDone = true;
			});
			return op;
		}

		// The host puts a loaded scene's objects in it, so that they go when it is unloaded.
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			go.scene = scene.name;
		}

		// Null when no scene of that name is loaded, as in the engine. The objects moved to the scene
		// are destroyed with it.
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			if (!loaded.Contains(sceneName)) {
				Debug.LogError("Scene to unload is invalid: " + sceneName);
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			Device.Post(() => {
				foreach (GameObject go in new Scene(sceneName).GetRootGameObjects()) {
					Object.DestroyImmediate(go);
				}
				loaded.Remove(sceneName);
				op.isDone = true;
			});
			return op;
		}

		internal static void Reset()
		{
			sceneLoaded = null;
			loaded.Clear();
			loaded.Add(string.Empty);
		}
	}
}
