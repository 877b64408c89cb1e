using System;

/// <summary>
/// Loads the assets of one game asset key (e.g. "PF:path" or "SK:skin") and makes instances of
/// it. Load and Unload report to their callback with an error flag.
/// </summary>
public interface IGameAssetFactory
{
    void Load(Action<bool> del);

    void Unload(Action<bool> del);

    IGameAssetInstance Instantiate();

    IGameAssetInstance InstantiateDisabled();
}
