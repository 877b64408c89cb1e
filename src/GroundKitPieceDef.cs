/// <summary>
/// Describes a ground kit piece that can inherit assets from a base piece named by baseID. The base
/// definition and the per-theme asset paths are both looked up lazily and cached.
/// </summary>
[System.Serializable]
public class GroundKitPieceDef {
    public string friendlyID = string.Empty;
    public string shortID = string.Empty;
    public string baseID;
    public bool canBuildOn = true;
    public bool requiresScaling = true;
    public string[] tokenizedAssetPathALL;
    
    GroundKitPieceDef baseDefinition;
    System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> resolvedAssetMap;

    public GroundKitPieceDef BaseDefinition() {
        // A piece with no baseID is its own base. If the lookup returns null, nothing is cached
        // and it is tried again on the next call.
        if (baseDefinition == null) {
            if(string.IsNullOrEmpty(baseID)) {
                baseDefinition = this;
            }
            else {
                baseDefinition = MonoSingletonAuto<LevelBuilder>.Instance.FindKitPieceGround(baseID);
            }
        }
        return baseDefinition;
    }
    
    public string AssetKey(int loHi) {
        if(string.IsNullOrEmpty(baseID)) {
            return string.Empty;
        }
        if(resolvedAssetMap == null) {
            // The map is built once, from this piece's tokenized paths together with its base's,
            // and is then indexed by theme name.
            resolvedAssetMap = MonoSingletonAuto<ThemeManager>.Instance.ResolveAssetPaths(tokenizedAssetPathALL, BaseDefinition().tokenizedAssetPathALL);
        }
        var theme = MonoSingletonAuto<ThemeManager>.Instance.CurrentTheme();
        // A theme that is not in the map throws KeyNotFoundException. loHi selects an entry from
        // that theme's list.
        var assets = resolvedAssetMap[theme];
        return assets[loHi];
    }
}
