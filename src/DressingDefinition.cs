/*
 * Describes a dressing asset. AssetKey picks its asset path for an LOD index under the current
 * theme.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DressingDefinition
{
	public string friendlyID;

	public int[] validLODs;

	public string[] tokenizedAssetPathALL;

	private Dictionary<string, List<string>> resolvedAssetMap;

	public DressingDefinition BaseDefinition()
	{
		return MonoSingletonAuto<ThemeManager>.Instance.GetDressingDefinition("dressingBase");
	}

	public string AssetKey(int loHi)
	{
		if (resolvedAssetMap == null)
		{
			// The map is resolved once through ThemeManager, from this definition's paths and
			// those of the dressingBase definition. Later calls reuse it.
			resolvedAssetMap = MonoSingletonAuto<ThemeManager>.Instance.ResolveAssetPaths(tokenizedAssetPathALL, BaseDefinition().tokenizedAssetPathALL);
		}
		// When validLODs is set and lacks loHi the key is empty, while a null validLODs allows
		// every index.
		if (validLODs != null && validLODs.FindIndex(0, (int x) => x == loHi) == -1)
		{
			return string.Empty;
		}
		string theme = MonoSingletonAuto<ThemeManager>.Instance.CurrentTheme();
		List<string> list = resolvedAssetMap[theme];
		// loHi indexes the current theme's list directly.
		return list[loHi];
	}
}
