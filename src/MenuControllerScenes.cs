/*
 * Tracks the scene groups found under this object and caches lookups into their loaded scenes'
 * root objects. The group map is built lazily from child SceneGroup components. Load and unload
 * run as coroutines that drive a SceneGroup and then rebuild the caches. After a load, the caches
 * are rebuilt once the group reports Loaded. After an unload, they are cleared, four end-of-frame
 * waits pass, and then they are rebuilt. The query methods read these caches, so they find nothing
 * while the caches are null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuControllerScenes : MonoSingleton<MenuControllerScenes>
{
	private Dictionary<string, SceneGroup> sceneGroupMap;

	// Scene Group ID -> dictionary (string/gameObject) containers
	private Dictionary<string, Dictionary<string, GameObject>> sceneGroupToRootNodesMap;

	// The above models increase in memory size fairly quickly.  We keep separate maps that
	// only contain the top-level items
	// Scene Name -> Root Node
	private Dictionary<string, GameObject> rootNodeMap;
	// Scene Name -> Root Camera
	private Dictionary<string, Camera> rootCameraMap;
	// InstanceID -> Root Node
	private Dictionary<int, GameObject> rootInstanceIDMap;

	/// <summary>
	/// Built only when null, and nothing here resets it, so SceneGroup children added after the
	/// first access are not picked up.
	/// </summary>
	private Dictionary<string, SceneGroup> SceneGroupMap
	{
		get
		{
			if (sceneGroupMap == null)
			{
				sceneGroupMap = EnumerateSceneGroups();
			}
			return sceneGroupMap;
		}
	}

	public SceneGroup AttachedSceneGroup(string id)
	{
		// An unknown ID yields null rather than a KeyNotFoundException.
		if (!SceneGroupMap.ContainsKey(id))
		{
			return null;
		}
		return sceneGroupMap[id];
	}

	/// <summary>
	/// Reads through SceneGroupMap, so the map is built on first use.
	/// </summary>
	public List<string> GroupIDsForScenes(string[] scenes)
	{
		List<string> list = new List<string>();

		// Each scene is tested against every group, so a scene listed in several groups
		// contributes each of those group IDs.
		foreach (string sceneName in scenes)
		{
			foreach (KeyValuePair<string, SceneGroup> pair in SceneGroupMap)
			{
				if (pair.Value.sceneList.Contains(sceneName))
				{
					list.AddUnique(pair.Key);
				}
			}
		}
		return list;
	}

	public IEnumerator Load(string id)
	{
		if (!SceneGroupMap.ContainsKey(id))
		{
			yield break;
		}

		SceneGroup targetGroup = SceneGroupMap[id];
		// An unknown or already loaded group returns without touching the caches.
		if (targetGroup.Loaded)
		{
			yield break;
		}

		targetGroup.LoadAsync();
		// Polls once per frame; control returns only after SceneGroup flips Loaded, and the caches
		// are rebuilt only then.
		while (!targetGroup.Loaded)
		{
			yield return null;
		}
		RefreshRootNodeCache();
	}

	public IEnumerator Unload_Async(string id, bool destroy)
	{
		if (!SceneGroupMap.ContainsKey(id))
		{
			yield break;
		}

		SceneGroupMap[id].Unload(destroy);
		// Clearing before the waits makes ScenesLoaded and SceneRootNode report nothing while the
		// unload settles, instead of returning objects that may be going away.
		ReleaseRootNodeCache();
		for (int i = 0; i < 4; ++i)
		{
			yield return Core.WaitForEndOfFrame;
		}
		RefreshRootNodeCache();
	}

	/// <summary>
	/// Same sequence as the single-group overload, applied to every group; the caches are released
	/// and rebuilt once for the whole batch.
	/// </summary>
	public IEnumerator Unload_Async(bool destroy)
	{
		foreach (KeyValuePair<string, SceneGroup> pair in SceneGroupMap)
		{
			pair.Value.Unload(destroy);
		}
		ReleaseRootNodeCache();
		for (int i = 0; i < 4; ++i)
		{
			yield return Core.WaitForEndOfFrame;
		}
		RefreshRootNodeCache();
	}

	/// <summary>
	/// Depends on rootNodeMap, which is null before the first load and during an unload wait, so
	/// calling then reports not loaded.
	/// </summary>
	public bool ScenesLoaded(string[] names)
	{
		foreach (string name in names)
		{
			if (rootNodeMap == null || !rootNodeMap.ContainsKey(name))
			{
				return false;
			}
		}
		return true;
	}

	public List<string> LoadedGroups()
	{
		List<string> list = new List<string>();

		foreach (KeyValuePair<string, SceneGroup> pair in SceneGroupMap)
		{
			if (pair.Value.Loaded)
			{
				list.Add(pair.Key);
			}
		}

		return list;
	}

	public List<string> UnloadedGroups()
	{
		List<string> list = new List<string>();

		foreach (KeyValuePair<string, SceneGroup> pair in SceneGroupMap)
		{
			if (!pair.Value.Loaded)
			{
				list.Add(pair.Key);
			}
		}

		return list;
	}

	public bool IsGroupLoaded(string name)
	{
		List<string> loadedGroups = MonoSingleton<MenuControllerScenes>.Instance.LoadedGroups();
		// True only when the name is a group ID whose SceneGroup currently reports Loaded; unknown
		// IDs give false.
		return ((loadedGroups != null) && loadedGroups.Contains(name));
	}

	#region DataEnumeration

	// Given the state of the in-scene cache, calculate a new dictionary of
	// [SceneGroupID] -> SceneGroup
	private Dictionary<string, SceneGroup> EnumerateSceneGroups()
	{
		// Passing true includes inactive children, so disabled groups are still registered. If two
		// groups share a groupID, the later one in the array overwrites the earlier one.
		SceneGroup[] sgArray = GetComponentsInChildren<SceneGroup>(true);
		Dictionary<string, SceneGroup> tempMap = new Dictionary<string, SceneGroup>(sgArray.Length);

		foreach (SceneGroup sceneGroup in sgArray)
		{
			tempMap[sceneGroup.groupID] = sceneGroup;
		}

		return tempMap;
	}

	public GameObject SceneRootNode(string name)
	{
		if (rootNodeMap == null || !rootNodeMap.ContainsKey(name))
		{
			return null;
		}
		return rootNodeMap[name];
	}

	/// <summary>
	/// These accessors hand out the live cache objects, and they return null between a release and
	/// the next refresh.
	/// </summary>
	public Dictionary<string, GameObject> RootNodeMap()
	{
		return rootNodeMap;
	}

	public Dictionary<string, Camera> RootCameraMap()
	{
		return rootCameraMap;
	}

	public Dictionary<int, GameObject> RootInstanceIDMap()
	{
		return rootInstanceIDMap;
	}

	private void ReleaseRootNodeCache()
	{
		sceneGroupToRootNodesMap = null;
		rootNodeMap = null;
		rootCameraMap = null;
		rootInstanceIDMap = null;
	}

	private void RefreshRootNodeCache()
	{
		// Must come first: the three flat maps below are all derived from
		// sceneGroupToRootNodesMap.
		sceneGroupToRootNodesMap = EnumerateGroupRoots();

		rootNodeMap = EnumerateRootNodes();
		rootCameraMap = EnumerateRootCameras();
		rootInstanceIDMap = EnumerateRootInstanceIDs();
	}

	private Dictionary<string, GameObject> EnumerateRootNodes()
	{
		Dictionary<string, GameObject> tempMap = new Dictionary<string, GameObject>(64);

		foreach (Dictionary<string, GameObject> rootMap in sceneGroupToRootNodesMap.Values)
		{
			foreach (KeyValuePair<string, GameObject> root in rootMap)
			{
				// Dictionary.Add throws ArgumentException if two groups expose the same scene
				// name, so scene names must be unique across all groups.
				tempMap.Add(root.Key, root.Value);
			}
		}
		return (tempMap);
	}

	private Dictionary<int, GameObject> EnumerateRootInstanceIDs()
	{
		Dictionary<int, GameObject> tempMap = new Dictionary<int, GameObject>(64);

		foreach (Dictionary<string, GameObject> rootMap in sceneGroupToRootNodesMap.Values)
		{
			foreach (KeyValuePair<string, GameObject> root in rootMap)
			{
				tempMap.Add(root.Value.GetInstanceID(), root.Value);
			}
		}
		return tempMap;
	}

	private Dictionary<string, Camera> EnumerateRootCameras()
	{
		Dictionary<string, Camera> tempMap = new Dictionary<string, Camera>(64);

		foreach (Dictionary<string, GameObject> rootMap in sceneGroupToRootNodesMap.Values)
		{
			foreach (KeyValuePair<string, GameObject> root in rootMap)
			{
				// Each scene maps to the camera that FindInChildren locates under a child named
				// "UI Camera".
				tempMap.Add(root.Key, Helper.FindInChildren<Camera>(root.Value, "UI Camera"));
			}
		}
		return (tempMap);
	}

	private Dictionary<string, Dictionary<string, GameObject>> EnumerateGroupRoots()
	{
		Dictionary<string, Dictionary<string, GameObject>> sceneRootMap = new Dictionary<string, Dictionary<string, GameObject>>();

		// Covers every group, loaded or not; the outer key is taken from the group itself, which
		// matches the map key set in EnumerateSceneGroups.
		foreach (KeyValuePair<string, SceneGroup> sceneGroupElem in SceneGroupMap)
		{
			string groupName = sceneGroupElem.Value.groupID;
			SceneGroup group = sceneGroupElem.Value;
			sceneRootMap[groupName] = group.CloneRootObjectMap();	// Push the current dict
		}
		return sceneRootMap;
	}

	#endregion
}
