using System.Collections;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Lists the scenes that stay loaded for the whole session; LoadGlobalScenes loads those named by
	/// the prefab's GlobalSceneData, then tells ProjectGlobals.
	/// </summary>
	public sealed class GlobalSceneData : MonoBehaviour
	{
		public string[] scenes = new string[0];

		public static bool GlobalScenesReady { get; private set; }

		public static IEnumerator LoadGlobalScenes(GameObject prefab)
		{
			GlobalScenesReady = false;
			GlobalSceneData data = prefab != null ? prefab.GetComponent<GlobalSceneData>() : null;
			if (data != null)
			{
				foreach (string scene in data.scenes)
				{
					yield return SceneHelper.LoadSceneAdditive(scene);
				}
			}
			ProjectGlobals.OnGlobalScenesLoaded();
			GlobalScenesReady = true;
		}
	}
}
