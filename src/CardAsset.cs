/*
 * Serializable record holding an asset path, a loading flag and reference and release counters.
 */
using UnityEngine;
using System;

[Serializable]
public class CardAsset
{
	public string assetPath;
	public int refCount;
	public bool loading;
	public int releaseCount;
}
