/*
 * Resolves an enemy's asset info string for a level and detail level. On first use,
 * AssetInfoForLevel builds and caches the low and high detail level lists and the token
 * replacement pairs, so later changes to the public arrays are not seen. It then caps the level,
 * picks a list and substitutes tokens, and RawAssetInfoForLevel also strips the SK: and PF:
 * markers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class EnemyDefinition
{
	public string friendlyID;

	public string[] assetPathTokens;

	public string[] assetInfoLevelsH;

	public string[] assetInfoLevelsL;

	private List<string> assetInfoLevelL;

	private List<string> assetInfoLevelH;

	private List<KeyValuePair<string, string>> assetTokens;

	public string RawAssetInfoForLevel(int level, int detailLevel)
	{
		string assetInfo = AssetInfoForLevel(level, detailLevel);
		assetInfo = assetInfo.Replace("SK:", string.Empty);
		assetInfo = assetInfo.Replace("PF:", string.Empty);
		return assetInfo;
	}

	public string AssetInfoForLevel(int level, int detailLevel)
	{
		if (assetInfoLevelL == null)
		{
			assetInfoLevelL = BuildAssetInfoLevels(assetInfoLevelsL);
		}
		if (assetInfoLevelH == null)
		{
			assetInfoLevelH = BuildAssetInfoLevels(assetInfoLevelsH);
		}
		if (assetTokens == null)
		{
			assetTokens = new List<KeyValuePair<string, string>>();
			if (assetPathTokens != null)
			{
				foreach (string pathToken in assetPathTokens)
				{
					string[] tokenParts = pathToken.Split(':');
					if (tokenParts.Length == 2)
					{
						// An entry "x:y" becomes the pair "<x>" to "y"; entries without exactly
						// one colon are dropped.
						assetTokens.Add(new KeyValuePair<string, string>("<" + tokenParts[0] + ">", tokenParts[1]));
					}
				}
			}
		}
		List<string> assetInfoLevels = assetInfoLevelL;
		// Only 1 selects the high detail list; any other value uses the low list.
		if (detailLevel == 1)
		{
			assetInfoLevels = assetInfoLevelH;
		}
		// Caps the level at the last entry, e.g. level 7 with 3 entries reads index 2; there is no
		// lower bound.
		level = Mathf.Min(level, assetInfoLevels.Count() - 1);
		string assetInfo = assetInfoLevels[level];
		if (assetPathTokens != null)
		{
			foreach (KeyValuePair<string, string> assetToken in assetTokens)
			{
				assetInfo = assetInfo.Replace(assetToken.Key, assetToken.Value);
			}
		}
		return assetInfo;
	}

	private List<string> BuildAssetInfoLevels(string[] assetInfoLevels)
	{
		Dictionary<string, string> assetInfoByKey = new Dictionary<string, string>();
		char[] separator = new char[1]
		{
			':'
		};
		foreach (string entry in assetInfoLevels)
		{
			// Splits at the first colon only, so values may contain colons; a repeated key keeps
			// the later value, and an entry with no colon makes the read of part 1 throw. The
			// result follows the dictionary's enumeration order.
			string[] keyAndValue = entry.Split(separator, 2);
			assetInfoByKey[keyAndValue[0]] = keyAndValue[1];
		}
		List<string> list = new List<string>(assetInfoByKey.Count);
		foreach (KeyValuePair<string, string> keyedAssetInfo in assetInfoByKey)
		{
			list.Add(keyedAssetInfo.Value);
		}
		return list;
	}
}
