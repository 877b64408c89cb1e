// Stand-in for UnityEngine.AssetBundle, AssetBundleRequest, AssetBundleCreateRequest and Caching
// (Unity engine). A bundle file that exists opens (one that doesn't gives null, as in the engine), but
// its content is not read: an asset loaded from it is a blank placeholder of the asked type, as
// Resources gives. The async forms complete on the next frame.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		AssetBundle()
		{
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) {
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			bundle.name = Path.GetFileName(path);
			return bundle;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			Device.Post(() => {
				request.assetBundle = LoadFromFile(path);
				request.Complete();
			});
			return request;
		}

		public Object LoadAsset(string name, Type type)
		{
			string key = type.FullName + ":" + name;
			Object asset;
			if (!loaded.TryGetValue(key, out asset) || !asset) {
				asset = Placeholder.Create(name, type);
				loaded[key] = asset;
			}
			return asset;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			Device.Post(() => {
				request.asset = LoadAsset(name, type);
				request.Complete();
			});
			return request;
		}

		// Closes the bundle; with true, the assets loaded from it are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) {
				foreach (Object asset in loaded.Values) {
					Component part = asset as Component;
					if (asset) {
						DestroyImmediate(part != null ? part.gameObject : asset);
					}
				}
			}
			loaded.Clear();
			DestroyImmediate(this);
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest()
		{
		}

		public Object asset { get; internal set; }

		internal void Complete()
		{
			isDone = true;
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest()
		{
		}

		public AssetBundle assetBundle { get; internal set; }

		internal void Complete()
		{
			isDone = true;
		}
	}

	// The engine's cache of downloaded bundles; this stand-in downloads into none.
	public static class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}
	}
}
