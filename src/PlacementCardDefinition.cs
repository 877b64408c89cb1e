/*
 * Serializable definition for placement cards; it pools its strings after Unity deserializes it,
 * lazily links to a base definition through baseID, and resolves theme-specific asset paths on
 * first use.
 */
using UnityEngine;

[System.Serializable]
public class PlacementCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	// --------------------------------------------
	// Generated

	public string[] removeCost;
	public string[] removeReward;
	public int levelUpTime;
	public string name;
	public string description;
	public string baseID;
	public string[] tokenizedAssetPathALL;

	// ---- End Generated Data ----
	// -------------------------------
	PlacementCardDefinition baseDefinition = null;
	/// <summary>
	/// Built once per instance from this card's and the base definition's tokenized paths, and
	/// keyed by theme name.
	/// </summary>
	System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> resolvedAssetMap = null;


	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		PoolBaseStrings();

		baseID = GlobalStringCache.String( baseID, typeof( PlacementCardDefinition ), "baseID" );
		name = GlobalStringCache.String( name, typeof( PlacementCardDefinition ), "name" );
		description = GlobalStringCache.String( description, typeof( PlacementCardDefinition ), "description" );
		GlobalStringCache.Strings( tokenizedAssetPathALL, typeof( PlacementCardDefinition ), "tokenizedAssetPathALL" );
	}

	public static PlacementCardDefinition Definition(MetaCard card)
	{
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<PlacementCardDefinition>( card.FID );
	}

	public PlacementCardDefinition BaseDefinition()
	{
		// Cached after the first call; a null baseID makes the definition its own base.
		if ( baseDefinition == null )
		{
			if ( baseID == null )
			{
				baseDefinition = this;
			}
			else
			{
				baseDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<PlacementCardDefinition>( baseID );
			}
		}
		return baseDefinition;
	}

	public string AssetKey( int loHi )
	{
		// A null or empty baseID gives an empty key without calling the theme manager.
		if ( string.IsNullOrEmpty( baseID ) )
		{
			return string.Empty;
		}

		if ( resolvedAssetMap == null )
		{
			resolvedAssetMap = MonoSingletonAuto<ThemeManager>.Instance.ResolveAssetPaths( tokenizedAssetPathALL,
																					BaseDefinition().tokenizedAssetPathALL );
		}

		string theme = MonoSingletonAuto<ThemeManager>.Instance.CurrentTheme();
		// The map is built once but looked up under the current theme on every call; a theme
		// missing from the map makes the dictionary indexer throw.
		System.Collections.Generic.List<string> resolvedThemeAssetPath = resolvedAssetMap[theme];
		return resolvedThemeAssetPath[loHi];
	}
}
