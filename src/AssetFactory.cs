/*
 * Builds prefab-backed asset factories and the instances they produce. The creator constructs a
 * factory type by reflection from a string, and PrefabFactory treats that string as an asset path.
 * Loading and unloading run as coroutines on the GameAssetManager singleton, and each reports
 * completion through the callback. Instantiate and InstantiateDisabled only return an instance
 * after a load has set the asset.
 */
using System;
using System.Collections;
using UnityEngine;

public class AssetFactoryCreator<T> : IGameAssetFactoryCreator where T : IGameAssetFactory
{
    public IGameAssetFactory Create(string data)
    {
        // T needs a public constructor taking a single string, because the data string is passed
        // as its only argument; without one, Activator throws.
        return Activator.CreateInstance(typeof(T), new object[] { data }) as IGameAssetFactory;
    }
}

public class PrefabFactory : IGameAssetFactory
{
    private AssetRef prefabAsset;
    private string assetPath;

    public PrefabFactory(string data)
    {
        assetPath = data;
    }

    public void Load(Action<bool> del)
    {
        MonoSingletonAuto<GameAssetManager>.Instance.StartCoroutine(LoadAsync(del));
    }

    public void Unload(Action<bool> del)
    {
        MonoSingletonAuto<GameAssetManager>.Instance.StartCoroutine(UnloadAsync(del));
    }

    public GameObject Prefab()
    {
        return prefabAsset.Asset as GameObject;
    }

    public void ApplyMaterialColours(IGameAssetInstance inst, string colourSet)
    {
    }

    public PoolObject WarmUpPool()
    {
        return null;
    }

    public IGameAssetInstance Instantiate()
    {
        // Returns null if Load has not yet run or the asset has not resolved.
        if (prefabAsset == null)
        {
            return null;
        }

        if(prefabAsset.Asset == null)
        {
            return null;
        }

        GameObject go = UnityEngine.Object.Instantiate(prefabAsset.Asset) as GameObject;
        // Ensures the clone carries a PrefabInstance so it can be returned as an
        // IGameAssetInstance.
        PrefabInstance inst = go.GetOrAddComponent<PrefabInstance>();

        return inst;
    }

    public IGameAssetInstance InstantiateDisabled()
    {
        if (prefabAsset == null)
        {
            return null;
        }

        if (prefabAsset.Asset == null)
        {
            return null;
        }

        GameObject go = Helper.InstantiateDisabled(prefabAsset.Asset as GameObject);
        PrefabInstance inst = go.GetOrAddComponent<PrefabInstance>();

        return inst;
    }

    private IEnumerator LoadAsync(Action<bool> del)
    {
        prefabAsset = AssetManager.LoadAsset(assetPath);

        // Polls once per frame until the asset manager reports the asset loaded, and only then
        // invokes the callback.
        while(!prefabAsset.Loaded)
        {
            yield return null;
        }

        del(false);
    }

    private IEnumerator UnloadAsync(Action<bool> del)
    {
        AssetManager.UnloadAsset(prefabAsset);
        del(false);
        yield break;
    }
}
