using System;
using System.IO;
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// One entry of a content package's asset list: the asset's source path and the bundle file,
    /// relative to the package root, that holds it.
    /// </summary>
    [Serializable]
    public class AssetInfo
    {
        public string sourcePath = string.Empty;
        public string packageRoot = string.Empty;
        public string bundlePath = string.Empty;

        /// <summary>
        /// The bundle's path under the content root, e.g. "Android/00_base/Common/UI.unity3d";
        /// assets sharing a bundle share this key.
        /// </summary>
        public string BundlePath()
        {
            return packageRoot + "/" + bundlePath;
        }

        /// <summary>
        /// Folder part of bundlePath, e.g. "Common" for "Common/UI.unity3d"; empty for a bundle at
        /// the package root.
        /// </summary>
        public string BundleFolder()
        {
            int slash = bundlePath.LastIndexOf('/');
            return (slash < 0) ? string.Empty : bundlePath.Substring(0, slash);
        }

        /// <summary>
        /// File part of bundlePath, e.g. "UI.unity3d" for "Common/UI.unity3d".
        /// </summary>
        public string BundleName()
        {
            int slash = bundlePath.LastIndexOf('/');
            return (slash < 0) ? bundlePath : bundlePath.Substring(slash + 1);
        }

        /// <summary>
        /// The name the bundle is shared under: bundlePath without its file extension, the form
        /// AssetManager.LoadBundle is asked with (e.g. "Common/CommonComponents").
        /// </summary>
        public string BundleKey()
        {
            string ext = Path.GetExtension(bundlePath);
            return string.IsNullOrEmpty(ext) ? bundlePath : bundlePath.Substring(0, bundlePath.Length - ext.Length);
        }

        /// <summary>
        /// The engine type to ask the bundle for, from the source file's extension; other
        /// extensions ask for any object.
        /// </summary>
        public Type AssetType()
        {
            switch (Path.GetExtension(sourcePath).ToLowerInvariant())
            {
                case ".prefab":
                    return typeof(GameObject);
                case ".mat":
                    return typeof(Material);
                case ".png":
                case ".jpg":
                case ".tga":
                case ".psd":
                    return typeof(Texture2D);
                case ".txt":
                case ".json":
                case ".bytes":
                    return typeof(TextAsset);
                default:
                    return typeof(UnityEngine.Object);
            }
        }
    }
}
