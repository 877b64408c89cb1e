/*
 * Keeps a process-wide registry of loaded assets and asset bundles, and installs the content they
 * come from into the persistent data folder. Static LoadAsset, UnloadAsset and FindAsset wrappers
 * forward to the singleton instance. The instance caches one AssetRef per asset name and one
 * AssetBundleRef per bundle path, and resolves names through fileList, which exists only after
 * UpdatePatchContent or UpdateContent has built it. UpdateContent downloads each package's
 * contentinfo.txt and its bundle files through WWW into StreamingAssets under persistentDataPath,
 * then rereads the installed descriptors to rebuild fileList. UpdatePatches_Async drives a
 * LibPatchApply.Apply step loop: it downloads patch files on request, reports progress through
 * PatchApplyStatus callbacks, and restarts from an empty version after a non-IO step error. Folder
 * names depend on Application.platform through two lazily built lookup tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public sealed class AssetManager : MonoSingletonAuto<AssetManager> {
    /// <summary>
    /// Folder names returned by PackagePlatformSuffix; they become the platform segment in every
    /// package path and URL built by ContentInfo and the install code.
    /// </summary>
    public const string StandaloneOSXFolder = "OSX";
    public const string StandaloneWindowsFolder = "Windows";
    public const string iOSFolder = "iOS";
    public const string AndroidFolder = "Android";
    public const string WP8Folder = "WP8";
    public const string WSAFolder = "WSA";

    /// <summary>
    /// Name of a file under persistentDataPath that the private UpdateContent deletes, if present,
    /// before installing anything.
    /// </summary>
    public static readonly string dataValidationName = "DataValidate.JSON";

    public int TotalRemoteFiles { get; private set; }
    public int CompletedRemoteFiles { get; private set; }

    /// <summary>
    /// Matching is exact and case-sensitive, so any string other than the three listed leaves
    /// loadPolicy at its current value, which starts as fileOnly.
    /// </summary>
    public void SetLoadPolicy(string policy) {
        if(policy == "mixed")
            loadPolicy = LoadPolicy.mixed;
        if(policy == "fileOnly")
            loadPolicy = LoadPolicy.fileOnly;
        if(policy == "wwwOnly")
            loadPolicy = LoadPolicy.wwwOnly;
    }

    /// <summary>
    /// Compares enum order None &lt; Regular &lt; Verbose; with loggingLevel Regular, CanLog(None)
    /// and CanLog(Regular) are true and CanLog(Verbose) is false.
    /// </summary>
    public static bool CanLog(LogLevel testLevel) {
        return testLevel <= MonoSingletonAuto<AssetManager>.Instance.loggingLevel;
    }

    /// <summary>
    /// Runs when the singleton is created. It turns bundle use on, overriding the false field
    /// default, so both content update methods do real work instead of reporting
    /// successNothingToDo.
    /// </summary>
    public override void OnCreate()
    {
        useAssetBundles = true;
        // Clears Unity's asset bundle cache on every creation, so no cached bundle survives from
        // an earlier run of the process.
        UnityEngine.Caching.CleanCache();
    }

    /// <summary>
    /// Returns a new array copied from the registry at call time; adding or removing assets later
    /// does not change an array already handed out.
    /// </summary>
    public AssetRef[] AssetRefArray {
        get {
            return this.assetReferences.Values.ToArray();
        }
    }

    public AssetBundleRef[] BundleRefArray {
        get {
            return this.bundleReferences.Values.ToArray();
        }
    }

    /// <summary>
    /// Ignores its argument and returns 0 in every case.
    /// </summary>
    public static int lsof(int log=1)
    {
        return 0;
    }

    public ZALVATIA.AssetList FileList {
        get {
            return this.fileList;
        }
    }

    /// <summary>
    /// The four LoadAsset entry points differ only in argument order, callback and the
    /// forceAsyncOverride flag, and all go through LoadAssetI; this one registers a null callback,
    /// clearing any earlier one for the same AssetRef.
    /// </summary>
    public static AssetRef LoadAsset(string asset, bool asyncLoad = true)
    {
        return AssetManager.Instance.LoadAssetI(asset,null,asyncLoad,false);
    }

    /// <summary>
    /// The only entry point that passes true for forceAsyncOverride to AssetRef.LoadAsset.
    /// </summary>
    public static AssetRef LoadAssetForceAsync(string asset, bool asyncLoad) {
        return AssetManager.Instance.LoadAssetI(asset, null, asyncLoad, true);
    }

    public static AssetRef LoadAsset(string asset,AssetLoadedDelegate del, bool asyncLoad)
    {
        return AssetManager.Instance.LoadAssetI(asset,del,asyncLoad,false);
    }

    /// <summary>
    /// Same call as the overload above with asyncLoad and the callback in the other order.
    /// </summary>
    public static AssetRef LoadAsset(string asset, bool asyncLoad, AssetLoadedDelegate del) {
        return AssetManager.Instance.LoadAssetI(asset, del, asyncLoad, false);
    }

    /// <summary>
    /// Loads asynchronously and records the asset as a dependency of the context.
    /// </summary>
    public static AssetRef LoadAssetDependency(string asset, AssetContext context)
    {
        context.AddDependency(asset);
        return AssetManager.Instance.LoadAssetI(asset, null, true, false);
    }

    /// <summary>
    /// Starts loading an asset straight from its bundle, outside the AssetRef bookkeeping; the
    /// bundle stays open. Null when the asset is not listed or its bundle cannot be opened.
    /// </summary>
    public static AssetBundleRequest LoadAssetAsync(string asset)
    {
        // FileList is null until one of the content update methods has run; the check makes the
        // method return null then instead of throwing.
        ZALVATIA.AssetInfo info = (AssetManager.Instance.FileList != null) ? AssetManager.Instance.FindAssetInfo(asset) : null;
        if( info == null ) {
            return null;
        }
        AssetBundleRef bRef = AssetManager.Instance.GetAssetBundleRef(info.BundleKey());
        // Passes false where LoadBundleI passes its asyncLoad flag, so the bundle is requested
        // with async loading off before Bundle is read on the next line.
        bRef.RequestBundle(false, false);
        return (bRef.Bundle != null) ? bRef.Bundle.LoadAssetAsync(info.sourcePath, info.AssetType()) : null;
    }

    /// <summary>
    /// Frees an asset got from LoadAssetAsync.
    /// </summary>
    public static void UnloadAssetXXX(UnityEngine.Object asset)
    {
        if( asset != null ) {
            Resources.UnloadAsset(asset);
        }
    }

    /// <summary>
    /// Returns false when the name was never loaded through LoadAssetI; otherwise returns whatever
    /// AssetRef.UnloadAsset reports.
    /// </summary>
    public static bool UnloadAsset(string asset)
    {
        return AssetManager.Instance.UnloadAssetI(asset);
    }

    public static bool UnloadAsset(AssetRef asset)
    {
        return AssetManager.Instance.UnloadAssetI(asset);
    }

    /// <summary>
    /// Shares the bundle cache with AssetRef loading, so a bundle requested here and one needed by
    /// an asset are the same AssetBundleRef instance.
    /// </summary>
    public static IAssetBundleRef LoadBundle(string bundle, bool asyncLoad)
    {
        return AssetManager.Instance.LoadBundleI(bundle,asyncLoad);
    }

    /// <summary>
    /// Looks only at assets already requested through LoadAsset; an asset that is in the file list
    /// but never loaded gives null.
    /// </summary>
    public static AssetRef FindAsset(string asset)
    {
        AssetRef   asset2;
        AssetManager.Instance.assetReferences.TryGetValue(asset,out asset2);
        return asset2;
    }

    /// <summary>
    /// Checks the installed file list, not the loaded registry, and needs FileList to have been
    /// built first, since FindAsset is called on it directly.
    /// </summary>
    public static bool AssetExists(string asset)
    {
        var info = AssetManager.Instance.FileList.FindAsset(asset);
        var exists = (info != null);
        return exists;
    }

    /// <summary>
    /// Ordinal, case-sensitive substring match on the registry key; when several keys contain the
    /// fragment, the first in dictionary enumeration order is returned.
    /// </summary>
    public static AssetRef FindAssetByPartialPath(string asset) {
        foreach( KeyValuePair<string, AssetRef> kvp in AssetManager.Instance.assetReferences ) {
            if( kvp.Key.Contains(asset) ) {
                return kvp.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns every listed asset whose sourcePath contains the fragment, in file-list order; an
    /// empty array means no match.
    /// </summary>
    public static ZALVATIA.AssetInfo[] FindAssetInfoByPartialPath(string asset) {
        List<ZALVATIA.AssetInfo> list = new List<ZALVATIA.AssetInfo>();
        foreach( ZALVATIA.AssetInfo kvp in AssetManager.Instance.fileList.assetInfo ) {
            if( kvp.sourcePath.Contains(asset) ) {
                list.Add(kvp);
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Creates and registers an AssetRef the first time a name is seen and reuses it afterwards, so
    /// repeated loads of one name share state. Init receives whatever FindAssetInfo returned, which
    /// is null when the name is not in the file list.
    /// </summary>
    private AssetRef LoadAssetI(string asset,AssetLoadedDelegate del, bool asyncLoad, bool forceAsyncOverride)
    {
        ZALVATIA.AssetInfo   info        = AssetManager.Instance.FindAssetInfo(asset);
        AssetRef        assetRef;
        AssetManager.Instance.assetReferences.TryGetValue(asset,out assetRef);
        if( assetRef == null ) {
            assetRef = new AssetRef();
            assetRef.Init(info);
            assetReferences.Add(asset,assetRef);
        }

        // Replaces any callback stored for this AssetRef, so only the most recent caller's
        // delegate fires when the load completes.
        RegisterOnLoadCallback(assetRef,del);
        assetRef.LoadAsset(asyncLoad, forceAsyncOverride);
        return assetRef;
    }

    private IAssetBundleRef LoadBundleI(string bundle, bool asyncLoad)
    {
        AssetBundleRef  bRef = GetAssetBundleRef(bundle);
        bRef.RequestBundle(asyncLoad,false);

        return bRef;
    }

    /// <summary>
    /// Same create-once pattern as assetReferences: the path is the cache key, and Init runs only
    /// when the entry is first made.
    /// </summary>
    public AssetBundleRef GetAssetBundleRef(string bundlePath)
    {
        AssetBundleRef    bundleRef;
        bundleReferences.TryGetValue(bundlePath,out bundleRef);
        if( bundleRef == null ) {
            bundleRef = new AssetBundleRef();
            bundleRef.Init(bundlePath);
            bundleReferences.Add(bundlePath,bundleRef);
        }
        return bundleRef;
    }

    private bool UnloadAssetI(AssetRef asset)
    {
        return asset.UnloadAsset();
    }

    private bool UnloadAssetI(string asset)
    {
        AssetRef    asset2;
        assetReferences.TryGetValue(asset,out asset2);
        if( asset2 == null ) {
            return false;
        }
        return UnloadAssetI(asset2);
    }

    /// <summary>
    /// Needs FileList to be built; both it and AssetInfoExists call into the list without a null
    /// check.
    /// </summary>
    public ZALVATIA.AssetInfo FindAssetInfo(string asset)
    {
        ZALVATIA.AssetInfo   info  = FileList.FindAsset(asset);
        return (info);
    }

    public bool AssetInfoExists(string asset)
    {
        var info = FileList.FindAsset(asset);
        return (info != null);
    }

    public ZALVATIA.AssetInfo FindAssetInfoByBundle(string asset)
    {
        ZALVATIA.AssetInfo info  = FileList.FindAssetInfoByBundle(asset);
        return (info);
    }

    public List<ZALVATIA.AssetInfo> FindAllAssetInfoByBundle(string asset) {
        List<ZALVATIA.AssetInfo> info = FileList.FindAllAssetInfoByBundle(asset);
        return info;
    }

    public static int GetNumAssets()
    {
        // Counts every entry across all packages merged into fileList, including several entries
        // that point at the same bundle.
        return AssetManager.Instance.FileList.assetInfo.Count;
    }

    public static ZALVATIA.AssetInfo GetAssetInfoAtIndex(int idx)
    {
        return AssetManager.Instance.FileList.assetInfo[idx];
    }

    /// <summary>
    /// Asset name to AssetRef, filled by LoadAssetI and never pruned in this class; unloading goes
    /// through the AssetRef and leaves the entry in place.
    /// </summary>
    private Dictionary<string,AssetRef>            assetReferences  = new Dictionary<string,AssetRef>();
    private Dictionary<string,AssetBundleRef>      bundleReferences = new Dictionary<string, AssetBundleRef>();
    /// <summary>
    /// At most one delegate per AssetRef; entries are overwritten on each load call and nulled, not
    /// removed, by ReleaseOnLoadCallback.
    /// </summary>
    private Dictionary<AssetRef,AssetLoadedDelegate>    onLoadDelegates  = new Dictionary<AssetRef,AssetLoadedDelegate>();

    private ZALVATIA.AssetList                               fileList;
    public bool                                  useAssetBundles = false;
    public delegate void AssetLoadedDelegate(AssetRef assetRef);
    public enum LoadPolicy {mixed=0,fileOnly,wwwOnly}
    public enum LogLevel {None,Regular,Verbose}
    /// <summary>
    /// Starts as fileOnly and changes only through SetLoadPolicy or direct assignment.
    /// </summary>
    public LoadPolicy   loadPolicy          = LoadPolicy.fileOnly;
    public LogLevel     loggingLevel        = LogLevel.None;
    public int          streamingWWWBundleCount    = 0;
    public bool         throwOnNullBundle_FILE = false;
    public bool fallbackToWWWLoader = false;

    private void RegisterOnLoadCallback(AssetRef assetRef,AssetLoadedDelegate del)
    {
        onLoadDelegates[assetRef] = del;
    }

    /// <summary>
    /// Keeps the key and stores null, so a later OnAssetLoaded finds the entry but calls nothing.
    /// </summary>
    private void ReleaseOnLoadCallback(AssetRef assetRef)
    {
        if( onLoadDelegates.ContainsKey(assetRef) ) {
            onLoadDelegates[assetRef] = null;
        }
    }

    /// <summary>
    /// Looks up the delegate registered for this AssetRef and calls it if it is not null; the
    /// delegate stays registered afterwards, so a second notification calls it again.
    /// </summary>
    public static void OnAssetLoaded(AssetRef assetRef)
    {
        AssetLoadedDelegate del;
        AssetManager.Instance.onLoadDelegates.TryGetValue(assetRef,out del);
        if( del != null ) {
            del(assetRef);
        }
    }

    /// <summary>
    /// The trailing slash matters: the RemoteFile constructor appends packageRoot straight after
    /// this root with no separator of its own.
    /// </summary>
    private static string ResolveDataPathRoot()
    {
        return DeviceDataFolder() + "/StreamingAssets/";
    }

    private static string DeviceDataFolder()
    {
        return Application.persistentDataPath;
    }

    public string GetArchivePath()
    {
        return String.Empty;
    }

    private string expansionFilePath = String.Empty;
    private string mainOBBPath       = String.Empty;
    private string apkPath           = String.Empty;

    public enum ContentUpdateResult { none, successNothingToDo, successComplete, successStartingInstall, errorGeneric, errorFile }

    private Dictionary<string, ContentPackage> installedContentPackageMap = new Dictionary<string, ContentPackage>();
    /// <summary>
    /// Rebuilds fileList from packages already on disk under StreamingAssets/platform, without any
    /// download. Each id in localContent names a subfolder holding a contentinfo.txt.
    /// </summary>
    public IEnumerator UpdatePatchContent(string[] localContent, string platform, Action<ContentUpdateResult> del)
    {
        if(useAssetBundles == false) {
            del(ContentUpdateResult.successNothingToDo);
            yield break;
        }

        string installRoot = DeviceDataFolder() + "/StreamingAssets/" + platform;

        // Convert list of id's (filename in ID.index) to named ContentDeployment
        List<ContentPackage> deployedPackages = EnumerateDeployedContentPackages(localContent, installRoot);

        // The list is replaced, not merged, so assets from packages that were not listed in this
        // call disappear from lookups.
        fileList = new ZALVATIA.AssetList();
        foreach(ContentPackage pkg in deployedPackages) {
            fileList.assetInfo.AddRange(pkg.assetList.assetInfo);
        }
        fileList.BuildAssetMaps();

        // Reports successComplete even when no package descriptor was found and fileList is empty.
        del(ContentUpdateResult.successComplete);
    }

    /// <summary>
    /// Returns "0" both when PatchVersion.txt is missing and when reading or parsing it throws for
    /// any reason, including a null parse result, whose .version read throws inside the try.
    /// </summary>
    public string ReadPatchDataVersion(string platform)
    {
        string installRoot = DeviceDataFolder() + "/StreamingAssets/" + platform;
        string resolvedPath = installRoot + "/PatchVersion.txt";
        if (System.IO.File.Exists(resolvedPath) == false)
        {
            return "0";
        }

        // Don't flow exceptions upward, just perform guaranteed default recovery
        try
        {
            string json = System.IO.File.ReadAllText(resolvedPath);
            PatchDataVersion ver = ZALVATIAJson.ToObject<PatchDataVersion>(json, ZALVATIAJson.JsonLib.UnityJson);
            return ver.version;
        }
        catch (Exception)
        {
            return "0";
        }
    }

    public class PatchDataVersion
    {
        public string version;
    }

    /// <summary>
    /// versionMap entries read "from:to", and each one needs a colon or parts[1] throws. With
    /// entries "3:5" and "0:5", installed "3" returns ("3","5"); installed "4" falls back to the
    /// "0" entry, ("0","5"); with neither match the result is two empty strings.
    /// </summary>
    public KeyValuePair<string, string> ResolvePatchUpdatePath(string installedVersion, string filterVersion, string[] versionMap)
    {
        List<KeyValuePair<string, string>> vList = new List<KeyValuePair<string, string>>();

        // An empty filterVersion keeps every transition; otherwise only transitions whose target
        // equals it are considered, so filter "6" on the map above leaves nothing and returns the
        // empty pair.
        bool filterVersions = filterVersion != String.Empty;

        foreach (string transition in versionMap)
        {
            string[] parts = transition.Split(':');
            if (filterVersions)
            {
                if (parts[1] != filterVersion)
                {
                    continue;
                }
            }
            vList.Add(new KeyValuePair<string, string>(parts[0], parts[1]));
        }

        foreach (KeyValuePair<string, string> kvp in vList)
        {
            if (kvp.Key == installedVersion)
            {
                return kvp;
            }
        }
        foreach( KeyValuePair<string,string> kvp in vList ) {
            if( kvp.Key == "0" ) {
                return kvp;
            }
        }
        return new KeyValuePair<string,string>(String.Empty,String.Empty);
    }

    /// <summary>
    /// Missing descriptors are skipped silently, so the result can be shorter than ids or empty.
    /// </summary>
    private List<ContentPackage> EnumerateDeployedContentPackages(string[] ids, string pathRoot)
    {
        pathRoot = FixPath(pathRoot);
        List<ContentPackage> result = new List<ContentPackage>();
        foreach (string packageID in ids)
        {
            string resolvedPath = pathRoot + "//" + packageID;
            ContentPackage pkg = LoadDeployedContentPackage(FixPath(resolvedPath));
            if (pkg != null)
            {
                result.Add(pkg);
            }
        }

        return (result);
    }

    /// <summary>
    /// Bytes are decoded as ASCII, so any byte above 127 turns into '?' before the JSON parser sees
    /// it.
    /// </summary>
    private ContentPackage LoadDeployedContentPackage(string rootPath)
    {
        string manifestPath = rootPath + "/contentinfo.txt";
        if (File.Exists(manifestPath) == false) { return null; }

        byte[] bytes = File.ReadAllBytes(manifestPath);
        byte[] jsonbytes = bytes;
        string json = System.Text.Encoding.ASCII.GetString(jsonbytes, 0, jsonbytes.Length);

        ContentPackage pkg = ZALVATIAJson.ToObject<ContentPackage>(json, ZALVATIAJson.JsonLib.LitJson);
        return (pkg);
    }

    /// <summary>
    /// Converts backslashes to forward slashes only; doubled slashes are left as they are.
    /// </summary>
    private string FixPath(string path)
    {
        return path.Replace("\\", "/");
    }

    /// <summary>
    /// Local packages are queued before remote ones; because installs run one after another and
    /// stop at the first failure, a failing local package keeps every remote package from being
    /// tried.
    /// </summary>
    public IEnumerator UpdateContent(string[] localContent, string[] remoteContent, string remoteContentBaseURL, Action<ContentUpdateResult> del)
    {
        if (useAssetBundles == false) {
            del(ContentUpdateResult.successNothingToDo);
            yield break;
        }

        List<ContentInfo> contentInfo = new List<ContentInfo>();
        contentInfo.AddRange(ResolveLocalContentPackages(localContent));
        contentInfo.AddRange(ResolveRemoteContentPackages(remoteContent, remoteContentBaseURL));
        yield return StartCoroutine(UpdateContent(contentInfo, del));
    }

    /// <summary>
    /// Returns true to install. It returns false only for a local package recorded as complete
    /// whose descriptor in installedContentPackageMap is not newer than the installed build. Both
    /// build times are decimal strings of DateTime binary values, decoded with FromBinary and
    /// compared.
    /// </summary>
    private bool CheckContentPackage(ContentInfo info, List<InstalledContentInfo> installedInfoList)
    {
        bool doInstall = true;
        bool doClean = true;

        InstalledContentInfo installedInfo = installedInfoList.Find(x => x.packageID == info.id);
        ContentPackage contentPackage = null;
        if( info.remote == false ) {
            if( (installedInfo != null) && (installedInfo.contentComplete == true) ) {
                // Reads the map with the indexer, so a package marked complete but absent from
                // installedContentPackageMap throws KeyNotFoundException.
                contentPackage = installedContentPackageMap[info.id];
                long inst_time = Int64.Parse(installedInfo.packageBuildTime);
                long pkg_time  = Int64.Parse(contentPackage.buildTime);
                DateTime inst     = DateTime.FromBinary(inst_time);
                DateTime pkg      = DateTime.FromBinary(pkg_time);
                int      result   = pkg.CompareTo(inst);
                if( result <= 0 ) {
                    doInstall = false;
                }
            }
        }
        return (doInstall);
    }

    /// <summary>
    /// Fetches the package descriptor from sourceURL, stores it in installedContentPackageMap, then
    /// downloads each distinct bundle and the descriptor itself to the device. It reports exactly
    /// one result through del and records the package as installed only after every file succeeded.
    /// </summary>
    private IEnumerator InstallContentPackage(ContentInfo info, List<InstalledContentInfo> installedInfoList, Action<ContentUpdateResult> del)
    {
        System.Diagnostics.Stopwatch timer   = new System.Diagnostics.Stopwatch();
        timer.Start();

        bool doInstall   = true;
        bool doClean     = true;
        InstalledContentInfo installedInfo = installedInfoList.Find(x => x.packageID == info.id);
        ContentPackage contentPackage = null;

        // Download package descriptor into memory
        string json = String.Empty;
        byte[] bytes = new byte[0];

        string contentInfoURL = info.sourceURL + "/contentinfo.txt";
        // The loop yields one frame at a time until the request finishes; a WWW error ends the
        // install with errorFile before anything is written.
        using (WWW www = new WWW(contentInfoURL)) {
            while (www.isDone == false) {
                yield return null;
            }
            if (string.IsNullOrEmpty(www.error) == false) {
                Debug.LogError("WWW error - " + www.error);
                del(ContentUpdateResult.errorFile);
                yield break;
            }
            bytes = www.bytes;
        }

        byte[] jsonbytes = bytes;
        json = System.Text.Encoding.ASCII.GetString(jsonbytes, 0, jsonbytes.Length);

        contentPackage = ZALVATIAJson.ToObject<ContentPackage>(json, ZALVATIAJson.JsonLib.LitJson);
        if (contentPackage == null) {
            del(ContentUpdateResult.errorFile);
            yield break;
        }
        // Stored before any download, so a package whose later file download fails still stays in
        // the map.
        installedContentPackageMap[contentPackage.packageID] = contentPackage;

        // Check if desired platform is supported for copy of this content package
        string platform = RuntimePlatformToBuiltPlatform(Application.platform);
        // The built-platform name from RuntimePlatformToBuiltPlatform must appear in
        // deployPlatforms for any copy to happen, and in compressPlatforms for bundles to be
        // decompressed while being written.
        bool doCopy = System.Array.FindIndex(contentPackage.deployPlatforms, x => x == platform) >= 0;

        // Check if desired platform is supported for decompression of copied content package
        bool doDecompress = System.Array.FindIndex(contentPackage.compressPlatforms, x => x == platform) >= 0;

        // UpdateContent treats every result except successComplete as a stop, so
        // successNothingToDo here also ends the whole update.
        if (doCopy == false)
        {
            del(ContentUpdateResult.successNothingToDo);
            yield break;
        }

        List<RemoteFile> remoteFiles = new List<RemoteFile>();
        // Strips "/id" and then "/suffix" from the package URL to get the shared root; for example
        // "base/Android/pkgA" with id pkgA and suffix Android becomes "base". Replace removes
        // every occurrence, not just the trailing one.
        string remoteContentRootURL = info.sourceURL.Replace("/"+info.id,string.Empty).Replace("/"+PackagePlatformSuffix(),string.Empty);
        normalisedContentProgress   = 1.0f;
        // Keyed by bundle path so that several assets packed in one bundle produce a single
        // download.
        Dictionary<string,RemoteFile> assetInfoToRemoteFileMap = new Dictionary<string, RemoteFile>(8192);

        foreach (ZALVATIA.AssetInfo assetInfo in contentPackage.assetList.assetInfo)
        {
            if (assetInfoToRemoteFileMap.ContainsKey(assetInfo.BundlePath())==false)
            {
                assetInfoToRemoteFileMap[assetInfo.BundlePath()] = new RemoteFile(assetInfo, remoteContentRootURL, ResolveDataPathRoot(), doDecompress);
            }
        }
        Debug.Log("Enumerate and redirect assets : "+(timer.ElapsedMilliseconds / 1000.0f)+"s");
        RemoteFileContext downloadContext = new RemoteFileContext();

        remoteFiles.AddRange(assetInfoToRemoteFileMap.Values);

        // Add a copy of the contentDescriptor json file
        remoteFiles.Add(new RemoteFile(contentInfoURL, PackageBundlePath(true) + "/" + PackagePlatformSuffix() + "/" + contentPackage.packageID, "contentinfo.txt", false));

        // Progress rises by 1/count after each successful file; with four files it reads 0.25,
        // 0.5, 0.75 and 1.0, and it stays at its last value if a file fails.
        normalisedContentProgress = 0.0f;
        foreach (RemoteFile rf in remoteFiles)
        {
            yield return StartCoroutine(rf.DownloadLocal_Async(downloadContext));
            if (rf.Error == true)
            {
                del(ContentUpdateResult.errorFile);
                yield break;
            }
            normalisedContentProgress += 1.0f / remoteFiles.Count;
        }
        Debug.Log("Installed all assets : "+(timer.ElapsedMilliseconds / 1000.0f)+"s");
        // Any earlier record for this package is replaced, so the list holds at most one entry per
        // package ID from this method.
        if (installedInfo != null)
        {
            installedInfoList.Remove(installedInfo);
        }
        installedInfo = new InstalledContentInfo(contentPackage, info);
        installedInfoList.Add(installedInfo);

        del(ContentUpdateResult.successComplete);
    }

    /// <summary>
    /// One file to fetch over WWW and write to a device path, decompressing it while writing when
    /// the package's platform is listed in compressPlatforms.
    /// </summary>
    private class RemoteFile
    {
        private string remoteFile;
        private string deviceFolder;
        private string deviceFile;
        private bool compressed;

        /// <summary>
        /// Used for single named files such as the package descriptor; deviceFile is folder plus
        /// "/" plus the given name.
        /// </summary>
        public RemoteFile(string _remoteFilename, string _deviceFolder,string _deviceFilename,bool _compressed)
        {
            remoteFile = _remoteFilename;
            deviceFolder = _deviceFolder;
            deviceFile = deviceFolder + "/"+_deviceFilename;
            compressed = _compressed;

            Error = false;
        }

        /// <summary>
        /// Builds the URL as remoteRoot/packageRoot/bundlePath and the device path as deviceRoot
        /// plus packageRoot/BundleFolder()/BundleName(); deviceRoot must end with a slash, as
        /// ResolveDataPathRoot's result does.
        /// </summary>
        public RemoteFile(ZALVATIA.AssetInfo assetInfo, string remoteRoot, string deviceRoot,bool _compressed)
        {
            remoteFile = remoteRoot + "/" + assetInfo.packageRoot+ "/"+ assetInfo.bundlePath;
            deviceFolder = deviceRoot + assetInfo.packageRoot + "/" + assetInfo.BundleFolder();
            deviceFile = deviceFolder + "/" + assetInfo.BundleName();
            compressed = _compressed;

            Error = false;
        }

        public bool Error { get; private set; }

        public bool Complete { get; private set; }

        public string URL {
            get {
                return remoteFile;
            }
        }

        public void Log()
        {
        }

        /// <summary>
        /// Resolves both paths to absolute form and adds a trailing separator to the root, so
        /// "…/StreamingAssets/" matches "…/StreamingAssets/a.bundle" but not
        /// "…/StreamingAssetsX/a.bundle". Any exception, such as an invalid path, counts as
        /// outside.
        /// </summary>
        private static bool IsUnderDataRoot(string path)
        {
            try
            {
                string root = Path.GetFullPath(ResolveDataPathRoot());
                if (root.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets Error and Complete together on every failure path; callers check Error once the
        /// coroutine ends. Nothing is written unless the target lies under the data root.
        /// </summary>
        public IEnumerator DownloadLocal_Async(RemoteFileContext ctx)
        {
            Complete = false;

            // Runs before any network request, so a rejected path costs no download.
            if (IsUnderDataRoot(deviceFile) == false)
            {
                Debug.LogError("[DLC] Target path outside data folder : " + deviceFile);
                Error = true;
                Complete = true;
                yield break;
            }

            using (WWW www = new WWW(remoteFile))
            {
                while (www.isDone == false)
                {
                    // Checks the error after every frame as well as after the loop, so a failure
                    // is reported whether it shows up during or at the end of the transfer.
                    yield return Core.WaitForEndOfFrame;

                    if (string.IsNullOrEmpty(www.error) == false)
                    {
                        Debug.LogError(remoteFile);
                        Debug.LogError("WWW error - " + www.error);
                        Error = true;
                        Complete = true;
                        yield break;
                    }
                }
                if (string.IsNullOrEmpty(www.error) == false)
                {
                    Debug.LogError(remoteFile);
                    Debug.LogError("WWW error - " + www.error);
                    Error = true;
                    Complete = true;
                    yield break;
                }

                // The context remembers folders already handled in this install, so
                // CreateDirectory is attempted only once per folder across all files.
                if (ctx.ContainsDirectory(deviceFolder) == false)
                {
                    Debug.Log("[DLC] Try create folder : " + deviceFolder);
                    try
                    {
                        System.IO.Directory.CreateDirectory(deviceFolder);
                    }
                    catch (Exception e)
                    {
                        Error = true;
                        Complete = true;
                        Debug.LogError(e.GetType().Name);
                        yield break;
                    }
                }
                ctx.AddDirectory(deviceFolder);

                // Writes the whole response in one call; with compression on,
                // AssetCompressor.DecompressBytes writes the target file from the compressed bytes
                // instead.
                try
                {
                    Debug.Log("[DLC] Try write file : " + deviceFile);
                    if (compressed == false)
                    {
                        System.IO.File.WriteAllBytes(deviceFile, www.bytes);
                    }
                    else
                    {
                        AssetCompressor.DecompressBytes(www.bytes, deviceFile);
                    }
                }
                catch (Exception e)
                {
                    Error = true;
                    Complete = true;
                    Debug.LogError(e.GetType().Name);
                    yield break;
                }
            }

            Complete = true;
        }
    }

    /// <summary>
    /// Holds one package to install. The constructor appends "/suffix/id" to each root, so root
    /// "R", suffix "Android" and id "core" give "R/Android/core" for targetPath, sourceURL and
    /// sourcePath.
    /// </summary>
    private class ContentInfo
    {
        public string id;
        public string targetPath;
        public string sourceURL;
        public string sourcePath;
        public bool remote;

        public ContentInfo(string _id, string _targetPath, string _sourceURL, string _sourcePath, bool _remote)
        {
            id = _id;
            targetPath = _targetPath + "/" + MonoSingletonAuto<AssetManager>.Instance.PackagePlatformSuffix() + "/" + id;
            sourceURL = _sourceURL + "/" + MonoSingletonAuto<AssetManager>.Instance.PackagePlatformSuffix() + "/" + id;
            sourcePath = _sourcePath + "/" + MonoSingletonAuto<AssetManager>.Instance.PackagePlatformSuffix() + "/" + id;
            this.remote = _remote;
        }
    }

    /// <summary>
    /// Install record per package; the parameterless constructor exists for JSON deserialisation.
    /// </summary>
    private class InstalledContentInfo
    {
        public string packageID;
        public string targetFolder;
        public bool contentComplete;
        public string packageBuildVersion;
        public string packageBuildTime;
        public bool remote;
        public InstalledContentInfo()
        {
            // Json magick
        }

        public InstalledContentInfo(ContentPackage pkg, ContentInfo info)
        {
            this.packageID = pkg.packageID;
            this.targetFolder = info.targetPath;
            // contentComplete is set true only here, after all files of the package were written.
            this.contentComplete = true;
            this.packageBuildVersion = pkg.buildVersion;
            this.packageBuildTime = pkg.buildTime;
            this.remote = info.remote;
        }
    }

    /// <summary>
    /// Shared across all RemoteFile downloads of one package install; ContainsDirectory checks only
    /// whether a folder was seen, while AddDirectory also counts each call per folder.
    /// </summary>
    private class RemoteFileContext
    {
        private Dictionary<string, int> directoryMap = new Dictionary<string, int>();

        public RemoteFileContext()
        {
        }

        public void AddDirectory(string dir)
        {
            if (directoryMap.ContainsKey(dir) == false)
            {
                directoryMap[dir] = 0;
            }
            directoryMap[dir]++;
        }

        public bool ContainsDirectory(string dir)
        {
            return (directoryMap.ContainsKey(dir));
        }
    }

    /// <summary>
    /// statusCode values sent through the UpdatePatches_Async callback, from VersionInfo at the
    /// start of a pass to Complete or ErrorNoDiscSpace at the end.
    /// </summary>
    public enum PatchApplyStatusCode {OK,Complete,VersionInfo,HeaderDownloaded,ErrorGeneric,ErrorNoDiscSpace};

    /// <summary>
    /// The caller's side of the patch handshake: after a HeaderDownloaded callback, setting
    /// continuePatch on the same object lets the download proceed.
    /// </summary>
    public class PatchApplyStatus {
        public float    downloadProgress;
        public float    applyProgress;
        public PatchApplyStatusCode    statusCode;
        public bool     continuePatch;
        /// <summary>
        /// Stays -1 except on the HeaderDownloaded status, which carries the total download size
        /// reported by PatchHelper.
        /// </summary>
        public int      totalDownloadSize=-1;
        public string   oldVersion=string.Empty;
        public string   newVersion=string.Empty;
    }

    /// <summary>
    /// Writes "old:new" to PatchStatus.txt, overwriting any earlier content; CheckPatchFlagFile
    /// looks only at whether the file exists, not at its text.
    /// </summary>
    public void WritePatchFlagFile(string oldVersionID,string newVersionID)
    {
        string statusText = oldVersionID + ":" + newVersionID;
        File.WriteAllText(PatchFlagFilePath(),statusText);
    }
    public void DeletePatchFlagFile()
    {
        if( File.Exists(PatchFlagFilePath()) ) {
            File.Delete(PatchFlagFilePath());
        }
    }

    public bool CheckPatchFlagFile()
    {
        if( File.Exists(PatchFlagFilePath()) ) {
            return true;
        }
        return false;
    }

    private string PatchFlagFilePath()
    {
        return DeviceDataFolder()+"/PatchStatus.txt";
    }

    /// <summary>
    /// Loops over whole patch passes until a pass finishes or stops on an IO error. Each pass
    /// disposes stale downloads, builds a fresh Apply, sends VersionInfo, then calls Step until
    /// that pass ends, forwarding progress through del.
    /// </summary>
    public IEnumerator UpdatePatches_Async(string cdnRootURL, string projectName, string platformName, string oldVersionID, string newVersionID, Action<PatchApplyStatus> del)
    {
        // Counts Working steps between frame yields: after every 100 Working steps the coroutine
        // gives up one frame, so long applies keep the game responsive without a yield per step.
        int         yieldSteps   = 100;
        int         yieldStepCnt = 100;
        bool applyComplete = false;
        while(applyComplete == false) {
            string localRootPath = DeviceDataFolder() + "/StreamingAssets/" + platformName;

            bool error = false;
            
            PatchApplyStatus status = new PatchApplyStatus();
            string cdnURL = cdnRootURL;
            bool headerDownloaded = false;

            ClearPatchDownloads();

            // Initial patch path in null - 0 streaming assets (ie nothing installed)
            // when oldVersionID == 0, we follow the same route as Android patch initialisation
            if (oldVersionID == "0") {
                oldVersionID = string.Empty;
            }

            if (oldVersionID == string.Empty)
            {
                CleanDataFolder();
            }

            LibPatchApply.Apply pa = new LibPatchApply.Apply();
            pa.Init(projectName, platformName, oldVersionID, newVersionID, localRootPath);

            status = new PatchApplyStatus();
            status.oldVersion = oldVersionID;
            status.newVersion = newVersionID;
            status.statusCode = PatchApplyStatusCode.VersionInfo;

            del(status);

            bool patchComplete = false;

            while (patchComplete == false)
            {
                status      = new PatchApplyStatus();
                LibPatchApply.Apply.StepData sd = pa.Step();

                switch (sd.Cmd)
                {
                    case LibPatchApply.Apply.StepCmds.PreloadFiles:
                        break;
                    case LibPatchApply.Apply.StepCmds.AsyncDownloadFile:
                        byte[] bytes = null;
                        bool done = false;
                        float progress = 0.0f;

                        // The lambda copies results from the download coroutine into these locals;
                        // the loop below polls done each frame and forwards download and apply
                        // progress through a new status object.
                        StartCoroutine(DownloadPatchFile_Async(pa, cdnURL, sd.Filename, (_done, _error, _progress, _bytes) => { done = _done; error = _error; progress = _progress; bytes = _bytes; }));
                        while (done == false)
                        {
                            status.statusCode = PatchApplyStatusCode.OK;
                            status.downloadProgress = progress;
                            // Apply progress is the step counter ratio, so step 25 of 100 gives
                            // 0.25.
                            status.applyProgress = sd.CmdCountCur / (float)sd.CmdCountMax;
                            del(status);
                            yield return Core.WaitForEndOfFrame;
                        }

                        sd.Data = bytes;
                        // A failed download ends this pass without setting applyComplete, so the
                        // outer loop retries with the same oldVersionID.
                        if (error) {
                            Debug.LogError("[PATCH] - Patch download error?");
                            patchComplete = true;
                        }
                        break;
                    case LibPatchApply.Apply.StepCmds.Working:
                        // Fires once per pass, the first time the patcher reports a positive total
                        // size. The coroutine then waits frame after frame until the callback's
                        // receiver sets continuePatch on that status object.
                        if (headerDownloaded == false && PatchHelper.TotalDownloadSize(pa) > 0)
                        {
                            headerDownloaded = true;
                            status.statusCode = PatchApplyStatusCode.HeaderDownloaded;
                            status.totalDownloadSize = PatchHelper.TotalDownloadSize(pa);
                            del(status);
                            // Waiting for caller to decide whether downloading "should proceed"
                            while (status.continuePatch == false)
                            {
                                yield return Core.WaitForEndOfFrame;
                            }
                        }
                        status.statusCode = PatchApplyStatusCode.OK;
                        status.applyProgress = sd.CmdCountCur / (float)sd.CmdCountMax;
                        del(status);

                        yieldSteps--;
                        if (yieldSteps == 0)
                        {
                            yieldSteps = yieldStepCnt;
                            yield return Core.WaitForEndOfFrame;
                        }
                        break;
                    case LibPatchApply.Apply.StepCmds.Done:
                        patchComplete = true;
                        applyComplete = true;
                        status.statusCode = PatchApplyStatusCode.Complete;
                        break;
                    // Clearing oldVersionID makes the retry pass wipe StreamingAssets and patch
                    // from nothing.
                    case LibPatchApply.Apply.StepCmds.Error:
                        patchComplete = true;
                        // Must restart without version info?
                        oldVersionID = string.Empty;

                        // PatchLogError returns an exception only when logging itself throws; then
                        // that exception replaces the one from the step.
                        Exception noopEx = PatchLogError("[PATCH] Patch StepCmd Error !");
                        if (noopEx != null) {
                            sd.Excep = noopEx;
                        }

                        if (sd.Excep != null)
                        {
                            PatchLogError("[PATCH] Exception - " + sd.Excep.ToString());
                            // An IOException is reported as ErrorNoDiscSpace and stops all
                            // retries; any other exception, or none, leads to another pass from an
                            // empty version.
                            if (sd.Excep is System.IO.IOException)
                            {
                                status.statusCode = PatchApplyStatusCode.ErrorNoDiscSpace;
                                applyComplete = true;
                            }
                            else
                            {
                                PatchLogError("[PATCH] - Exception is not IOException?");
                            }
                        }
                        else {
                            PatchLogError("[PATCH] No exception?");
                        }
                        break;
                }
            }
            // Only Done or the IOException case leave applyComplete set; every other end of a pass
            // loops again with no delay or retry limit.
            if(applyComplete == false) {
                PatchLogError("[PATCH] Retry");
            }
            else {
                // The final callback reuses the last step's status, so its statusCode is Complete
                // or ErrorNoDiscSpace, now with both progress values forced to 1.
                status.downloadProgress = 1.0f;
                status.applyProgress = 1.0f;
                del(status);
            }
        }
    }

    /// <summary>
    /// Tracks one patch download for progress; after disposal it reports a fixed 1.0, so finished
    /// files keep counting fully in the aggregate.
    /// </summary>
    private class ProgressWrapper {
        public WWW                     www;
        private float                  progress;

        public ProgressWrapper(WWW _www) {
            www      = _www;
            progress = 0.0f;
        }

        public void OnWWWDispose() {
            www      = null;
            progress = 1.0f;
        }

        /// <summary>
        /// Refreshes the cached value from the live request while one is attached and returns the
        /// last value otherwise.
        /// </summary>
        public float Progress() {
            if( www != null ) {
                progress = www.progress;
            }
            return progress;
        }

        public void ForceDispose() {
            if( www != null ) {
                www.Dispose();
                OnWWWDispose();
            }
        }
    }

    private Dictionary<string,ProgressWrapper>  activePatchDownloads = new Dictionary<string, ProgressWrapper>();

    /// <summary>
    /// Returns null after normal logging and the caught exception if Debug.LogError throws.
    /// </summary>
    public Exception PatchLogError(string err)
    {
        try {
            Debug.LogError(err);
        }
        catch (System.Exception e) {
            return e;
        }

        return (null);
    }

    /// <summary>
    /// Disposes any request still attached from an earlier pass before clearing the map, so each
    /// pass's progress covers only its own downloads.
    /// </summary>
    private void ClearPatchDownloads()
    {
        foreach(KeyValuePair<string,ProgressWrapper> kvp in activePatchDownloads) {
            kvp.Value.ForceDispose();
        }
        activePatchDownloads.Clear();
    }

    private void AddPatchDownload(string url,WWW www)
    {
        ProgressWrapper wrapper = new ProgressWrapper(www);
        activePatchDownloads[url] = wrapper;
    }

    /// <summary>
    /// Called once the request is done but before its error is checked, so a failed file also
    /// counts as 1.0 in the aggregate.
    /// </summary>
    private void DisposePatchDownload(string url)
    {
        activePatchDownloads[url].OnWWWDispose();
    }

    /// <summary>
    /// Sums the progress of every tracked download and divides by the patch file count, or by 16
    /// when PatchHelper reports -1. Two files at 0.5 and 1.0 with three patch files give 1.5/3 =
    /// 0.5.
    /// </summary>
    private float PatchDownloadProgress(LibPatchApply.Apply pa)
    {
        float progress = 0.0f;
        int pc = PatchHelper.NumPatchFiles(pa);
        float total = (pc == -1)?16:pc;

        // Aggregate progress from downloaded progress so far
        foreach(KeyValuePair<string,ProgressWrapper> kvp in activePatchDownloads) {
            progress += kvp.Value.Progress();
        }
        float norm = progress/total;
        return norm;
    }

    /// <summary>
    /// Reports through del as (done, error, progress, bytes): repeated (false, false, p, null)
    /// while running, then either (true, true, 0, null) on error or (true, false, 1, bytes).
    /// </summary>
    private IEnumerator DownloadPatchFile_Async(LibPatchApply.Apply pa, string cdnRootURL, string relPath, Action<bool, bool, float, byte[]> del) {
        string fullURL = cdnRootURL + "/" + relPath;

        using( WWW www = new WWW(fullURL) ) {
            AddPatchDownload(fullURL, www);
            while( www.isDone == false ) {
                float progress = PatchDownloadProgress(pa);
                del(false, false, progress, null);
                yield return Core.WaitForEndOfFrame;
            }
            DisposePatchDownload(fullURL);
            if( string.IsNullOrEmpty(www.error) == false ) {
                Debug.LogError("Error downloading patch file : " + fullURL + " ... (" + relPath + ")");
                Debug.LogError("WWW error - " + www.error);
                del(true, true, 0.0f, null);
                yield break;
            }

            byte[] bytes = www.bytes;
            del(true, false, 1.0f, bytes);
        }
    }

    /// <summary>
    /// Deletes everything under persistentDataPath/StreamingAssets, covering every platform folder
    /// and package, and returns quietly when the folder does not exist.
    /// </summary>
    private void CleanDataFolder()
    {
        string path = DeviceDataFolder() + "/StreamingAssets";
        if (System.IO.Directory.Exists(path) == false)
        {
            return;
        }
        DeleteDirectory(path);
    }

    /// <summary>
    /// Deletes files one at a time and logs each failure without stopping, recurses into
    /// subfolders, then removes the folder recursively. On IOException or
    /// UnauthorizedAccessException the delete is tried once more, and a second failure propagates
    /// to the caller.
    /// </summary>
    private void DeleteDirectory(string path)
    {
        string[] files = System.IO.Directory.GetFiles(path, "*", System.IO.SearchOption.AllDirectories);
        foreach (string filename in files)
        {
            try
            {
                System.IO.File.Delete(filename);
            }
            catch (Exception e)
            {
                Debug.LogError("Delete File Failed : " + e.ToString());
            }
        }
        foreach (string d in System.IO.Directory.GetDirectories(path))
        {
            DeleteDirectory(d);
        }
        System.Threading.Thread.Sleep(1);
        try {

            System.IO.Directory.Delete(path, true);
        }
        catch (System.IO.IOException)
        {
            System.IO.Directory.Delete(path, true);
        }
        catch (System.UnauthorizedAccessException)
        {
            System.IO.Directory.Delete(path, true);
        }
        catch (Exception e)
        {
            Debug.LogError("Delete Directory Failed : " + e.ToString());
        }
    }

    /// <summary>
    /// Installs each package in order, then reads every installed descriptor back and rebuilds
    /// fileList from them. The callback gets successComplete only after all of this, or the first
    /// non-success result from an install.
    /// </summary>
    private IEnumerator UpdateContent(List<ContentInfo> allContent, Action<ContentUpdateResult> del)
    {
        Stopwatch timer = new System.Diagnostics.Stopwatch();
        timer.Start();
        ContentUpdateResult result = ContentUpdateResult.none;

        // New content file functionality
        List<InstalledContentInfo> installedInfo = new List<InstalledContentInfo>();
        // The validation file is removed at the start of every update.
        string resolvedPath = DeviceDataFolder() + "/" + AssetManager.dataValidationName;
        if(File.Exists(resolvedPath)==true) {
            File.Delete(resolvedPath);
        }

        // Download all content into memory, then we can spawn work threads
        List<ContentPackage> downloadedPackages = new List<ContentPackage>();
        foreach (ContentInfo info in allContent)
        {
            if( info.remote == false ) {
                if (CheckContentPackage(info,installedInfo) == false)
                {
                    Debug.Log("Install not necessary : "+info.id);
                    continue;
                }
            }

            Debug.Log(">>>>>> Packing - " + info.id);
            // Runs the install to completion before the next package starts; the lambda captures
            // the result that the check below reads.
            yield return StartCoroutine(InstallContentPackage(info, installedInfo, (_result) => { result = _result; }));

            if (result != ContentUpdateResult.successComplete) {
                Debug.Log("Content Install was not successful : " + result.ToString());
                del(result);
                yield break;
            }
            Debug.Log("<<<<< Packing - " + info.id);
        }

        Debug.Log("----- Enumerating installed content packages.");
        // Rereads each installed descriptor into installedContentPackageMap, overwriting the copy
        // stored during download.
        yield return StartCoroutine(EnumerateInstalledContentPackages(installedInfo,installedContentPackageMap));

        // The asset list is built from the installed packages, as UpdatePatchContent does.
        fileList = new ZALVATIA.AssetList();
        // Built from every entry in the map, which is a field, so packages kept there from earlier
        // calls are included alongside this call's installs.
        foreach(ContentPackage pkg in installedContentPackageMap.Values) {
            fileList.assetInfo.AddRange(pkg.assetList.assetInfo);
        }
        fileList.BuildAssetMaps();

        Debug.Log("Comparing all downloaded packages history (master behind notifier)");

        string contentInstalledFileContent = ZALVATIAJson.FromObject(installedInfo,ZALVATIAJson.JsonLib.UnityJson);
        Debug.Log("Content installed validation complete : " + (timer.ElapsedMilliseconds / 1000.0f) + "s");

        del(ContentUpdateResult.successComplete);
    }

    /// <summary>
    /// Descriptors are split on '|' and only the first part, the package ID, is used; local
    /// packages are read from the application's own assets via the non-remote path and URL roots.
    /// </summary>
    private List<AssetManager.ContentInfo> ResolveLocalContentPackages(string[] packageIDs)
    {
        List<AssetManager.ContentInfo> result = new List<AssetManager.ContentInfo>();
        foreach (string packageDescriptor in packageIDs)
        {
            string[] parts      = packageDescriptor.Split('|');
            string packageID    = parts[0];
            string packageRoot  = PackageBundlePath(true);
            string fullURL      = PackageBundleURL(false);
            string localPath    = PackageBundlePath(false);

            result.Add(new ContentInfo(packageID, packageRoot, fullURL, localPath, false));
        }
        return result;
    }
    /// <summary>
    /// Each descriptor needs a second '|' part; it is appended as a subfolder to both the device
    /// root and the URL root before ContentInfo adds "/suffix/id".
    /// </summary>
    private List<AssetManager.ContentInfo> ResolveRemoteContentPackages(string[] packageIDs, string baseContentURL)
    {
        List<AssetManager.ContentInfo> result = new List<AssetManager.ContentInfo>();
        foreach (string packageDescriptor in packageIDs)
        {
            string[] parts = packageDescriptor.Split('|');
            string packageID = parts[0];
            string packageRoot = PackageBundlePath(true) + "/" + parts[1];

            string fullURL = PackageBundleURL(false) + "/" + parts[1] ;
            string localPath = string.Empty;

            result.Add(new ContentInfo(packageID, packageRoot, fullURL, localPath, true));
        }
        return result;
    }

    /// <summary>
    /// Remote packages are read from the copy of contentinfo.txt saved on disk by
    /// InstallContentPackage; local ones are fetched through WWW from inside the application
    /// archive. Each parsed package replaces any entry with the same packageID.
    /// </summary>
    private IEnumerator EnumerateInstalledContentPackages(List<InstalledContentInfo> installedContentInfo, Dictionary<string,ContentPackage> contentPackageMap)
    {
        foreach (InstalledContentInfo info in installedContentInfo)
        {
            bool remote         = info.remote;
            string json         = string.Empty;
            byte[] bytes        = new byte[0];
            string resolvedPath = PackageBundlePath(remote) + "/" + PackagePlatformSuffix() + "/" + info.packageID + "/contentinfo.txt";
            string resolvedURL  = PackageBundleURL(remote) + "/" + PackagePlatformSuffix() + "/" + info.packageID + "/contentinfo.txt";

            if( remote == true ) {
                bytes = System.IO.File.ReadAllBytes(resolvedPath);
            }
            if (remote == false)
            {
                using (WWW www = new WWW(resolvedURL))
                {
                    while (www.isDone == false)
                    {
                        yield return null;
                    }
                    bytes = www.bytes;
                }
            }

            byte[] jsonbytes    = bytes;
            json                = System.Text.Encoding.ASCII.GetString(jsonbytes, 0, jsonbytes.Length);

            ContentPackage contentPackage = ZALVATIAJson.ToObject<ContentPackage>(json, ZALVATIAJson.JsonLib.LitJson);
            contentPackageMap[contentPackage.packageID] = contentPackage;
        }
    }

    private float normalisedContentProgress = 0.0f;

    /// <summary>
    /// Progress of the file downloads in the current package install, from 0 to 1; it does not
    /// cover the whole multi-package update.
    /// </summary>
    public float NormalisedContentProgress()
    {
        return normalisedContentProgress;
    }

    private Dictionary<RuntimePlatform, string> runtimePlatformToBuiltPlatform;

    /// <summary>
    /// Built on first call and reused. The value is matched against deployPlatforms and
    /// compressPlatforms; a platform missing from the table makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    private string RuntimePlatformToBuiltPlatform(RuntimePlatform platform)
    {
        if (runtimePlatformToBuiltPlatform == null)
        {
            runtimePlatformToBuiltPlatform = new Dictionary<RuntimePlatform, string>();
            runtimePlatformToBuiltPlatform[RuntimePlatform.OSXEditor]              = "StandaloneOSX";
            runtimePlatformToBuiltPlatform[RuntimePlatform.OSXPlayer]              = "StandaloneOSX";
            runtimePlatformToBuiltPlatform[RuntimePlatform.WindowsPlayer]          = "StandaloneWindows";
            runtimePlatformToBuiltPlatform[RuntimePlatform.OSXWebPlayer]           = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.OSXDashboardPlayer]     = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.WindowsWebPlayer]       = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.WindowsEditor]          = "StandaloneWindows";
            runtimePlatformToBuiltPlatform[RuntimePlatform.IPhonePlayer]           = "iPhone";
            runtimePlatformToBuiltPlatform[RuntimePlatform.XBOX360]                = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.PS3]                    = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.Android]                = AndroidFolder;
            runtimePlatformToBuiltPlatform[RuntimePlatform.LinuxPlayer]            = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.WP8Player]              = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.PSP2]                   = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.PS4]                    = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.XboxOne]                = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.SamsungTVPlayer]        = "??????";
            runtimePlatformToBuiltPlatform[RuntimePlatform.MetroPlayerARM]         = "WSAPlayer";
            runtimePlatformToBuiltPlatform[RuntimePlatform.MetroPlayerX64]         = "WSAPlayer";
            runtimePlatformToBuiltPlatform[RuntimePlatform.MetroPlayerX86]         = "WSAPlayer";
        }

        return (runtimePlatformToBuiltPlatform[platform]);
    }

    private Dictionary<RuntimePlatform, string> runtimePlatformToAssetFolder;

    public string PackageBundlePath(bool isRemote)
    {
        return PackageBundlePathRoot(isRemote);
    }
    public string PackageBundleURL(bool isRemote)
    {
        return PackageBundleURLRoot(isRemote);
    }

    /// <summary>
    /// Lazily built like the table above and keyed by the running Application.platform rather than
    /// an argument; an unlisted platform throws KeyNotFoundException.
    /// </summary>
    public string PackagePlatformSuffix()
    {
        if (runtimePlatformToAssetFolder == null)
        {
            runtimePlatformToAssetFolder = new Dictionary<RuntimePlatform, string>();
            runtimePlatformToAssetFolder[RuntimePlatform.OSXDashboardPlayer] = StandaloneOSXFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.OSXEditor]          = StandaloneOSXFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.OSXPlayer]          = StandaloneOSXFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.WindowsEditor]      = StandaloneWindowsFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.WindowsPlayer]      = StandaloneWindowsFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.IPhonePlayer]       = iOSFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.Android]            = AndroidFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.WP8Player]          = WP8Folder;
            runtimePlatformToAssetFolder[RuntimePlatform.MetroPlayerX64]     = WSAFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.MetroPlayerX86]     = WSAFolder;
            runtimePlatformToAssetFolder[RuntimePlatform.MetroPlayerARM]     = WSAFolder;
        }
        return runtimePlatformToAssetFolder[Application.platform];
    }

    public string ResolveContentPlatform()
    {
        return PackagePlatformSuffix();
    }

    /// <summary>
    /// Non-remote roots point inside the application archive ("!/assets"); remote roots are the
    /// StreamingAssets folder under persistentDataPath, where downloads are written.
    /// </summary>
    public string PackageBundlePathRoot(bool isRemote)
    {
        if (isRemote == false) {
            return Application.dataPath + "!/assets";
        }
        return DeviceDataFolder() + "/StreamingAssets";
    }

    /// <summary>
    /// The non-remote form is a jar:file URL that WWW can read from inside the application archive;
    /// the remote form is a file URL for the persistent data folder.
    /// </summary>
    public string PackageBundleURLRoot(bool isRemote)
    {
        if (isRemote == false) {
            return "jar:file://" + Application.dataPath + "!/assets";
        }
        return "file:///" + DeviceDataFolder() +"/StreamingAssets";
    }

    #region memsample

    public void BeginMemorySample(string key)
    {
    }

    public void EndMemorySample(string key)
    {
    }

    Dictionary<string, memValueData> memorySampleMarkers = new Dictionary<string, memValueData>();

    /// <summary>
    /// Start and end memory figures for one marker; each Delta method is end minus start, and the
    /// DeltaMemStr methods format those differences.
    /// </summary>
    private class memValueData
    {
        private long monoStart;
        private long monoEnd;

        private long unityStart;
        private long unityEnd;

        private long textureStart;
        private long textureEnd;

        private long meshStart;
        private long meshEnd;

        private long objStart;
        private long objEnd;

        private Dictionary<System.Type, UnityEngine.Object[]> resourceArrayStart;

        public memValueData()
        {
        }

        public void Start()
        {
        }

        public void End()
        {
        }

        public void Log(string key)
        {
        }

        public long DeltaMono()
        {
            return monoEnd - monoStart;
        }

        public long DeltaUnity()
        {
            return unityEnd - unityStart;
        }

        public long DeltaMesh()
        {
            return meshEnd - meshStart;
        }

        public long DeltaTexture()
        {
            return textureEnd - textureStart;
        }

        public long DeltaObject()
        {
            return objEnd - objStart;
        }

        public string DeltaMemStrMono()
        {
            return this.DeltaMemStr(this.DeltaMono());
        }
        public string DeltaMemStrUnity()
        {
            return this.DeltaMemStr(this.DeltaUnity());
        }
        public string DeltaMemStrTexture()
        {
            return this.DeltaMemStr(this.DeltaTexture());
        }
        public string DeltaMemStrMesh()
        {
            return this.DeltaMemStr(this.DeltaMesh());
        }
        public string DeltaMemStrObject()
        {
            return this.DeltaMemStr(this.DeltaObject());
        }

        /// <summary>
        /// Divides bytes by 1024 twice; 1536 gives "1.5 Kb", and 3145728 gives "3.000 Mb". The "n"
        /// format uses the current culture's separators.
        /// </summary>
        public string DeltaMemStr(float mem)
        {
            float r = (float)mem;
            float rk = (float)r / 1024.0f;
            float rm = (float)rk / 1024.0f;
            if (rm < 1)
            {
                return rk.ToString("n1") + " Kb";
            }
            else
            {
                return rm.ToString("n3") + " Mb";
            }
        }

        /// <summary>
        /// Sums Profiler.GetRuntimeMemorySize over every loaded object of the given type, found by
        /// Resources.FindObjectsOfTypeAll; GetResourceEnd does the same sum.
        /// </summary>
        private long GetResourceStart(System.Type resourceType)
        {
            UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(resourceType);
            long runtimeMemU = 0;
            foreach (var item in objs)
            {
                var objMem = Profiler.GetRuntimeMemorySize(item);
                runtimeMemU += objMem;
            }
            return runtimeMemU;
        }

        private long GetResourceEnd(System.Type resourceType)
        {
            UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(resourceType);
            long runtimeMemE = 0;
            foreach (var item in objs)
            {
                var objMem = Profiler.GetRuntimeMemorySize(item);
                runtimeMemE += objMem;
            }
            return runtimeMemE;
        }
    }

    #endregion
}
