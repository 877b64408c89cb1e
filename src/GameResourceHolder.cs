/*
 * Turns inspector-filled lists into dictionaries in Start and serves lookups from them afterwards,
 * so lookups made before Start find nothing. Prefabs, textures and materials are keyed by their
 * object name, special attacks by effectName, and the reward, hit, VFX, AI brain, volume damage
 * and shader variant entries by their explicit key. The name and special attack lookups return
 * null when missing, with special attacks falling back to a "Default" entry; the keyed category
 * getters index the dictionary directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameResourceHolder : MonoSingleton<GameResourceHolder>
{
	/// <summary>
	/// Keyed by GameObject.name, so two prefabs with the same name leave only the later one
	/// reachable.
	/// </summary>
	public List<GameObject> prefabReferences = new List<GameObject>();
	private Dictionary<string, GameObject> prefabMap = new Dictionary<string, GameObject>();

	public List<Texture> textureReferences = new List<Texture>();
	private Dictionary<string, Texture> textureMap = new Dictionary<string, Texture>();

	public List<Material> materialReferences = new List<Material>();
	private Dictionary<string, Material> materialMap = new Dictionary<string, Material>();

	/// <summary>
	/// effectName of each entry becomes its lookup key; include one named "Default" to give unknown
	/// names a fallback.
	/// </summary>
	public List<SpecialAttackData> specialAttackData = new List<SpecialAttackData>();
	private Dictionary<string, SpecialAttackData> specialAttackDataMap = new Dictionary<string, SpecialAttackData>();

	/// <summary>
	/// Not indexed in Start; callers use the list as is.
	/// </summary>
	public List<GameObject> introPrefabs = new List<GameObject>();

	public List<AssetKeyValuePair> buildingRewardPrefabs = new List<AssetKeyValuePair>();
	private Dictionary<string, GameObject> buildingRewardPrefabMap = new Dictionary<string, GameObject>();

	public List<AssetKeyValuePair> enemyRewardPrefabs = new List<AssetKeyValuePair>();
	private Dictionary<string, GameObject> enemyRewardPrefabMap = new Dictionary<string, GameObject>();

	public List<AssetKeyValuePair> buildingHitPrefabs = new List<AssetKeyValuePair>();
	private Dictionary<string, GameObject> buildingHitPrefabMap = new Dictionary<string, GameObject>();

	public List<AssetKeyValuePair> buildingVFXPrefabs = new List<AssetKeyValuePair>();
	private Dictionary<string, GameObject> buildingVFXPrefabMap = new Dictionary<string, GameObject>();

	public List<AssetKeyValuePair> aiBrainPrefabs = new List<AssetKeyValuePair>();
	private Dictionary<string, GameObject> aiBrainPrefabMap = new Dictionary<string, GameObject>();

	public List<AssetKeyValuePair> volumeDamagePrefabs = new List<AssetKeyValuePair>();
	private Dictionary<string, GameObject> volumeDamagePrefabMap = new Dictionary<string, GameObject>();

	/// <summary>
	/// Values that are not ShaderVariantCollection become null in the map because of the as cast.
	/// </summary>
	public List<ObjectKeyValuePair> shaderVariantCollections = new List<ObjectKeyValuePair>();
	private Dictionary<string, ShaderVariantCollection> shaderVariantCollectionsMap = new Dictionary<string, ShaderVariantCollection>();

	/// <summary>
	/// The four object lists skip null slots, while the key/value lists copy every pair's value as
	/// is, null values included.
	/// </summary>
	private void Start()
	{
		foreach (GameObject gameObject in prefabReferences)
		{
			if (gameObject != null)
			{
				prefabMap[gameObject.name] = gameObject;
			}
		}

		foreach (Texture texture in textureReferences)
		{
			if (texture != null)
			{
				textureMap[texture.name] = texture;
			}
		}

		foreach (Material material in materialReferences)
		{
			if (material != null)
			{
				materialMap[material.name] = material;
			}
		}

		foreach (SpecialAttackData specialAttackData in specialAttackData)
		{
			if (specialAttackData != null)
			{
				// A duplicate effectName overwrites the earlier entry.
				specialAttackDataMap[specialAttackData.effectName] = specialAttackData;
			}
		}

		// Each key/value list is copied in order, so the last pair with a given key wins.
		foreach (AssetKeyValuePair rewardPrefab in buildingRewardPrefabs)
		{
			buildingRewardPrefabMap[rewardPrefab.key] = rewardPrefab.value;
		}

		foreach (AssetKeyValuePair rewardPrefab in enemyRewardPrefabs)
		{
			enemyRewardPrefabMap[rewardPrefab.key] = rewardPrefab.value;
		}

		foreach (AssetKeyValuePair hitPrefab in buildingHitPrefabs)
		{
			buildingHitPrefabMap[hitPrefab.key] = hitPrefab.value;
		}

		foreach (AssetKeyValuePair vfxPrefab in buildingVFXPrefabs)
		{
			buildingVFXPrefabMap[vfxPrefab.key] = vfxPrefab.value;
		}

		foreach (AssetKeyValuePair aiBrainPrefab in aiBrainPrefabs)
		{
			aiBrainPrefabMap[aiBrainPrefab.key] = aiBrainPrefab.value;
		}

		foreach (AssetKeyValuePair volumeDamagePrefab in volumeDamagePrefabs)
		{
			volumeDamagePrefabMap[volumeDamagePrefab.key] = volumeDamagePrefab.value;
		}

		foreach (ObjectKeyValuePair shaderVariantCollectionPrefab in shaderVariantCollections)
		{
			shaderVariantCollectionsMap[shaderVariantCollectionPrefab.key] = shaderVariantCollectionPrefab.value as ShaderVariantCollection;
		}
	}

	/// <summary>
	/// TryGetValue leaves prefab null on a miss, so an unknown name returns null rather than
	/// throwing.
	/// </summary>
	public GameObject GetReferencedPrefab(string prefabName)
	{
		GameObject prefab;
		prefabMap.TryGetValue(prefabName, out prefab);

		return prefab;
	}

	public Texture GetReferencedTexture(string textureName)
	{
		Texture texture;
		textureMap.TryGetValue(textureName, out texture);

		return texture;
	}

	public Material GetReferencedMaterial(string materialName)
	{
		Material material;
		materialMap.TryGetValue(materialName, out material);

		return material;
	}

	/// <summary>
	/// For "Laser" with no entry, the "Default" entry's prefab is returned; with neither, null. An
	/// entry that exists but has no prefab returns null without falling back.
	/// </summary>
	public GameObject GetReferencedSpecialAttackPrefab(string prefabName)
	{
		SpecialAttackData saData;
		// set to special attack if one exists , otherwise use default
		if (specialAttackDataMap.TryGetValue(prefabName, out saData))
		{
			return saData.specialAttackPrefabReference;
		}

		if (specialAttackDataMap.TryGetValue("Default", out saData))
		{
			return saData.specialAttackPrefabReference;
		}

		return null;
	}

	/// <summary>
	/// Same lookup order as the prefab version; a found entry whose hudElement was never set yields
	/// its empty-string default, not null.
	/// </summary>
	public string GetReferencedSpecialAttackHUDName(string prefabName)
	{
		SpecialAttackData saData;

		// set to special attack if one exists , otherwise use default
		if (specialAttackDataMap.TryGetValue(prefabName, out saData))
		{
			return saData.hudElement;
		}

		if (specialAttackDataMap.TryGetValue("Default", out saData))
		{
			return saData.hudElement;
		}

		return null;
	}

	/// <summary>
	/// Same lookup order again, returning the entry's HUD material, which may itself be null.
	/// </summary>
	public Material GetReferencedSpecialAttackMaterial(string prefabName)
	{
		SpecialAttackData saData;
		// set to special attack if one exists , otherwise use default
		if (specialAttackDataMap.TryGetValue(prefabName, out saData))
		{
			return saData.hudMaterial;
		}

		if (specialAttackDataMap.TryGetValue("Default", out saData))
		{
			return saData.hudMaterial;
		}

		return null;
	}

	/// <summary>
	/// Indexing directly throws KeyNotFoundException for a missing key, unlike the Referenced
	/// getters; the five getters below behave the same way.
	/// </summary>
	public GameObject GetBuildingRewardPrefab(string key)
	{
		return buildingRewardPrefabMap[key];
	}

	public GameObject GetEnemyRewardPrefab(string key)
	{
		return enemyRewardPrefabMap[key];
	}

	public GameObject GetBuildingHitPrefab(string key)
	{
		return buildingHitPrefabMap[key];
	}

	public GameObject GetBuildingVFXPrefab(string key)
	{
		return buildingVFXPrefabMap[key];
	}

	public GameObject GetAIBrainPrefab(string key)
	{
		return aiBrainPrefabMap[key];
	}

	public GameObject GetVolumeDamagePrefab(string key)
	{
		return volumeDamagePrefabMap[key];
	}

	/// <summary>
	/// Can return null for a key whose value was not a ShaderVariantCollection.
	/// </summary>
	public ShaderVariantCollection GetShaderVariantCollection(string key)
	{
		return shaderVariantCollectionsMap[key];
	}
}
