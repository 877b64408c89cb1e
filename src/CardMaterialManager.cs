/*
 * Caches card-related graphics by path in one fixed array of 365 slots, split into one range per
 * graphic type, and tracks loads that are still in flight. LoadAsset and PreLoadAsset claim a slot
 * in the type's range and queue the request under its path in cardLoadingAssets. Only the first
 * request for a pending path starts an AssetManager load. AssetLoaded or AssetPreLoaded then runs
 * every queued delegate for that path and drops the entry. AddAsset and RemoveAsset
 * reference-count the slot; at zero the asset is unloaded and the slot is stamped so that
 * FindFreeAssetSlot reuses the least recently released slot first.
 */
#pragma warning disable 0219
using UnityEngine;
using System.Collections.Generic;

public class CardMaterialManager : MonoSingletonAuto<CardMaterialManager>
{
	private const int maxSmallCardAssets		= 120;
	private const int maxLargeCardAssets		= 4;
	private const int maxMapIconAssets			= 64;

	private const int maxBuildingBannerAssets 	= 4;
	private const int maxBuildingThumbnailAssets = 64;

	private const int maxMapModelAssets			= 64;

	private const int maxCharHeadAssets			= 35;

	private const int maxSpinForCashUI			= 10;

	/// <summary>
	/// Sum of every range, 365 slots; changing any size shifts every start constant after it.
	/// </summary>
	private const int maxMaterials		        = maxSmallCardAssets + maxLargeCardAssets + maxMapIconAssets + maxBuildingBannerAssets + maxBuildingThumbnailAssets + maxMapModelAssets + maxCharHeadAssets + maxSpinForCashUI;

	/// <summary>
	/// The ranges sit end to end: small cards 0-119, large 120-123, map icons 124-187, banners
	/// 188-191, thumbnails 192-255, map models 256-319, heads 320-354 and spin UI 355-364.
	/// </summary>
	private const int smallCardStart			= 0;
	private const int largeCardStart			= smallCardStart + maxSmallCardAssets;
	private const int mapIconStart				= largeCardStart + maxLargeCardAssets;
	private const int buildingBannerStart 		= mapIconStart + maxMapIconAssets;
	private const int buildingThumbnailStart 	= buildingBannerStart + maxBuildingBannerAssets;
	private const int mapModelStart				= buildingThumbnailStart + maxBuildingThumbnailAssets;
	private const int charHeadStart				= mapModelStart + maxMapModelAssets;
	private const int spinForCashUIStart		= charHeadStart + maxCharHeadAssets;

	// Public members
	public int						preLoadCount;

	public  CardAsset[]	  			cardAssets    	        = new CardAsset[maxMaterials];
	public List<CardLoadingAsset> 	cardLoadingAssets		= new List<CardLoadingAsset>();
	/// <summary>
	/// The next release stamp starts at 1 and rises by one for each slot RemoveAsset frees, so a
	/// never-used slot (stamp 0) always ranks ahead of a released one.
	/// </summary>
	private int						releaseCount;

	// Public methods
	public override void OnCreate()
	{
		// Every slot starts with an empty path, so the lookups can call ToLower on assetPath in
		// any slot.
		for (int i = 0; i < cardAssets.Length; i++)
		{
			CardAsset cardAsset = new CardAsset();
			cardAsset.assetPath = string.Empty;
			cardAsset.refCount = 0;
			cardAsset.loading = false;
			cardAsset.releaseCount = 0;
			cardAssets[i] = cardAsset;
		}

		releaseCount = 1;
		preLoadCount = 0;
	}

	public bool PreLoadAsset(string assetPath, CardDefinitionManager.CardGFXType gfxType)
	{
		// Check if it's in our cache.
		int index = cardAssets.FindIndex(0, delegate(CardAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); });
		if (index == -1)
		{
			// Find a empty asset slot.
			int assetIndex = FindFreeAssetSlot(gfxType);
			if (assetIndex == -1)
			{
				return false;
			}

			// Otherwise, load the asset, and flag it as loading.
			if (assetIndex != -1)
			{
				CardAsset cardAsset = cardAssets[assetIndex];
				// A free slot can still hold a path when its refCount is 0 and ClearLoadingFlag
				// has ended its loading state; that asset is unloaded before the slot is
				// overwritten.
				if (cardAsset.assetPath != string.Empty)
				{
					AssetManager.UnloadAsset(cardAsset.assetPath);
				}
				cardAsset.assetPath = assetPath;
				cardAsset.refCount = 0;
				cardAsset.loading = true;
				cardAssets[assetIndex] = cardAsset;
			}
		}

