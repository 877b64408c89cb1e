using System.Collections.Generic;

/// <summary>
/// A named use of assets (e.g. the shop) that records the assets loaded as its dependencies.
/// </summary>
public class AssetContext
{
    public enum Types
    {
        Shop
    }

    private static Dictionary<Types, AssetContext> contexts = new Dictionary<Types, AssetContext>();

    private List<string> dependencies = new List<string>();

    /// <summary>
    /// The one context of each type, made on first use.
    /// </summary>
    public static AssetContext Get(Types type)
    {
        AssetContext context;
        if (!contexts.TryGetValue(type, out context))
        {
            context = new AssetContext();
            contexts[type] = context;
        }
        return context;
    }

    /// <summary>
    /// Records an asset path as used by this context, once.
    /// </summary>
    public void AddDependency(string assetPath)
    {
        if (!dependencies.Contains(assetPath))
        {
            dependencies.Add(assetPath);
        }
    }
}
