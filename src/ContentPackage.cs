using System;

/// <summary>
/// A content package's manifest (contentinfo.txt): its id, build stamp, the assets it holds and
/// the platforms it is copied to and decompressed on.
/// </summary>
[Serializable]
public class ContentPackage
{
    public string packageID = string.Empty;

    /// <summary>
    /// DateTime.ToBinary of the build, as an Int64 string.
    /// </summary>
    public string buildTime = "0";

    public string buildVersion = string.Empty;

    public ZALVATIA.AssetList assetList = new ZALVATIA.AssetList();

    /// <summary>
    /// Built platform names (e.g. "Android", "iPhone") the package is installed on.
    /// </summary>
    public string[] deployPlatforms = new string[0];

    /// <summary>
    /// Built platform names whose bundles are shipped compressed and unpacked on install.
    /// </summary>
    public string[] compressPlatforms = new string[0];
}