		// Try to get the resource via the asset manager.
		AssetRef aref = AssetManager.FindAssetByPartialPath(assetPath);
		// Only a path with no pending entry gets a new AssetManager load; an existing entry, from
		// either a load or a preload, already has a request in flight that will complete it.
		if (cardLoadingAssets.FindIndex(delegate(CardLoadingAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); }) != -1)
		{
			AddAssetPreLoading(assetPath);
		}
		else
		{
			AddAssetPreLoading(assetPath);
			AssetManager.LoadAsset(assetPath, new AssetManager.AssetLoadedDelegate(AssetPreLoaded), true);
		}

		return true;
	}

	/// <summary>
	/// Returns false only when the type's range has no free slot; in that case nothing is queued
	/// and the delegate is never called.
	/// </summary>
	public bool LoadAsset(string assetPath, AssetManager.AssetLoadedDelegate assetLoadedDelegate, CardDefinitionManager.CardGFXType gfxType)
	{

		// Check if it's in our cache.
		int index = cardAssets.FindIndex(0, delegate(CardAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); });
		if (index == -1)
		{
			// Find a empty asset slot.
			int assetIndex = FindFreeAssetSlot(gfxType);
			if (assetIndex == -1)
			{
				return false;
			}

			// Otherwise, load the asset, and flag it as loading.
			if (assetIndex != -1)
			{
				CardAsset cardAsset = cardAssets[assetIndex];
				if (cardAsset.assetPath != string.Empty)
				{
					AssetManager.UnloadAsset(cardAsset.assetPath);
				}
				cardAsset.assetPath = assetPath;
				cardAsset.refCount = 0;
				cardAsset.loading = true;
				cardAssets[assetIndex] = cardAsset;
			}
		}

		// Try to get the resource via the asset manager.
		AssetRef aref = AssetManager.FindAssetByPartialPath(assetPath);
		// If AssetManager already holds the asset, the delegate runs synchronously before
		// LoadAsset returns; otherwise AssetLoaded runs it later.
		if (aref == null || aref.Asset == null)
		{
			// Later requests for a pending path only append their delegate; only the first request
			// starts the load, with AssetLoaded as its callback.
			if (cardLoadingAssets.FindIndex(delegate(CardLoadingAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); }) != -1)
			{
				AddAssetLoading(assetPath, assetLoadedDelegate);
			}
			else
			{
				AddAssetLoading(assetPath, assetLoadedDelegate);
				AssetManager.LoadAsset(assetPath, new AssetManager.AssetLoadedDelegate(AssetLoaded), true);
			}
		}
		else if (aref != null && aref.Asset != null)
		{
			assetLoadedDelegate(aref);
		}

		return true;
	}

	public void AssetLoaded(AssetRef aref)
	{
		// Nothing happens if the entry is gone, for example after Reset cleared the queue while
		// the load was in flight.
		int index = cardLoadingAssets.FindIndex(delegate(CardLoadingAsset x) { return (x.assetPath.ToLower() == aref.AssetPath.ToLower()); });
		if (index != -1)
		{
			foreach (AssetManager.AssetLoadedDelegate del in cardLoadingAssets[index].assetLoadedDelegates)
			{
				del(aref);
			}
			cardLoadingAssets.RemoveAt(index);
		}
	}

	public void AssetPreLoaded(AssetRef aref)
	{
		int index = cardLoadingAssets.FindIndex(delegate(CardLoadingAsset x) { return (x.assetPath.ToLower() == aref.AssetPath.ToLower()); });
		if (index != -1)
		{
			// Delegates that LoadAsset appended while a preload was pending run here too, because
			// both share one entry.
			foreach (AssetManager.AssetLoadedDelegate del in cardLoadingAssets[index].assetLoadedDelegates)
			{
				del(aref);
			}
			cardLoadingAssets.RemoveAt(index);
			preLoadCount--;
		}
	}

	private void AddAssetLoading(string assetPath, AssetManager.AssetLoadedDelegate del)
	{
		int index = cardLoadingAssets.FindIndex(delegate(CardLoadingAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); });
		if (index != -1)
		{
			cardLoadingAssets[index].assetLoadedDelegates.Add(del);
		}
		else
		{
			CardLoadingAsset cardLoadingAsset = new CardLoadingAsset();
			cardLoadingAsset.assetPath = assetPath;
			cardLoadingAsset.assetLoadedDelegates.Add(del);
			cardLoadingAssets.Add(cardLoadingAsset);
		}
	}

	private void AddAssetPreLoading(string assetPath)
	{
		int index = cardLoadingAssets.FindIndex(delegate(CardLoadingAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); });
		// preLoadCount rises only when a new entry is made. A path already pending from LoadAsset
		// is not counted, and it is not decremented later, because its completion goes through
		// AssetLoaded.
		if (index == -1)
		{
			CardLoadingAsset cardLoadingAsset = new CardLoadingAsset();
			cardLoadingAsset.assetPath = assetPath;
			cardLoadingAssets.Add(cardLoadingAsset);
			preLoadCount++;
		}
	}

	/// <summary>
	/// True while any load or preload entry is still pending.
	/// </summary>
	public bool AreAssetsLoading()
	{
		return (cardLoadingAssets.Count > 0) ? true : false;
	}

	public void UnLoadAsset(string assetPath)
	{
		AssetManager.UnloadAsset(assetPath);
	}

	/// <summary>
	/// With loading cleared and refCount still 0, the slot becomes eligible for reuse by
	/// FindFreeAssetSlot.
	/// </summary>
	public void ClearLoadingFlag(string assetPath)
	{
		int index = cardAssets.FindIndex(0, delegate(CardAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); });
		if (index != -1)
		{
			cardAssets[index].loading = false;
		}
	}

	/// <summary>
	/// Picks, within the type's range, the unreferenced, non-loading slot with the lowest release
	/// stamp. Example: free slots stamped 0, 7 and 3 give the stamp-0 slot; if only 7 and 3 are
	/// free, the slot stamped 3 wins. Returns -1 when no slot qualifies.
	/// </summary>
	public int FindFreeAssetSlot(CardDefinitionManager.CardGFXType gfxType)
	{
		int lowestReleaseCount = int.MaxValue;
		int lowestReleaseCountIndex = -1;
		int startSlot = 0;
		int numSlots = 0;
		switch(gfxType)
		{
			case CardDefinitionManager.CardGFXType.Small:
				startSlot = smallCardStart;
				numSlots = maxSmallCardAssets;
				break;
			case CardDefinitionManager.CardGFXType.Large:
				startSlot = largeCardStart;
				numSlots = maxLargeCardAssets;
				break;
			// HUD graphics share the small card range.
			case CardDefinitionManager.CardGFXType.HUD:
				startSlot = smallCardStart;
				numSlots = maxSmallCardAssets;
				break;
			case CardDefinitionManager.CardGFXType.MapIcon:
				startSlot = mapIconStart;
				numSlots = maxMapIconAssets;
				break;

			case CardDefinitionManager.CardGFXType.BuildingBanner:
				startSlot = buildingBannerStart;
				numSlots = maxBuildingBannerAssets;
				break;

			case CardDefinitionManager.CardGFXType.BuildingThumbnail:
				startSlot = buildingThumbnailStart;
				numSlots = maxBuildingThumbnailAssets;
				break;

			case CardDefinitionManager.CardGFXType.MapModel:
				startSlot = mapModelStart;
				numSlots = maxMapModelAssets;
				break;
				
			case CardDefinitionManager.CardGFXType.CharHead:
				startSlot = charHeadStart;
				numSlots = maxCharHeadAssets;
				break;

			case CardDefinitionManager.CardGFXType.SpinForCashUI:
				startSlot = spinForCashUIStart;
				numSlots = maxSpinForCashUI;
				break;
		}

		// First find free slots.
		for (int i = startSlot; i < startSlot + (numSlots); i++)
		{
			if (cardAssets[i].refCount <= 0 &&
				cardAssets[i].loading == false &&
				cardAssets[i].releaseCount < lowestReleaseCount)
			{
				lowestReleaseCount = cardAssets[i].releaseCount;
				lowestReleaseCountIndex = i;
			}
		}

		return lowestReleaseCountIndex;
	}

	/// <summary>
	/// Adds a reference to a cached path and ends its loading state; a path with no slot is
	/// unloaded from AssetManager and reported as false.
	/// </summary>
	public bool AddAsset(string assetPath)
	{
		int index = cardAssets.FindIndex(0, delegate(CardAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); });
		if (index != -1)
		{
			cardAssets[index].refCount++;
			cardAssets[index].loading = false;
		}
		// If we don't have a card asset, unload it.
		// This is cos our displays can show things that we don't preload.
		else
		{
			AssetManager.UnloadAsset(assetPath);
			return false;
		}
		return true;
	}

	public void RemoveAsset(string assetPath)
	{
		int index = cardAssets.FindIndex(0, delegate(CardAsset x) { return (x.assetPath.ToLower() == assetPath.ToLower()); });
		if (index != -1)
		{
			cardAssets[index].loading = false;
			// Because of the clamp, RemoveAsset on a slot still at 0 references, such as one that
			// was only preloaded, unloads and frees it as well.
			cardAssets[index].refCount--;
			// Cap ref count at zero.
			if (cardAssets[index].refCount < 0)
			{
				cardAssets[index].refCount = 0;
			}
			if (cardAssets[index].refCount == 0)
			{
				AssetManager.UnloadAsset(assetPath);
				cardAssets[index].assetPath = string.Empty;
				// Stamping with the rising counter orders released slots oldest first for
				// FindFreeAssetSlot.
				cardAssets[index].releaseCount = releaseCount;
				releaseCount++;
			}
		}
	}

	/// <summary>
	/// Returns to the state OnCreate builds; pending delegates are dropped and never called.
	/// </summary>
	public void Reset()
	{
		UnloadAllAssets();
		cardLoadingAssets.Clear();
		releaseCount = 1;
		preLoadCount = 0;
	}

	public void UnloadAllAssets()
	{
		for (int i = 0; i < cardAssets.Length; i++)
		{
			UnLoadAsset(cardAssets[i].assetPath);
			cardAssets[i].assetPath = string.Empty;
			cardAssets[i].refCount = 0;
			cardAssets[i].loading = false;
			cardAssets[i].releaseCount = 0;
		}
	}
}
