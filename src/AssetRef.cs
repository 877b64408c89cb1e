using System.Collections;
using UnityEngine;

/// <summary>
/// A reference-counted handle on one asset of the content packages. Each LoadAsset takes a
/// reference and each UnloadAsset drops one; the asset, and its hold on the bundle it came from,
/// are released with the last. AssetManager keeps one AssetRef per asset path.
/// </summary>
public class AssetRef
{
    /// <summary>
    /// The handle a failed or not yet finished load leaves behind: no AssetRef at all.
    /// </summary>
    public static readonly AssetRef Nil = null;

    private ZALVATIA.AssetInfo info;
    private Object asset;
    private AssetBundleRef bundleRef;
    private int refCount;
    private int loadID;
    private bool loading;
    private bool loaded;

    public AssetRef()
    {
    }

    /// <summary>
    /// Wraps an object that is already loaded; it holds one reference.
    /// </summary>
    public AssetRef(Object loadedAsset)
    {
        asset = loadedAsset;
        loaded = true;
        refCount = 1;
    }

    /// <summary>
    /// info is null when the asset is not in the asset list; loading such an asset finishes at
    /// once with no asset.
    /// </summary>
    public void Init(ZALVATIA.AssetInfo info)
    {
        this.info = info;
    }

    /// <summary>
    /// True once the load has finished, also when it failed (Asset is then null); false again
    /// after the last reference is dropped.
    /// </summary>
    public bool Loaded
    {
        get { return loaded; }
    }

    public Object Asset
    {
        get { return asset; }
    }

    /// <summary>
    /// The asset as a prefab; null when it is not a GameObject.
    /// </summary>
    public GameObject LoadedObject
    {
        get { return asset as GameObject; }
    }

    public string AssetPath
    {
        get { return (info != null) ? info.sourcePath : string.Empty; }
    }

    public T GetAsset<T>() where T : Object
    {
        return asset as T;
    }

    /// <summary>
    /// Lets the handle stand where the engine expects the asset itself (e.g. Instantiate).
    /// </summary>
    public static implicit operator Object(AssetRef assetRef)
    {
        return (assetRef != null) ? assetRef.asset : null;
    }

    /// <summary>
    /// Takes a reference and loads the asset if it is not loaded or loading. AssetManager's load
    /// callback for this handle runs when the load finishes, at once if it already has. A
    /// synchronous request finishes a load still under way before returning; forceAsyncOverride
    /// makes a synchronous request load asynchronously.
    /// </summary>
    public void LoadAsset(bool asyncLoad, bool forceAsyncOverride)
    {
        refCount++;
        bool async = asyncLoad || forceAsyncOverride;
        if (loaded)
        {
            AssetManager.OnAssetLoaded(this);
            return;
        }
        if (loading)
        {
            if (!async)
            {
                // A synchronous request on the bundle completes its open; the extra reference is
                // handed straight back.
                bundleRef.RequestBundle(false, false);
                bundleRef.ReleaseBundle();
                FinishLoad(LoadFromBundle());
            }
            return;
        }

        if (info == null)
        {
            if (AssetManager.CanLog(AssetManager.LogLevel.Regular))
            {
                Debug.LogWarning("[ASSET] Asset not in the asset list");
            }
            FinishLoad(null);
            return;
        }

        loading = true;
        bundleRef = MonoSingletonAuto<AssetManager>.Instance.GetAssetBundleRef(info.BundleKey());
        bundleRef.RequestBundle(asyncLoad, forceAsyncOverride);
        if (async)
        {
            MonoSingletonAuto<AssetManager>.Instance.StartCoroutine(LoadAsync(loadID));
        }
        else
        {
            FinishLoad(LoadFromBundle());
        }
    }

    /// <summary>
    /// Drops a reference. The last one releases the asset and the bundle hold, and abandons a load
    /// still under way; true only then.
    /// </summary>
    public bool UnloadAsset()
    {
        if (refCount <= 0)
        {
            return false;
        }
        refCount--;
        if (refCount > 0)
        {
            return false;
        }

        loadID++;
        loading = false;
        loaded = false;
        asset = null;
        if (bundleRef != null)
        {
            bundleRef.ReleaseBundle();
            bundleRef = null;
        }
        return true;
    }

    private Object LoadFromBundle()
    {
        AssetBundle bundle = bundleRef.Bundle;
        if (bundle == null)
        {
            return null;
        }
        return bundle.LoadAsset(info.sourcePath, info.AssetType());
    }

    private IEnumerator LoadAsync(int id)
    {
        while (!bundleRef.Loaded)
        {
            yield return null;
            if (id != loadID)
            {
                yield break;
            }
        }

        AssetBundle bundle = bundleRef.Bundle;
        Object loadedAsset = null;
        if (bundle != null)
        {
            AssetBundleRequest request = bundle.LoadAssetAsync(info.sourcePath, info.AssetType());
            while (!request.isDone)
            {
                yield return null;
            }
            loadedAsset = request.asset;
        }

        // Unloaded meanwhile, or finished by a synchronous request.
        if (id != loadID || !loading)
        {
            yield break;
        }
        FinishLoad(loadedAsset);
    }

    private void FinishLoad(Object loadedAsset)
    {
        loadID++;
        loading = false;
        loaded = true;
        asset = loadedAsset;
        if (asset == null && info != null)
        {
            Debug.LogError("[ASSET] Asset could not be loaded : " + info.sourcePath);
        }
        AssetManager.OnAssetLoaded(this);
    }
}
