using System;
using System.Collections.Generic;

/// <summary>
/// The island art themes and the theme dressings. Theme names, their path keys, defaults and the
/// themes allowed for PvP and PvE islands come from the meta consts; the dressing definitions come
/// from the Dressings data file. Asset paths are written once for all themes with the token
/// &lt;THEME&gt;, which each theme's key replaces.
/// </summary>
public class ThemeManager : MonoSingletonAuto<ThemeManager>
{
	public const string ThemeToken = "<THEME>";
	public const string BaseDressingID = "dressingBase";

	public class ListDressingDefinition
	{
		public List<DressingDefinition> data;
	}

	private List<DressingDefinition> dressingDefinitions = new List<DressingDefinition>();
	private Dictionary<string, DressingDefinition> dressingDefinitionMap = new Dictionary<string, DressingDefinition>();
	private string currentTheme;

	/// <summary>
	/// Count of data files requested by LoadData.
	/// </summary>
	public int EnumerateData()
	{
		return 1;
	}

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("Dressings.JSON", (string data) => {
			// The file is a JSON array of dressing definitions.
			dressingDefinitions = ZALVATIAJson.ToObject<List<DressingDefinition>, ListDressingDefinition>(data, ZALVATIAJson.JsonLib.UnityJson) ?? new List<DressingDefinition>();
			dressingDefinitionMap = new Dictionary<string, DressingDefinition>();
			// Duplicate friendly IDs keep the last entry.
			foreach (DressingDefinition candidate in dressingDefinitions)
			{
				dressingDefinitionMap[candidate.friendlyID] = candidate;
			}
		});
	}

	public DressingDefinition GetDressingDefinition(string friendlyID)
	{
		DressingDefinition definition;
		dressingDefinitionMap.TryGetValue(friendlyID, out definition);
		return definition;
	}

	/// <summary>
	/// (friendly ID, asset key) of every dressing but the base one that has an asset at this LOD
	/// in the current theme.
	/// </summary>
	public List<KeyValuePair<string, string>> DressingAssetKeys(int assetLOD)
	{
		List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>();
		foreach (DressingDefinition definition in dressingDefinitions)
		{
			if (definition.friendlyID == BaseDressingID)
			{
				continue;
			}
			string key = definition.AssetKey(assetLOD);
			if (!string.IsNullOrEmpty(key))
			{
				keys.Add(new KeyValuePair<string, string>(definition.friendlyID, key));
			}
		}
		return keys;
	}

	/// <summary>
	/// The selected theme; the default theme until one is selected.
	/// </summary>
	public string CurrentTheme()
	{
		if (currentTheme == null)
		{
			currentTheme = DefaultTheme();
		}
		return currentTheme;
	}

	public void SelectTheme(string theme)
	{
		currentTheme = ValidateTheme(theme);
	}

	/// <summary>
	/// The theme itself when it is a known theme, else the default theme.
	/// </summary>
	public string ValidateTheme(string theme)
	{
		if (theme != null && Array.IndexOf(ThemeNames(), theme) >= 0)
		{
			return theme;
		}
		return DefaultTheme();
	}

	/// <summary>
	/// Keeps the current theme if PvP islands allow it, else takes the PvP default.
	/// </summary>
	public void BindThemePVP()
	{
		MetaConsts consts = MetaConstsManager.metaConsts;
		BindTheme((consts != null) ? consts.validThemesPVP : null, (consts != null) ? consts.defaultThemePVP : null);
	}

	/// <summary>
	/// Keeps the current theme if PvE islands allow it, else takes the PvE default.
	/// </summary>
	public void BindThemePVE()
	{
		MetaConsts consts = MetaConstsManager.metaConsts;
		BindTheme((consts != null) ? consts.validThemesPVE : null, (consts != null) ? consts.defaultThemePVE : null);
	}

	private void BindTheme(List<string> validThemes, string defaultTheme)
	{
		string theme = CurrentTheme();
		// No list means every theme is allowed.
		if (validThemes == null || validThemes.Count == 0 || validThemes.Contains(theme))
		{
			return;
		}
		currentTheme = ValidateTheme(defaultTheme);
	}

	/// <summary>
	/// Per theme name, the asset keys by LOD: each entry of tokenizedAssetPaths, or where it is
	/// missing or empty the base's entry at the same index, with the theme's key put in place of
	/// the theme token. E.g. "PF:Island/&lt;THEME&gt;/Hut.prefab" gives "PF:Island/Trop/Hut.prefab" for
	/// a theme keyed "Trop". A theme with no key uses its name.
	/// </summary>
	public Dictionary<string, List<string>> ResolveAssetPaths(string[] tokenizedAssetPaths, string[] baseTokenizedAssetPaths)
	{
		string[] paths = tokenizedAssetPaths ?? new string[0];
		string[] basePaths = baseTokenizedAssetPaths ?? new string[0];
		int count = Math.Max(paths.Length, basePaths.Length);

		string[] names = ThemeNames();
		string[] keys = (MetaConstsManager.metaConsts != null && MetaConstsManager.metaConsts.themeKeys != null) ? MetaConstsManager.metaConsts.themeKeys : new string[0];

		Dictionary<string, List<string>> resolved = new Dictionary<string, List<string>>();
		for (int t = 0; t < names.Length; t++)
		{
			string themeKey = (t < keys.Length && !string.IsNullOrEmpty(keys[t])) ? keys[t] : names[t];
			List<string> list = new List<string>(count);
			for (int i = 0; i < count; i++)
			{
				string path = (i < paths.Length) ? paths[i] : null;
				if (string.IsNullOrEmpty(path))
				{
					path = (i < basePaths.Length) ? basePaths[i] : null;
				}
				list.Add(string.IsNullOrEmpty(path) ? string.Empty : path.Replace(ThemeToken, themeKey));
			}
			resolved[names[t]] = list;
		}
		return resolved;
	}

	private static string[] ThemeNames()
	{
		MetaConsts consts = MetaConstsManager.metaConsts;
		return (consts != null && consts.themeNames != null) ? consts.themeNames : new string[0];
	}

	/// <summary>
	/// The meta consts' default theme, else the first theme; null when no theme is known.
	/// </summary>
	private static string DefaultTheme()
	{
		MetaConsts consts = MetaConstsManager.metaConsts;
		string[] names = ThemeNames();
		if (consts != null && consts.defaultTheme != null && Array.IndexOf(names, consts.defaultTheme) >= 0)
		{
			return consts.defaultTheme;
		}
		return (names.Length > 0) ? names[0] : null;
	}
}
