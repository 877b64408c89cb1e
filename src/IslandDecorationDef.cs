using System.Collections.Generic;

/// <summary>
/// A decoration placed on islands, limited to one island type ("PvE" or "PvP") and one lighting
/// mode when those are set, with its asset paths written for all themes.
/// </summary>
[System.Serializable]
public class IslandDecorationDef
{
    public string friendlyID = string.Empty;
    public string islandType;
    public string lightingConditions;
    public string[] tokenizedAssetPathALL;

    private Dictionary<string, List<string>> resolvedAssetMap;

    /// <summary>
    /// The asset key at this LOD in the current theme; empty when the decoration has none there.
    /// Paths are resolved once, on first use.
    /// </summary>
    public string AssetKey(int loHi)
    {
        if (resolvedAssetMap == null)
        {
            resolvedAssetMap = MonoSingletonAuto<ThemeManager>.Instance.ResolveAssetPaths(tokenizedAssetPathALL, null);
        }
        string theme = MonoSingletonAuto<ThemeManager>.Instance.CurrentTheme();
        List<string> assets;
        if (theme == null || !resolvedAssetMap.TryGetValue(theme, out assets) || loHi < 0 || loHi >= assets.Count)
        {
            return string.Empty;
        }
        return assets[loHi];
    }
}
