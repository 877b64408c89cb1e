// Stand-in for Fabric's FabricManager and Component (Fabric audio middleware): the manager is the
// scene's audio root; loaded audio components are parented under it by path and unloaded by that path.
// Audio itself is inert.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public class Component : MonoBehaviour
	{
	}

	public class FabricManager : MonoBehaviour
	{
		static FabricManager instance;

		// Loaded components by path: target + "_" + component name.
		readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

		public static FabricManager Instance {
			get { return instance; }
		}

		void Awake()
		{
			if (instance == null) {
				instance = this;
			}
		}

		void OnDestroy()
		{
			if (instance == this) {
				instance = null;
			}
		}

		// Loads the named audio asset under the target; with no asset data here, a blank object stands in.
		public bool LoadAsset(string asset, string target)
		{
			return LoadAsset(new GameObject(asset), target);
		}

		public bool LoadAsset(GameObject asset, string target)
		{
			if (asset == null) {
				return false;
			}
			string path = target + "_" + asset.name;
			GameObject old;
			if (loaded.TryGetValue(path, out old) && old != null && old != asset) {
				Object.Destroy(old);
			}
			asset.transform.SetParent(transform, false);
			loaded[path] = asset;
			return true;
		}

		public bool UnloadAsset(string path, bool immediate)
		{
			GameObject go;
			if (!loaded.TryGetValue(path, out go)) {
				return false;
			}
			loaded.Remove(path);
			if (go != null) {
				if (immediate) {
					Object.DestroyImmediate(go);
				} else {
					Object.Destroy(go);
				}
			}
			return true;
		}

		// Stops all playing events, fading over the given seconds.
		public void Stop(float fadeTime)
		{
			EventManager.Instance.StopAll();
		}
	}
}
