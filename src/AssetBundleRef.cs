using System.Collections;
using UnityEngine;

/// <summary>
/// One asset bundle file, shared by every asset loaded from it. Each request takes a reference;
/// the bundle is opened on the first and unloaded, with its assets, when the last is released.
/// </summary>
public class AssetBundleRef : IAssetBundleRef
{
    private string bundleKey = string.Empty;
    private AssetBundle bundle;
    private AssetBundleCreateRequest pendingRequest;
    private string pendingPath;
    private int refCount;
    private int loadID;
    private bool loading;

    public bool Loaded { get; private set; }

    /// <summary>
    /// The open bundle; null before loading ends or when the file could not be opened.
    /// </summary>
    public AssetBundle Bundle
    {
        get { return bundle; }
    }

    /// <summary>
    /// bundleKey names the bundle as the asset list does, with or without its package root and
    /// file extension, e.g. "Common/CommonComponents".
    /// </summary>
    public void Init(string bundleKey)
    {
        this.bundleKey = bundleKey;
    }

    /// <summary>
    /// Takes a reference and opens the bundle if it is not open or opening. A synchronous request
    /// finishes any asynchronous open still under way before returning. forceAsyncOverride makes
    /// a synchronous request open asynchronously.
    /// </summary>
    public void RequestBundle(bool asyncLoad, bool forceAsyncOverride)
    {
        refCount++;
        bool async = asyncLoad || forceAsyncOverride;
        if (Loaded)
        {
            return;
        }
        if (loading)
        {
            if (!async)
            {
                FinishNow();
            }
            return;
        }

        string path = ResolveFilePath();
        if (path == null)
        {
            Debug.LogError("[ASSET] Bundle not in the asset list : " + bundleKey);
            Loaded = true;
            return;
        }

        if (async)
        {
            loading = true;
            pendingPath = path;
            pendingRequest = AssetBundle.LoadFromFileAsync(path);
            MonoSingletonAuto<AssetManager>.Instance.StartCoroutine(LoadAsync(loadID));
        }
        else
        {
            OnOpened(AssetBundle.LoadFromFile(path), path);
        }
    }

    /// <summary>
    /// Drops a reference; the last one unloads the bundle and every asset loaded from it, an
    /// open still under way included.
    /// </summary>
    public void ReleaseBundle()
    {
        if (refCount <= 0)
        {
            return;
        }
        refCount--;
        if (refCount > 0)
        {
            return;
        }

        loadID++;
        if (loading)
        {
            // A finished open is unloaded with the rest; one still pending closes itself when done.
            bundle = pendingRequest.isDone ? pendingRequest.assetBundle : null;
            pendingRequest = null;
            loading = false;
        }
        if (bundle != null)
        {
            bundle.Unload(true);
        }
        bundle = null;
        Loaded = false;
    }

    /// <summary>
    /// The bundle file on the device: installed content lives under the persistent
    /// StreamingAssets folder, at the package root plus the bundle path. Null when the asset list
    /// does not name the bundle.
    /// </summary>
    private string ResolveFilePath()
    {
        AssetManager manager = MonoSingletonAuto<AssetManager>.Instance;
        if (manager.FileList == null)
        {
            return null;
        }
        ZALVATIA.AssetInfo info = manager.FindAssetInfoByBundle(bundleKey);
        if (info == null)
        {
            return null;
        }
        return manager.PackageBundlePath(true) + "/" + info.BundlePath();
    }

    private IEnumerator LoadAsync(int id)
    {
        AssetBundleCreateRequest request = pendingRequest;
        while (!request.isDone)
        {
            yield return null;
        }
        // A release, or a synchronous request that finished the open, has already dealt with it;
        // a bundle opened twice meanwhile is closed again.
        if (id != loadID || Loaded)
        {
            if (request.assetBundle != null && request.assetBundle != bundle)
            {
                request.assetBundle.Unload(false);
            }
            yield break;
        }
        OnOpened(request.assetBundle, pendingPath);
    }

    private void FinishNow()
    {
        // Reading assetBundle before the request is done completes it at once; should it still
        // be pending, the file is opened here instead.
        AssetBundle opened = pendingRequest.assetBundle;
        if (opened == null && !pendingRequest.isDone)
        {
            opened = AssetBundle.LoadFromFile(pendingPath);
        }
        OnOpened(opened, pendingPath);
    }

    private void OnOpened(AssetBundle opened, string path)
    {
        pendingRequest = null;
        loading = false;
        bundle = opened;
        Loaded = true;
        if (bundle == null)
        {
            Debug.LogError("[ASSET] Bundle could not be opened : " + path);
            if (MonoSingletonAuto<AssetManager>.Instance.throwOnNullBundle_FILE)
            {
                throw new System.IO.FileNotFoundException("Asset bundle could not be opened", path);
            }
        }
    }
}
