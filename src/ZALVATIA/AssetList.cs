using System;
using System.Collections.Generic;
using System.IO;

namespace ZALVATIA
{
    /// <summary>
    /// The assets of one or more content packages, with lookups by asset path and by bundle.
    /// Paths compare without regard to case, as the engine's bundle asset names do.
    /// </summary>
    [Serializable]
    public class AssetList
    {
        public List<AssetInfo> assetInfo = new List<AssetInfo>();

        private Dictionary<string, AssetInfo> assetMap;
        private Dictionary<string, List<AssetInfo>> bundleMap;

        /// <summary>
        /// Rebuilds both lookups from assetInfo. The first entry for a path wins. A bundle is found
        /// by its path under the package root, by its path under the content root, and by either
        /// without the file extension (e.g. "Common/CommonComponents").
        /// </summary>
        public void BuildAssetMaps()
        {
            assetMap = new Dictionary<string, AssetInfo>(assetInfo.Count, StringComparer.OrdinalIgnoreCase);
            bundleMap = new Dictionary<string, List<AssetInfo>>(StringComparer.OrdinalIgnoreCase);
            foreach (AssetInfo info in assetInfo)
            {
                if (!assetMap.ContainsKey(info.sourcePath))
                {
                    assetMap[info.sourcePath] = info;
                }
                foreach (string key in BundleKeys(info))
                {
                    List<AssetInfo> list;
                    if (!bundleMap.TryGetValue(key, out list))
                    {
                        list = new List<AssetInfo>();
                        bundleMap[key] = list;
                    }
                    if (!list.Contains(info))
                    {
                        list.Add(info);
                    }
                }
            }
        }

        private static IEnumerable<string> BundleKeys(AssetInfo info)
        {
            string full = info.BundlePath();
            yield return info.bundlePath;
            yield return full;
            yield return StripExtension(info.bundlePath);
            yield return StripExtension(full);
        }

        private static string StripExtension(string path)
        {
            string ext = Path.GetExtension(path);
            return string.IsNullOrEmpty(ext) ? path : path.Substring(0, path.Length - ext.Length);
        }

        private void EnsureMaps()
        {
            if (assetMap == null)
            {
                BuildAssetMaps();
            }
        }

        /// <summary>
        /// Null when the path is not in the list.
        /// </summary>
        public AssetInfo FindAsset(string asset)
        {
            EnsureMaps();
            AssetInfo info;
            assetMap.TryGetValue(asset, out info);
            return info;
        }

        /// <summary>
        /// The first asset listed in the bundle, or null.
        /// </summary>
        public AssetInfo FindAssetInfoByBundle(string bundle)
        {
            List<AssetInfo> list = FindAllAssetInfoByBundle(bundle);
            return (list.Count > 0) ? list[0] : null;
        }

        /// <summary>
        /// Every asset listed in the bundle, in list order; empty when none.
        /// </summary>
        public List<AssetInfo> FindAllAssetInfoByBundle(string bundle)
        {
            EnsureMaps();
            List<AssetInfo> list;
            if (bundleMap.TryGetValue(bundle, out list))
            {
                return new List<AssetInfo>(list);
            }
            return new List<AssetInfo>();
        }
    }
}
