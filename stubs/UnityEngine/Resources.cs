// Stand-in for UnityEngine.Resources (Unity engine). The game's art is not here, so a load gives a
// blank placeholder of the asked type, named after the path, and the same one again for the same path
// until it is unloaded; a type that no placeholder can be made of (abstract, or Object itself) loads
// as null. Placeholder GameObjects and components sit under an inactive holder object, as a prefab
// sits outside the scene: their scripts never run, and Instantiate gives an active copy.
// FindObjectsOfTypeAll lists every live object, inactive ones and assets included.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (loaded.TryGetValue(key, out asset) && asset) {
				return asset;
			}
			asset = Placeholder.Create(path, systemTypeInstance);
			if (asset) {
				loaded[key] = asset;
			}
			return asset;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		// The next Load of the same path makes the asset again.
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(loaded)) {
				if ((object)entry.Value == assetToUnload) {
					loaded.Remove(entry.Key);
				}
			}
		}

		// Nothing is held that could be freed: the operation is done at once.
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.isDone = true;
			return op;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in Object.AllLiveObjects()) {
				if (type.IsInstanceOfType(o)) {
					found.Add(o);
				}
			}
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) {
				typed.SetValue(found[i], i);
			}
			return (Object[])typed;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return (T[])FindObjectsOfTypeAll(typeof(T));
		}

		internal static void Reset()
		{
			loaded.Clear();
		}
	}

	// Makes the blank assets that Resources and AssetBundle give.
	internal static class Placeholder
	{
		static GameObject holder;

		internal static Object Create(string path, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)) {
				GameObject go = new GameObject(name);
				go.transform.SetParent(Holder().transform, false);
				if (type == typeof(GameObject)) {
					return go;
				}
				return type == typeof(Transform) ? go.transform : go.AddComponent(type);
			}
			if (type.IsAbstract || type == typeof(Object) || typeof(Component).IsAssignableFrom(type)) {
				return null;
			}
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor == null) {
				Debug.LogError("No blank " + type.Name + " can be made for " + path);
				return null;
			}
			Object asset = (Object)ctor.Invoke(null);
			asset.name = name;
			return asset;
		}

		// The inactive object that holds loaded prefabs outside the scene; scene loads keep it.
		static GameObject Holder()
		{
			if (!holder) {
				holder = new GameObject("Loaded assets");
				holder.SetActive(false);
				holder.dontDestroyOnLoad = true;
			}
			return holder;
		}
	}
}
