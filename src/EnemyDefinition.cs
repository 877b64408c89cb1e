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

	/// <summary>
	/// Same as AssetInfoForLevel but with the "SK:" and "PF:" markers removed.
	/// </summary>
	public string RawAssetInfoForLevel(int level, int detailLevel)
	{
		string text = AssetInfoForLevel(level, detailLevel);
		text = text.Replace("SK:", string.Empty);
		text = text.Replace("PF:", string.Empty);
		return text;
	}

	/// <summary>
	/// detailLevel 1 picks the high list; any other value picks the low list. Levels past the end
	/// clamp to the last entry, so level 9 with 4 entries gives index 3.
	/// </summary>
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
				string[] array = assetPathTokens;
				foreach (string text in array)
				{
					string[] array2 = text.Split(':');
					// Entries without exactly one colon are ignored.
					if (array2.Length == 2)
					{
						assetTokens.Add(new KeyValuePair<string, string>("<" + array2[0] + ">", array2[1]));
					}
				}
			}
		}
		List<string> list = assetInfoLevelL;
		if (detailLevel == 1)
		{
			list = assetInfoLevelH;
		}
		level = Mathf.Min(level, list.Count() - 1);
		string text2 = list[level];
		if (assetPathTokens != null)
		{
			foreach (KeyValuePair<string, string> assetToken in assetTokens)
			{
				// Replaces each "<name>" with its value, in the order the tokens were listed.
				text2 = text2.Replace(assetToken.Key, assetToken.Value);
			}
		}
		return text2;
	}

	/// <summary>
	/// Each entry is "key:value"; the split at the first colon only lets values hold colons. A
	/// later duplicate key overwrites the value, and the order relies on Dictionary enumeration.
	/// </summary>
	private List<string> BuildAssetInfoLevels(string[] assetInfoLevels)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		char[] separator = new char[1]
		{
			':'
		};
		string[] array = assetInfoLevels;
		foreach (string text in array)
		{
			string[] array2 = text.Split(separator, 2);
			dictionary[array2[0]] = array2[1];
		}
		List<string> list = new List<string>(dictionary.Count);
		foreach (KeyValuePair<string, string> item in dictionary)
		{
			list.Add(item.Value);
		}
		return list;
	}
}
