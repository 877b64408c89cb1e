using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-placed list of the game's scene groups (the front end, its menu scenes, the levels),
/// held as SceneGroup components on this object and its children and found by group ID.
/// </summary>
public class LevelData : MonoSingleton<LevelData>
{
	private Dictionary<string, SceneGroup> sceneGroupMap;

	/// <summary>
	/// Null when no group has this ID. Groups are gathered, inactive ones included, on the first
	/// call and again when an ID is not found, so groups added later are picked up.
	/// </summary>
	public SceneGroup GetSceneGroup(string groupID)
	{
		SceneGroup group;
		if (sceneGroupMap != null && sceneGroupMap.TryGetValue(groupID, out group) && group != null)
		{
			return group;
		}
		sceneGroupMap = new Dictionary<string, SceneGroup>();
		foreach (SceneGroup sceneGroup in GetComponentsInChildren<SceneGroup>(true))
		{
			// A later group with the same ID replaces an earlier one.
			sceneGroupMap[sceneGroup.groupID] = sceneGroup;
		}
		sceneGroupMap.TryGetValue(groupID, out group);
		return group;
	}
}
