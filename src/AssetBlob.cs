using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A set of assets loaded and released together, e.g. the weapons or projectiles of a level. It
/// holds one reference on each asset from LoadAndYield until Unload.
/// </summary>
public class AssetBlob
{
    private List<string> assetPaths = new List<string>();
    private Dictionary<string, AssetRef> assetRefs = new Dictionary<string, AssetRef>();

    public AssetBlob()
    {
    }

    public AssetBlob(IEnumerable<string> assetNames)
    {
        foreach (string assetName in assetNames)
        {
            AddAsset(assetName);
        }
    }

    /// <summary>
    /// Adds a path to load; empty and repeated paths are ignored.
    /// </summary>
    public void AddAsset(string assetPath)
    {
        if (string.IsNullOrEmpty(assetPath) || assetPaths.Contains(assetPath))
        {
            return;
        }
        assetPaths.Add(assetPath);
    }

    /// <summary>
    /// The handles of the assets loaded so far, in the order they were added.
    /// </summary>
    public AssetRef[] AssetRefArray
    {
        get
        {
            return assetPaths.Where(x => assetRefs.ContainsKey(x)).Select(x => assetRefs[x]).ToArray();
        }
    }

    /// <summary>
    /// Null when the path was not added or not loaded yet.
    /// </summary>
    public AssetRef GetAssetRef(string assetPath)
    {
        AssetRef assetRef;
        if (assetPath == null || !assetRefs.TryGetValue(assetPath, out assetRef))
        {
            return null;
        }
        return assetRef;
    }

    /// <summary>
    /// Loads every added asset not loaded yet and ends when all have finished. Synchronous loads
    /// give up a frame after each asset so a long list does not stall one frame; asynchronous ones
    /// are all started before waiting.
    /// </summary>
    public IEnumerator LoadAndYield(bool asyncLoad)
    {
        List<AssetRef> started = new List<AssetRef>();
        foreach (string assetPath in assetPaths.ToArray())
        {
            if (assetRefs.ContainsKey(assetPath))
            {
                continue;
            }
            AssetRef assetRef = AssetManager.LoadAsset(assetPath, asyncLoad);
            assetRefs[assetPath] = assetRef;
            started.Add(assetRef);
            if (!asyncLoad)
            {
                yield return null;
            }
        }

        foreach (AssetRef assetRef in started)
        {
            // An Unload meanwhile ends the wait.
            while (!assetRef.Loaded && assetRefs.ContainsValue(assetRef))
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Drops this blob's reference on each loaded asset; the paths stay, so it can be loaded again.
    /// </summary>
    public void Unload()
    {
        foreach (AssetRef assetRef in assetRefs.Values)
        {
            AssetManager.UnloadAsset(assetRef);
        }
        assetRefs.Clear();
    }
}
