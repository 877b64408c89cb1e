/*
 * Hands out asset factories addressed by "factoryID:assetID" keys, creating each from a registered
 * creator on first request and caching it by the full key, while recording which keys each context
 * asked for. It also loads the animator resource prefab on demand, runs the level unload and load
 * coroutines of the enemy, projectile and weapon managers, tracks assets requested by the map
 * editor for bulk release, and pre-touches textures and fonts to warm them up.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Custom key-value pair, as Unity does not support serialization of dictionary.
/// </summary>
[System.Serializable]
public class SpecialAttackData {
	/// <summary>
	/// effectName is the key GameResourceHolder files this entry under; an entry named "Default"
	/// serves as the fallback for unknown names.
	/// </summary>
	public string effectName;
	public GameObject specialAttackPrefabReference;

	public string hudElement = string.Empty;
	public Material hudMaterial;
}

/// <summary>
/// GameResourceHolder.Start copies lists of these into dictionaries, so a later pair with the same
/// key replaces an earlier one.
/// </summary>
[System.Serializable]
public class AssetKeyValuePair {
	public string key;
	public GameObject value;
}

/// <summary>
/// Holds a plain Object so the inspector can take any asset; GameResourceHolder casts the value to
/// ShaderVariantCollection with as.
/// </summary>
[System.Serializable]
public class ObjectKeyValuePair {
	public string key;
	public Object value;
}

public class GameAssetManager : MonoSingletonAuto<GameAssetManager>
{
	/// <summary>
	/// Creators keyed by the prefix before the colon, e.g. "SK" or "PF"; filled in Awake.
	/// </summary>
	private Dictionary<string, IGameAssetFactoryCreator> assetFactoryCreators = new Dictionary<string, IGameAssetFactoryCreator>();

	/// <summary>
	/// Keyed by the whole keyID, so each distinct asset gets one factory instance that later
	/// requests reuse.
	/// </summary>
	private Dictionary<string, IGameAssetFactory> assetFactoryCache = new Dictionary<string, IGameAssetFactory>();
	/// <summary>
	/// Context name to keyIDs requested under it; the default context is the empty string.
	/// </summary>
	private Dictionary<string, List<string>> assetFactoryCacheContexts = new Dictionary<string, List<string>>();

	/// <summary>
	/// keyIDs from AddMapEditorAsset, kept in request order and not deduplicated.
	/// </summary>
	private List<string> mapEditorAssets = new List<string>();

	private AssetBlob uiResidentAssets = null;

	private AssetRef animResourceRef = null;

	/// <summary>
	/// Registering in Awake makes the creators available before Start-time callers ask for
	/// factories; Dictionary.Add throws if a prefix is registered twice.
	/// </summary>
	private void Awake()
	{
		RegisterAssetFactory("SK", new AssetFactoryCreator<CharacterSkinFactory>());
		RegisterAssetFactory("PF", new AssetFactoryCreator<PrefabFactory>());
	}

	private void RegisterAssetFactory(string key, IGameAssetFactoryCreator fac)
	{
		assetFactoryCreators.Add(key, fac);
	}

	/// <summary>
	/// For "PF:Tree" the factoryID is "PF" and assetID "Tree"; a key with no colon throws on
	/// split[1], and with more colons ("PF:a:b") everything after the second part is ignored. The
	/// context is recorded before the lookup, even when the prefix is unknown and null is returned;
	/// that null is not cached, so a later call tries again.
	/// </summary>
	public IGameAssetFactory GetAssetFactory(string keyID, string context = "")
	{
		string[] split = keyID.Split(':');
		string factoryID = split[0];
		string assetID = split[1];

		IGameAssetFactory factory = null;
		
		// Utilize the key to track the context under which this asset is created.
		if (!assetFactoryCacheContexts.ContainsKey(context))
		{
			assetFactoryCacheContexts[context] = new List<string>();
		}

		assetFactoryCacheContexts[context].AddUnique(keyID);
		
		// Attempt to return cached instance.
		if (assetFactoryCache.TryGetValue(keyID, out factory))
		{
			return factory;
		}

		// None found, create a new one using the creator instance.
		IGameAssetFactoryCreator factoryCreator = null;
		if (!assetFactoryCreators.TryGetValue(factoryID, out factoryCreator))
		{
			return null;
		}

		factory = factoryCreator.Create(assetID);
		assetFactoryCache[keyID] = factory;

		return factory;
	}

	/// <summary>
	/// If the animator holder already exists the callback fires at once; otherwise it fires after
	/// the async load. Either way it receives false.
	/// </summary>
	public void LoadAnimators(System.Action<bool> del)
	{
		if (MonoSingleton<AnimResourceHolder>.ValidInstance())
		{
			del(false);
		}
		else
		{
			StartCoroutine(LoadAnimators_Async(del));
		}
	}

	private IEnumerator LoadAnimators_Async(System.Action<bool> del)
	{
		// Unlike others, this is a GameObject container instead of AssetObject.
		AssetRef assetRef = AssetManager.LoadAsset("Assets/GameData/GameResource/Prefabs/AnimResources.prefab", true);

		// Polls once per frame until the asset system marks the reference loaded.
		while (!assetRef.Loaded)
		{
			yield return null;
		}

		// Keeping the reference retains the loaded prefab asset after the instance is created.
		animResourceRef = assetRef;

		// Instantiate the assets and run.
		GameObject newGo = GameObject.Instantiate(assetRef.Asset) as GameObject;
		SingletonGlobals.ManualAddSingleton(newGo);

		AnimResourceHolder resourceHolder = MonoSingleton<AnimResourceHolder>.Instance;

		del(false);
	}

	/// <summary>
	/// Returns null until LoadAnimators has produced the holder.
	/// </summary>
	public RuntimeAnimatorController AnimController(string key)
	{
		if (!MonoSingleton<AnimResourceHolder>.ValidInstance())
		{
			return null;
		}
		else
		{
			return MonoSingleton<AnimResourceHolder>.Instance.AnimController(key);
		}
	}

	/// <summary>
	/// Each unload coroutine finishes before the next starts: enemies, then projectiles, then
	/// weapons.
	/// </summary>
	public IEnumerator TryUnloadLevelAssets()
	{
		yield return StartCoroutine(EnemyManager.Instance.UnloadEnemies_Async());
		yield return StartCoroutine(ProjectileManager.Instance.UnloadProjectilesAsync());
		yield return StartCoroutine(WeaponManager.Instance.UnloadLevelWeapons_Async());
	}

	public static IEnumerator LoadLevelCharactersAsync()
	{
		// Static, so it borrows the singleton instance to host the coroutine.
		yield return Instance.StartCoroutine(EnemyManager.Instance.LoadEnemies_Async());
	}

	public IEnumerator PreloadMapBuildings()
	{
		yield break;
	}

	//
	// Code for map editor.
	//
	public void AddMapEditorAsset(string assetKeyID, System.Action<bool> del = null)
	{
		// The key is recorded before the factory is looked up, and the lookup uses the default
		// empty context.
		mapEditorAssets.Add(assetKeyID);

		IGameAssetFactory assetFactory = GetAssetFactory(assetKeyID);
		// The callback is optional; when given it receives the factory's error flag unchanged.
		assetFactory.Load((bool err) => {
			if (del != null) { del(err); } return;
		});
	}

	public void RemoveMapEditorAsset(string assetKeyID)
	{
	}

	public void ReleaseAllMapEditorAssets()
	{
		// A key added twice is unloaded twice through the same cached factory; the factories stay
		// in the cache after the list is cleared.
		foreach (string assetKeyID in mapEditorAssets)
		{
			IGameAssetFactory assetFactory = GetAssetFactory(assetKeyID);
			if (assetFactory != null)
			{
				assetFactory.Unload((bool err) => { return; });
			}
		}

		mapEditorAssets.Clear();
	}

	public void TouchMaterials(List<GameObject> gameObjects)
	{
		string[] textureProperties = {
			"_MainTex",
			"_Cube",
			"_TransparencyLM",
			"_DirtyLensTexture",
			"_Mask", // Wreckage shader masking
			"_DecalTex" // Wreckage shader decal texture
        };

		// Used as a set of distinct shared materials; 256 is only the starting capacity.
		Dictionary<Material, Material> uniqueMaterials = new Dictionary<Material, Material>(256);
		foreach (GameObject gameObject in gameObjects)
		{
			// Includes inactive children, so disabled parts of the hierarchy are warmed too.
			var renderers = gameObject.GetComponentsInChildren<Renderer>(true);

			foreach (var renderer in renderers)
			{
				var materials = renderer.sharedMaterials;
				if (materials == null) { continue; }
				
				foreach (var material in materials)
				{
					// Casting to object compares the raw reference instead of going through
					// Unity's overloaded equality.
					if ((object)material == null) { continue; }

					if (!uniqueMaterials.ContainsKey(material))
					{
						uniqueMaterials[material] = material;
					}
				}
			}
		}

		// loop through all the textures and make sure memory allocation has occured for them
		foreach (KeyValuePair<Material, Material> e in uniqueMaterials)
		{
			var material = e.Key;

			foreach (string prop in textureProperties)
			{
				if (material.HasProperty(prop))
				{
					Texture tex = material.GetTexture(prop);
					// Reading width is enough to touch the texture; the value itself is discarded.
					if (tex != null) { int unused = tex.width; }
				}
			}
		}
	}

	/// <summary>
	/// Collects the distinct fonts used by every UITextBlock under the given objects, inactive ones
	/// included, and initializes with the current UI definition any font that still lacks its
	/// material or font info.
	/// </summary>
	public void WarmUpFonts(List<GameObject> warmUpList)
	{
        Dictionary<UIFont, UIFont> uniqueFontResources = new Dictionary<UIFont, UIFont>();
        foreach (GameObject gameObject in warmUpList)
        {
            var textBlocks = gameObject.GetComponentsInChildren<UITextBlock>(true);

            foreach (var textBlock in textBlocks)
            {
                // A text block with no FontStyle, or a style with no font, is skipped.
                UIFont fontResource = textBlock.FontStyle == null ? null : textBlock.FontStyle.font;
                if (fontResource == null)
                {
                    continue;
                }

                if (!uniqueFontResources.ContainsKey(fontResource))
                {
                    uniqueFontResources[fontResource] = fontResource;
                }
            }
        }

        UIDefinition currentDefinition = UIManager.Definition;
        foreach (KeyValuePair<UIFont, UIFont> kvp in uniqueFontResources)
        {
            UIFont fontResource = kvp.Key;
            if (fontResource.FontMaterial == null || fontResource.FontInfo == null)
            {
                kvp.Key.Init(currentDefinition);
            }
        }
    }
}
