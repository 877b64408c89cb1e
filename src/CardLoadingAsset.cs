/*
 * Serializable record pairing an asset path with a list of AssetManager load delegates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class CardLoadingAsset
{
	public string assetPath;
	public List<AssetManager.AssetLoadedDelegate> assetLoadedDelegates = new List<AssetManager.AssetLoadedDelegate>();
}
