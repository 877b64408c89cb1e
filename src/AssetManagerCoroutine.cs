using System;
using System.Collections;

/// <summary>
/// Asset loads to wait on from a coroutine: each call runs on the asset manager and hands the
/// loaded handle, or null when the asset could not be loaded, to a callback.
/// </summary>
public class AssetManagerCoroutine
{
    private static AssetManagerCoroutine instance;

    public static AssetManagerCoroutine Get()
    {
        if (instance == null)
        {
            instance = new AssetManagerCoroutine();
        }
        return instance;
    }

    /// <summary>
    /// Loads asynchronously; yield on the result to wait for the callback. A failed load drops its
    /// reference before the callback gets null.
    /// </summary>
    public UnityEngine.Coroutine LoadAsset(string path, Action<AssetRef> del)
    {
        return MonoSingletonAuto<AssetManager>.Instance.StartCoroutine(LoadAsset_Async(path, del));
    }

    private IEnumerator LoadAsset_Async(string path, Action<AssetRef> del)
    {
        AssetRef assetRef = AssetManager.LoadAsset(path, true);
        while (!assetRef.Loaded)
        {
            yield return null;
        }
        if (assetRef.Asset == null)
        {
            AssetManager.UnloadAsset(assetRef);
            del(AssetRef.Nil);
            yield break;
        }
        del(assetRef);
    }
}
