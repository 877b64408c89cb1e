/*
 * Tests work on a DeviceFolder for device storage and on a package folder under the test binaries
 * for the application package, and Dispose deletes both. Packages come in two ways.
 * InstallFromApplicationPackage writes a manifest and an LZ4-packed bundle into the package folder
 * and runs UpdateContent, which unpacks the bundle into the device's StreamingAssets.
 * ListInstalledPackage writes the files to the device directly and runs UpdatePatchContent to list
 * them. Loads then go through AssetManager, AssetBlob or AssetManagerCoroutine, with coroutines
 * driven by DeviceFolder.RunUntil and RunFrames.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// Content packages: installed by AssetManager from the application package into the device folder,
// listed in its asset list, and loaded through reference-counted AssetRefs from their bundles.
public class ContentInstallTests : IDisposable
{
	const string Prefab = "Assets/Heroes/Hero.prefab";
	const string Texture = "Assets/Heroes/Hero.png";
	/// <summary>
	/// The install must reproduce exactly these bytes on the device, and the listed package is
	/// given them as its bundle.
	/// </summary>
	static readonly byte[] BundleBytes = Encoding.ASCII.GetBytes("bundle bytes bundle bytes bundle bytes");

	DeviceFolder device = new DeviceFolder();
	// The application package's streaming assets, as jar:file URLs name them on the device.
	string packageFolder = Path.Combine(AppContext.BaseDirectory, "assets", "Android", "tc_pkg");

	public ContentInstallTests()
	{
		PlayerLoop.Reset();
	}

	public void Dispose()
	{
		if (Directory.Exists(packageFolder)) {
			Directory.Delete(packageFolder, true);
		}
		device.Dispose();
	}

	/// <summary>
	/// Both assets share one bundle under packageRoot. deployPlatforms decides whether the package
	/// installs on Android at all, and compressPlatforms marks Android bundles as packed.
	/// </summary>
	static string Manifest(string packageRoot = "Android/tc_pkg", string deploy = "Android")
	{
		return "{\"packageID\":\"tc_pkg\",\"buildTime\":\"0\",\"buildVersion\":\"1\",\"assetList\":{\"assetInfo\":["
			+ "{\"sourcePath\":\"" + Prefab + "\",\"packageRoot\":\"" + packageRoot + "\",\"bundlePath\":\"Heroes/heroes.unity3d\"},"
			+ "{\"sourcePath\":\"" + Texture + "\",\"packageRoot\":\"" + packageRoot + "\",\"bundlePath\":\"Heroes/heroes.unity3d\"}]},"
			+ "\"deployPlatforms\":[\"" + deploy + "\"],\"compressPlatforms\":[\"Android\"]}";
	}

	static byte[] Packed(byte[] data)
	{
		byte[] packed = null;
		// Pack takes both arrays by ref and fills packed from data.
		ZALVATIA.LZ4Ash.Pack(ref data, ref packed);
		return packed;
	}

	// Ships the package in the application package and runs the game's content update on it.
	AssetManager.ContentUpdateResult InstallFromApplicationPackage(string manifest, byte[] bundle)
	{
		Directory.CreateDirectory(Path.Combine(packageFolder, "Heroes"));
		File.WriteAllText(Path.Combine(packageFolder, "contentinfo.txt"), manifest);
		File.WriteAllBytes(Path.Combine(packageFolder, "Heroes", "heroes.unity3d"), bundle);
		AssetManager.ContentUpdateResult result = AssetManager.ContentUpdateResult.none;
		// result stays none until UpdateContent calls back, and RunUntil keeps running frames
		// until then.
		AssetManager.Instance.StartCoroutine(AssetManager.Instance.UpdateContent(new[] { "tc_pkg|" }, new string[0], string.Empty, r => result = r));
		DeviceFolder.RunUntil(() => result != AssetManager.ContentUpdateResult.none);
		return result;
	}

	// A package already on the device, listed the way the boot does after patching.
	void ListInstalledPackage(bool withBundle = true)
	{
		device.Write("StreamingAssets/Android/tc_pkg/contentinfo.txt", Encoding.ASCII.GetBytes(Manifest()));
		if (withBundle) {
			device.Write("StreamingAssets/Android/tc_pkg/Heroes/heroes.unity3d", BundleBytes);
		}
		bool done = false;
		AssetManager.Instance.StartCoroutine(AssetManager.Instance.UpdatePatchContent(new[] { "tc_pkg" }, "Android", r => done = true));
		DeviceFolder.RunUntil(() => done);
	}

	[Fact]
	public void PackageInstallsItsBundlesUnpackedAndItsAssetsLoad()
	{
		Assert.Equal(AssetManager.ContentUpdateResult.successComplete, InstallFromApplicationPackage(Manifest(), Packed(BundleBytes)));

		// The bundle on the device is the unpacked form, byte for byte.
		Assert.Equal(BundleBytes, File.ReadAllBytes(device.File("StreamingAssets/Android/tc_pkg/Heroes/heroes.unity3d")));
		Assert.True(File.Exists(device.File("StreamingAssets/Android/tc_pkg/contentinfo.txt")));
		Assert.True(AssetManager.AssetExists(Prefab));
		AssetRef hero = AssetManager.LoadAsset(Prefab, false);
		Assert.True(hero.Loaded);
		Assert.NotNull(hero.LoadedObject);
	}

	[Theory]
	[InlineData("corrupt bundle", AssetManager.ContentUpdateResult.errorFile)]
	[InlineData("outside data folder", AssetManager.ContentUpdateResult.errorFile)]
	[InlineData("other platform", AssetManager.ContentUpdateResult.successNothingToDo)]
	public void InstallStopsOnABadPackageWithoutWritingItsBundle(string fault, AssetManager.ContentUpdateResult expected)
	{
		// Each case spoils one thing: a root that climbs two folders up, a deploy list for another
		// platform, or a bundle that Packed did not produce.
		string manifest = Manifest(fault == "outside data folder" ? "../../tc_pkg" : "Android/tc_pkg", fault == "other platform" ? "iPhone" : "Android");
		byte[] bundle = fault == "corrupt bundle" ? new byte[] { 200, 0, 0, 0, 1, 2, 3 } : Packed(BundleBytes);

		Assert.Equal(expected, InstallFromApplicationPackage(manifest, bundle));
		Assert.False(File.Exists(device.File("StreamingAssets/Android/tc_pkg/Heroes/heroes.unity3d")));
		// The folder the climbing root would reach is checked too, so a bundle written there would
		// also fail the test.
		Assert.False(File.Exists(Path.Combine(device.Root, "..", "tc_pkg", "Heroes", "heroes.unity3d")));
	}

	[Fact]
	public void AnAssetAndItsBundleStayLoadedUntilTheLastReferenceIsDropped()
	{
		ListInstalledPackage();
		AssetRef first = AssetManager.LoadAsset(Prefab, false);
		AssetRef second = AssetManager.LoadAsset(Prefab, false);
		GameObject prefab = first.LoadedObject;
		// A second load of the same path returns the same AssetRef, which now holds two
		// references.
		Assert.Same(first, second);
		Assert.NotNull(prefab);

		// Dropping one reference returns false and keeps the asset loaded; the path overload drops
		// the last one and returns true, after which the prefab compares equal to null and the
		// bundle is unloaded.
		Assert.False(AssetManager.UnloadAsset(first));
		Assert.True(first.Loaded);
		Assert.True(AssetManager.UnloadAsset(Prefab));
		Assert.False(first.Loaded);
		Assert.True(prefab == null);
		Assert.False(AssetManager.Instance.BundleRefArray[0].Loaded);
		// Unloading again after the last release returns false.
		Assert.False(AssetManager.UnloadAsset(first));

		// A released asset can be loaded afresh.
		Assert.NotNull(AssetManager.LoadAsset(Prefab, false).LoadedObject);
	}

	[Fact]
	public void BlobLoadsItsAssetsOverFramesAndReleasesThemTogether()
	{
		ListInstalledPackage();
		// The duplicate path and the empty string are dropped, which leaves two refs in the blob.
		AssetBlob blob = new AssetBlob(new[] { Prefab, Texture, Prefab, "" });
		bool done = false;
		AssetManager.Instance.StartCoroutine(Wait(blob.LoadAndYield(true), () => done = true));
		// Just after the blob starts, nothing is loaded yet: the work is spread over frames.
		Assert.False(AssetManager.FindAsset(Prefab).Loaded);
		DeviceFolder.RunUntil(() => done);

		AssetRef[] refs = blob.AssetRefArray;
		Assert.Equal(2, refs.Length);
		Assert.IsType<GameObject>(refs[0].Asset);
		Assert.IsType<Texture2D>(refs[1].Asset);
		blob.Unload();
		Assert.False(refs[0].Loaded);
		Assert.False(refs[1].Loaded);
		// After Unload the blob no longer hands out a ref for its paths.
		Assert.Null(blob.GetAssetRef(Prefab));
	}

	[Fact]
	public void ALoadUnderWayIsFinishedByASynchronousRequestOrAbandonedByAnUnload()
	{
		ListInstalledPackage();
		AssetRef hero = AssetManager.LoadAsset(Prefab, true);
		// The asynchronous load is still under way; the synchronous request that follows finishes
		// it at once, and the asynchronous ref then holds the same object.
		Assert.False(hero.Loaded);
		Assert.NotNull(AssetManager.LoadAsset(Prefab, false).LoadedObject);
		GameObject prefab = hero.LoadedObject;
		DeviceFolder.RunFrames(5);
		Assert.Same(prefab, hero.LoadedObject);
		// Both loads hold a reference, so two unloads are needed before one returns true.
		Assert.False(AssetManager.UnloadAsset(hero));
		Assert.True(AssetManager.UnloadAsset(hero));

		// An asynchronous load dropped before it ends loads nothing, and no bundle is left loaded
		// after the frames run.
		AssetManager.LoadAsset(Texture, true);
		Assert.True(AssetManager.UnloadAsset(Texture));
		DeviceFolder.RunFrames(5);
		Assert.False(AssetManager.FindAsset(Texture).Loaded);
		Assert.DoesNotContain(AssetManager.Instance.BundleRefArray, b => b.Loaded);
	}

	/// <summary>
	/// Runs work as a nested coroutine and calls then once it has finished, which lets the test
	/// wait on a coroutine that has no callback.
	/// </summary>
	static IEnumerator Wait(IEnumerator work, Action then)
	{
		yield return work;
		then();
	}

	[Fact]
	public void UnlistedAssetsAndMissingBundlesLoadAsNothing()
	{
		ListInstalledPackage(false);
		AssetRef missingBundle = AssetManager.LoadAsset(Prefab, false);
		// With no bundle on the device, the load still reports Loaded but with a null Asset.
		Assert.True(missingBundle.Loaded);
		Assert.Null(missingBundle.Asset);

		// handed starts out non-null, so the Null assert shows the callback really passed null for
		// an unlisted path.
		AssetRef handed = new AssetRef();
		bool called = false;
		AssetManagerCoroutine.Get().LoadAsset("Assets/Nowhere.prefab", r => { handed = r; called = true; });
		DeviceFolder.RunUntil(() => called);
		Assert.Null(handed);
	}
}
