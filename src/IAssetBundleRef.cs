/// <summary>
/// A requested asset bundle, as handed out by AssetManager.LoadBundle.
/// </summary>
public interface IAssetBundleRef
{
    /// <summary>
    /// True once the load has finished, whether or not the bundle could be opened.
    /// </summary>
    bool Loaded { get; }
}
