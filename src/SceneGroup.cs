using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A set of scenes loaded and unloaded together (a level, the front end, a group of menu
/// screens). It keeps the root object of each loaded scene by scene name. Unloading without
/// destroy keeps the scenes resident with their roots switched off, so a later load only switches
/// them back on.
/// </summary>
public class SceneGroup : MonoBehaviour
{
	public string groupID = string.Empty;

	public List<string> sceneList = new List<string>();

	private Dictionary<string, GameObject> rootObjectMap = new Dictionary<string, GameObject>();
	private bool loaded;
	private bool loading;
	private bool resident;
	private int loadID;

	public bool Loaded
	{
		get { return loaded; }
	}

	/// <summary>
	/// Starts loading every scene of the group not loaded yet; Loaded turns true when all are in.
	/// Does nothing while loaded or loading.
	/// </summary>
	public void LoadAsync()
	{
		if (loaded || loading)
		{
			return;
		}
		loading = true;
		// Runs on the asset manager, so a group on an inactive object still loads.
		MonoSingletonAuto<AssetManager>.Instance.StartCoroutine(Load_Async(loadID));
	}

	private IEnumerator Load_Async(int id)
	{
		if (resident)
		{
			// The scenes never left: their roots only need switching back on.
			resident = false;
			ActivateRootNodes(true, false);
			yield return null;
		}
		else
		{
			foreach (string sceneName in sceneList)
			{
				if (string.IsNullOrEmpty(sceneName))
				{
					continue;
				}
				yield return SceneHelper.LoadSceneAdditive(sceneName);
				if (id != loadID)
				{
					yield break;
				}
				GameObject root = FindSceneRoot(sceneName);
				if (root != null)
				{
					rootObjectMap[sceneName] = root;
				}
			}
		}

		if (id != loadID)
		{
			yield break;
		}
		loading = false;
		loaded = true;
	}

	/// <summary>
	/// A scene's root is its top object named after the scene, else its first top object; an empty
	/// scene has none.
	/// </summary>
	private static GameObject FindSceneRoot(string sceneName)
	{
		Scene scene = SceneManager.GetSceneByName(sceneName);
		if (!scene.isLoaded)
		{
			return null;
		}
		GameObject[] roots = scene.GetRootGameObjects();
		foreach (GameObject root in roots)
		{
			if (root.name == sceneName)
			{
				return root;
			}
		}
		return (roots.Length > 0) ? roots[0] : null;
	}

	/// <summary>
	/// With destroy the scenes are unloaded and their roots forgotten; without it they stay
	/// resident, roots switched off. Either way the group stops counting as loaded, and a load
	/// still under way is abandoned.
	/// </summary>
	public void Unload(bool destroy = true)
	{
		bool wasLoaded = loaded;
		loadID++;
		loading = false;
		loaded = false;
		if (destroy)
		{
			resident = false;
			rootObjectMap.Clear();
			foreach (string sceneName in sceneList)
			{
				if (!string.IsNullOrEmpty(sceneName))
				{
					SceneHelper.UnloadScene(sceneName);
				}
			}
		}
		else if (wasLoaded)
		{
			// A load abandoned before it finished is not resident: the next load picks up the
			// scenes already in and loads the rest.
			resident = true;
			ActivateRootNodes(false, false);
		}
	}

	/// <summary>
	/// A copy of the scene name to root object map of the loaded scenes; empty when unloaded.
	/// </summary>
	public Dictionary<string, GameObject> CloneRootObjectMap()
	{
		if (!loaded)
		{
			return new Dictionary<string, GameObject>();
		}
		return new Dictionary<string, GameObject>(rootObjectMap);
	}

	/// <summary>
	/// Switches every scene root on or off; with children, each root's direct children too.
	/// </summary>
	public void ActivateRootNodes(bool state, bool children)
	{
		foreach (GameObject root in rootObjectMap.Values)
		{
			if (root == null)
			{
				continue;
			}
			root.SetActive(state);
			if (children)
			{
				for (int i = 0; i < root.transform.childCount; i++)
				{
					root.transform.GetChild(i).gameObject.SetActive(state);
				}
			}
		}
	}
}
