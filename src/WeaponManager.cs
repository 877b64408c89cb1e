/*
 * Loads, creates and unloads weapon assets for a level, the character viewer and the player's
 * crafted weapon, all on one auto-created singleton. When "OnLevelReady" fires, it warms object
 * pools for enemy projectiles. LoadLevelWeaponsAsync loads the active mission's enemy weapons into
 * an AssetBlob, warms their pools, then drops any extra weapons loaded for the character viewer.
 * CreateWeapon and CreateEquipment instantiate prefabs that must already be known to AssetManager,
 * and BindWeaponPackage ties each instance to its database entry. CraftingPart and CraftingWeapon
 * track craft-part assets per slot, and the ComposeMetaWeapon methods assemble part prefabs under
 * a MetaWeaponRoot.
 */
using UnityEngine;
using ZALVATIA;
using ZALVATIA.Utils;
using static ZALVATIA.SceneManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed class WeaponManager : MonoSingletonAuto<WeaponManager>
{
    /// <summary>
    /// Blobs for crew and enemy weapons; LoadEnemyWeaponsAsync replaces the enemy blob and
    /// UnloadLevelWeapons_Async unloads and nulls both.
    /// </summary>
    AssetBlob crewWeaponAssets = null;
    AssetBlob enemyWeaponAssets = null;

    Dictionary<string, CraftingWeapon> weaponTypeToCraftWeaponMap = null;

    /// <summary>
    /// Extra weapon assets loaded by AddCharacterViewerWeaponAsync; they stay loaded until
    /// UnloadCharacterViewerWeapons runs.
    /// </summary>
    List<AssetRef> characterViewerWeapons = new List<AssetRef>();

    /// <summary>
    /// Player meta-weapon blobs keyed by the weapon type from MetaWeaponManager.
    /// </summary>
    Dictionary<string, AssetBlob> playerWeaponTypeAssets = new Dictionary<string, AssetBlob>();



    /// <summary>
    /// One craftable weapon part: its card definition, its prefab asset and, for every part type
    /// but "Skin", a transition prefab.
    /// </summary>
    public class CraftingPart
    {
        WeaponCraftPartCardDefinition cardDefinition = null;
        AssetRef assetRef = null;
        AssetRef transitionAssetRef = null;
        string friendlyID = string.Empty;

        public CraftingPart(string _friendlyID)
        {
            friendlyID = _friendlyID;

            // friendlyID is who we request with...
            cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<WeaponCraftPartCardDefinition>(friendlyID);
            // FindAsset only looks up the path, so assetRef may be null or not yet loaded until
            // LoadPartAsync runs.
            assetRef = AssetManager.FindAsset(cardDefinition.prefabPath);

            if (cardDefinition.partType != "Skin")
                transitionAssetRef = AssetManager.FindAsset(MonoSingletonAuto<WeaponManager>.Instance.CraftPartTransitionAssetName(cardDefinition.type, cardDefinition.partType));
        }

        public string FriendlyID()
        {
            return friendlyID;
        }

        /// <summary>
        /// Compares prefab paths, not friendly IDs, so two parts with different IDs that share one
        /// prefab count as duplicates.
        /// </summary>
        public bool IsDuplicateAsset(CraftingPart otherPart)
        {
            return (cardDefinition.prefabPath == otherPart.cardDefinition.prefabPath);
        }


        public bool Loaded()
        {
            // A part with no transition asset never counts as loaded, except a "Skin" part, for
            // which CraftingPart never fills transitionAssetRef.
            if (assetRef == null || (transitionAssetRef == null && cardDefinition.partType != "Skin"))
                return false;


            if (!assetRef.Loaded)
                return false;

            return true;
        }


        /// <summary>
        /// Loads the part prefab first and the transition second, waiting one frame at a time for
        /// each. If either LoadAsset call returns null the coroutine ends early, so a failed prefab
        /// load also leaves the transition unloaded.
        /// </summary>
        public IEnumerator LoadPartAsync()
        {
            if (assetRef == null || !assetRef.Loaded)
            {
                assetRef = AssetManager.LoadAsset(cardDefinition.prefabPath);
                if (assetRef == null)
                    yield break;

                while (!assetRef.Loaded)
                {
                    yield return null;
                }
            }


            if (transitionAssetRef == null)
                if (cardDefinition.partType != "Skin")
                {
                    transitionAssetRef = AssetManager.LoadAsset(MonoSingletonAuto<WeaponManager>.Instance.CraftPartTransitionAssetName(cardDefinition.type, cardDefinition.partType));
                    if (transitionAssetRef == null)
                        yield break;

                    while (!transitionAssetRef.Loaded)
                    {
                        yield return null;
                    }
                }
        }

        public string RarityName()
        {
            return cardDefinition.rarity;
        }

        public string PartTypeName()
        {
            return cardDefinition.partType;
        }

        public AssetRef GetAssetRef()
        {
            return assetRef;
        }


        /// <summary>
        /// Unloads only the part prefab; the transition ref is kept. Afterwards Loaded() returns
        /// false and LoadPartAsync will load the prefab again.
        /// </summary>
        public void FreeAssetRef()
        {
            if (assetRef != null)
            {
                assetRef.UnloadAsset();
                assetRef = null;
            }
        }


        public bool AssetExists()
        {
            return (AssetManager.AssetExists(cardDefinition.prefabPath));
        }

        public WeaponCraftPartCardDefinition CardDef()
        {
            return cardDefinition;
        }
    }

	/// <summary>
	/// Per-weapon crafting state: the candidate parts for each slot, keyed by part type, and the
	/// friendly ID picked for each slot.
	/// </summary>
	public class CraftingWeapon
	{
		public MetaWeaponRoot weaponRoot = null;
		public Dictionary<string, IList<CraftingPart>> partTypeToCraftingPartsMap = new Dictionary<string, IList<CraftingPart>>();
		public Dictionary<string, string> partTypeToCurrentPartMap = new Dictionary<string, string>();

        /// <summary>
        /// Frees the loaded prefab of each part that is not the chosen part in its slot, unless it
        /// shares a prefab path with that chosen part. Both maps must hold a key for every
        /// CraftWeaponPartTypes name, or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public void FlushUnusedPartAssets()
		{
			foreach(string enumName in EnumHelper.EnumNames(typeof(CraftWeaponPartTypes)))
			{
				if (partTypeToCraftingPartsMap[enumName] != null)
				{
					CraftingPart currentPart = CurrentPart(enumName);
					foreach(CraftingPart part in partTypeToCraftingPartsMap[enumName])
					{
						// ...current friendlyID we aren't using
						if (part.FriendlyID() != partTypeToCurrentPartMap[enumName])
							// ...and it is loaded
							if (part.GetAssetRef() != null && part.GetAssetRef().Loaded)
								// ...and it is not a current part in another slot
								if (currentPart == null || part.IsDuplicateAsset(currentPart) == false)
									part.FreeAssetRef();
					}
				}
			}
		}

		public string GetPreviousPart(string partType, string currentPart)
		{
			return PreviousPart(partType, currentPart).FriendlyID();
		}
		public string GetNextPart(string partType, string currentPart)
		{
			return NextPart(partType, currentPart).FriendlyID();
		}

		/// <summary>
		/// Steps back through the slot's list with wraparound: with three parts, the part at index
		/// 0 gives index 2. The list must not be empty.
		/// </summary>
		public CraftingPart PreviousPart(string partType, string currentPart)
		{
			IList<CraftingPart> parts = partTypeToCraftingPartsMap[partType];
			int i = parts.FindIndex(0, x => x.FriendlyID() == currentPart);
			int p = i - 1;
			if (p < 0)
				p = parts.Count - 1;
			return parts[p];
		}
		/// <summary>
		/// Steps forward with wraparound: with three parts, index 2 gives 3, which equals Count, so
		/// the result is index 0.
		/// </summary>
		public CraftingPart NextPart(string partType, string currentPart)
		{
			IList<CraftingPart> parts = partTypeToCraftingPartsMap[partType];
			int i = parts.FindIndex(0, x => x.FriendlyID() == currentPart);
			int p = i + 1;
			if (p == parts.Count)
				p = 0;
			return parts[p];
		}

		/// <summary>
		/// Returns the part whose friendly ID matches the slot's chosen ID, or null if no part in
		/// the list matches.
		/// </summary>
		public CraftingPart CurrentPart(string partType)
		{
			IList<CraftingPart> parts = partTypeToCraftingPartsMap[partType];
			string currentPart = partTypeToCurrentPartMap[partType];
			int i = parts.FindIndex(0, x => x.FriendlyID() == currentPart);
			if (i >= 0)
				return parts[i];
			return null;
		}


		public void Show(bool state)
		{
			// Unity's object check is false for a destroyed root as well as a null one.
			if (weaponRoot)
				weaponRoot.Show(state);
		}

		public void CommitToProfile(MetaID baseInternalID, int partExternalID, Func<bool, bool> del)
		{
		}
	}

	public static int DefaultUIPlayerWeapon = 1000;

	/// <summary>
	/// Hooks the level-ready event as soon as the singleton exists, so pools are warmed each time a
	/// level reports ready.
	/// </summary>
	public override void OnCreate()
	{
		RegisterEventListeners();
	}

	void RegisterEventListeners()
	{
		EventSet.EventDelegate del = delegate (MonoBehaviour obj, System.EventArgs  args) { OnLevelReady(); };
		EventManager.AddListener("OnLevelReady", del);
	}

	void OnLevelReady()
	{
		WarmUpProjectileObjectPools();
	}


	/// <summary>
	/// Builds and fully loads the new enemy blob before unloading the previous one; until then,
	/// enemyWeaponAssets still points to the old blob. Only loaded prefabs that carry a PoolObject
	/// component are passed to WarmUpObjectPools.
	/// </summary>
	public IEnumerator LoadEnemyWeaponsAsync()
	{
		var timeSpan = new ZALVATIA.Utils.DebugTimeSpan("Enemy weapons loading");

		var prevEnemyWeapons = enemyWeaponAssets;
		var newEnemyWeapons = new AssetBlob();
		// GetEnemyWeapons adds nothing when no mission is active, so the new blob can be empty.
		GetEnemyWeapons(newEnemyWeapons);
		yield return StartCoroutine(newEnemyWeapons.LoadAndYield(false));
		if (prevEnemyWeapons != null)
			prevEnemyWeapons.Unload();
		enemyWeaponAssets = newEnemyWeapons;

		var warmupPools = new List<PoolObject>(enemyWeaponAssets.AssetRefArray.Length);
		foreach(var asset in enemyWeaponAssets.AssetRefArray)
		{
			var prefab = asset.GetAsset<GameObject>();
			if(prefab == null)
				continue;

			var pool = prefab.GetComponent<PoolObject>();
			if(pool != null)
				warmupPools.Add(pool);
		}

		ObjectPools.WarmUpObjectPools(warmupPools);

		timeSpan.Log();
	}


	/// <summary>
	/// Enemy weapons load first, and character-viewer extras are dropped only after that load
	/// completes.
	/// </summary>
	public IEnumerator LoadLevelWeaponsAsync()
	{
		yield return StartCoroutine(LoadEnemyWeaponsAsync());

		// the character viewer may have loaded some extra weapons; 
		// unload those extras, since we no longer need them
		UnloadCharacterViewerWeapons();
	}

	/// <summary>
	/// Both fields are nulled, so the next LoadEnemyWeaponsAsync finds no previous blob to unload.
	/// </summary>
	public IEnumerator UnloadLevelWeapons_Async()
	{
		if (crewWeaponAssets != null)
			crewWeaponAssets.Unload();
		if (enemyWeaponAssets != null)
			enemyWeaponAssets.Unload();

		crewWeaponAssets = null;
		enemyWeaponAssets = null;

		yield break;
	}


	// These are assets loaded for the char viewer, in addition to the game assets
	public IEnumerator AddCharacterViewerWeaponAsync(string weaponID)
	{
		// A null database entry adds nothing. Otherwise each ID from AllWeapons is loaded in turn,
		// and each load finishes before the next one starts.
		var weapon = WeaponDatabase.GetWeaponByID(weaponID);
		var assetRefs = new List<AssetRef>();

		if (weapon != null)
		{ 
			foreach (var id in weapon.AllWeapons())
			{ 
		        AssetRef assetRef = AssetManager.LoadAsset(WeaponDatabase.WeaponAssetPathFromID(id));
		        while (!assetRef.Loaded)
		        {
		            yield return null;
		        }
			 
				characterViewerWeapons.Add(assetRef);
			}
		}

	}


	/// <summary>
	/// Unloads every viewer asset and clears the list, so a second call does nothing.
	/// </summary>
	public void UnloadCharacterViewerWeapons()
	{
		foreach (var a in characterViewerWeapons)
			a.UnloadAsset();

		characterViewerWeapons.Clear();
	}



	/// <summary>
	/// Adds one asset path per enemy weapon or equipment ID to the caller's blob; the blob is
	/// loaded later by the caller.
	/// </summary>
	void GetEnemyWeapons(AssetBlob assetBlob)
	{
		// don't do this until the decks are available
		if (MissionManager.ActiveMissionInstance == null)
			return;

		// first, get a listing of all the enemy weapon ids
		var weaponRefIDs = new List<string> { };
		EnumerateEnemyWeaponIDs(weaponRefIDs);

		// now, add them to the blob
		foreach (var weaponID in weaponRefIDs)
		{ 
			string assetPath = WeaponDatabase.WeaponAssetPathFromID(weaponID);
			assetBlob.AddAsset(assetPath);
		}

	}

    /// <summary>
    /// Requires an active mission; GetEnemyWeapons and WarmUpProjectileObjectPools check for one
    /// before calling. A card adds all of its weapon IDs only when its primary weapon ID is
    /// non-empty, and adds its equipment ID separately. The list can contain repeats.
    /// </summary>
    void EnumerateEnemyWeaponIDs(List<string> weaponIDs)
    {
		var enemyCards = MissionManager.ActiveMissionInstance.MissionDecks.AllEnemyCards();
		foreach (EnemyCard card in enemyCards)
		{
			if (card.GetPrimaryWeaponID() != string.Empty)
				weaponIDs.AddRange(card.GetAllWeaponIDs());
			if (card.GetEquipmentID() != string.Empty)
				weaponIDs.Add(card.GetEquipmentID());
		}
	}

	/// <summary>
	/// Expands every enemy weapon through AllWeapons and collects each non-empty projectile ID
	/// once, using AddUnique.
	/// </summary>
	public List<string> EnumerateLevelProjectiles()
	{
		var weaponRefIDs = new List<string>();
		EnumerateEnemyWeaponIDs(weaponRefIDs);

		var projectileIDs = new List<string>();

		foreach(string weaponID in weaponRefIDs)
		{
			var weaponDB = WeaponDatabase.GetWeaponByID(weaponID);           
			foreach(var id in weaponDB.AllWeapons())
			{
				var weaponInstance = WeaponDatabase.GetWeaponByID(id);

				if (string.IsNullOrEmpty(weaponInstance.projectileID)==false)
					projectileIDs.AddUnique(weaponInstance.projectileID);
			}
		}

		return projectileIDs;
	}


	public GameObject CreateWeapon(WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
	{
		return CreateWeaponPackage(weapInst, ownerType, ownerCharacterTypeMask);
	}

    /// <summary>
    /// Uses plain Instantiate instead of ObjectPools, and returns null if the prefab path is not
    /// known to AssetManager.
    /// </summary>
    public GameObject CreateEquipment(string id)
	{
		WeaponDatabase.WeaponDBItem weaponDBItem = WeaponDatabase.GetWeaponByID(id);
        string assetName = WeaponDatabase.WeaponAssetFullPath(weaponDBItem.prefabPath);
        AssetRef assetRef = AssetManager.FindAsset(assetName);
        if (assetRef != null)
        {
            return UnityEngine.Object.Instantiate(assetRef.Asset as GameObject);
        }

		return null;
    }

    /// <summary>
    /// Returns null and logs an error when the weapon's prefab path is not found in AssetManager.
    /// </summary>
    GameObject CreateWeaponPackage(WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
	{
		string assetName = WeaponDatabase.WeaponAssetFullPath(weapInst.prefabPath);
		AssetRef assetRef = AssetManager.FindAsset(assetName);
		if (assetRef != null)
		{
	        GameObject prefabInstance = assetRef.Asset as GameObject;
	        return CreateWeaponPackage(prefabInstance, weapInst, ownerType, ownerCharacterTypeMask);
		}
		Debug.LogError("OMG cannot find weapon asset - Weapon Type " + assetName);

		return null;
	}


    GameObject CreateWeaponPackage(GameObject weaponPrefab, WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
    {
        GameObject newObject = ObjectPools.Instantiate(weaponPrefab);
        BindWeaponPackage(newObject, weapInst, ownerType, ownerCharacterTypeMask);

        return newObject;
    }


    /// <summary>
    /// For enemy owners, only direct children that have a Renderer move to the "Default" layer;
    /// deeper descendants keep their layers. The instance name takes the form friendlyID, space,
    /// "[", prefab name, " ] ", instance ID, for example "A [B ] 42". Owner type and mask are set
    /// before BindWeaponDB and RegisterWeapon run.
    /// </summary>
    public void BindWeaponPackage(GameObject newObject, WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
    {
        if (newObject) {

            // Set all renderers to the right layer
            if (ownerType == Weapon.OwnerType.Enemy)
            {
                for (var c = 0; c < newObject.transform.childCount; c++)
                {
                    var child = newObject.transform.GetChild(c);
                    if (child != null)
                    {
                        var childGO = child.gameObject;
                        if (childGO.GetComponent<Renderer>() != null)
                            childGO.layer = LayerMask.NameToLayer("Default");
                    }
                }
            }

            string assetPrefabName = WeaponDatabase.WeaponAssetPrefabName(weapInst.prefabPath);
            newObject.name = weapInst.friendlyID + " [" + assetPrefabName + " ] " + newObject.GetInstanceID();
            var weaponScript = newObject.GetComponent<Weapon>();
            if (weaponScript) {
				weaponScript.ownerType = ownerType;
				weaponScript.ownerTypeMask = ownerCharacterTypeMask;
                weaponScript.BindWeaponDB(weapInst);
                weaponScript.RegisterWeapon(newObject);
            }
        }
    }


    /// <summary>
    /// Composes a fresh MetaWeaponRoot, because the current weapon passed in is null, and applies
    /// the skin's material map for the player's weapon type if a MetaWeaponSkin is found in the
    /// children.
    /// </summary>
    GameObject CreateCraftWeaponPackage(WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
    {
		var partInstanceName = MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType();
	    string tempName = "PlayerCraftWeapon_" + partInstanceName;
        var externalIDs = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponPartExternalIDs();
	    var newObject = ComposeMetaWeapon(tempName, null, externalIDs); // null root so we make new
	    var newGo = newObject.gameObject;

	    var skin = newGo.GetComponentInChildren<MetaWeaponSkin>();
	    if (skin != null)
	        newObject.ApplyWeaponSkin(skin.MaterialMap(partInstanceName));

		BindWeaponPackage(newGo, weapInst, ownerType, ownerCharacterTypeMask);
        // BindWeaponPackage has just renamed the object to the database form, so the craft-weapon
        // name is restored here.
        newGo.name = tempName;

        return newGo;
    }




	/// <summary>
	/// Repeated weapon IDs are removed before lookup, and IDs with no database entry are skipped.
	/// For each projectile prefab, both the prefab's own PoolObject and those its Projectile
	/// reports as embedded are collected.
	/// </summary>
	void WarmUpProjectileObjectPools()
	{
		// don't do this until the decks are available
		if (MissionManager.ActiveMissionInstance == null)
			return;

		// get all enemy weapon IDs and gin up the effects/projectiles for these weapons
		var weaponRefIDs = new List<string> { };
		EnumerateEnemyWeaponIDs(weaponRefIDs);
		var weaponRefIDsArray = weaponRefIDs.Distinct().ToArray();

        var poolObjects = new List<PoolObject>();
		foreach (var weaponID in weaponRefIDsArray)
		{
			var weaponDB = WeaponDatabase.GetWeaponByID(weaponID);
			if (weaponDB == null)
				continue;
			
			GameObject projectilePrefab = MonoSingletonAuto<ProjectileManager>.Instance.GetProjectilePrefabByID(weaponDB.projectileID);
			if (projectilePrefab)
			{
				// is this a pooled object itself?
				var projectilePool = projectilePrefab.GetComponent<PoolObject>();
				if (projectilePool)
				{
					poolObjects.Add(projectilePool);
				}

				var projectile = projectilePrefab.GetComponent<Projectile>();
				if (projectile != null)
				{
					projectile.GetEmbeddedPoolObjects(poolObjects);
					// This sets the damage type on the projectile prefab's component, not on a
					// spawned instance.
					projectile.projectileDamageType = ProjectileManager.Instance.GetProjectileDamageTypeByID(weaponDB.projectileID);
				}
			}
		}

		// because many projectiles will use the same resource objects, we need to eliminate the duplicates
		var pools = poolObjects.Distinct().ToArray();
		ObjectPools.WarmUpObjectPools(pools);
  	}



	/// <summary>
	/// The blob is stored under the weapon type before loading starts, so
	/// UnloadPlayerMetaWeaponAssets can reach it even while the load is still running.
	/// </summary>
	public IEnumerator LoadPlayerMetaWeaponAssetsAsync()
	{
		// Grab the asset names of the player weapon,
		// key the blob by weapon type and load asynchronously
		var weaponType = MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType();
		var assetNames = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponAssets();
		
		var partBlob = new AssetBlob(assetNames);
		playerWeaponTypeAssets[weaponType] = partBlob;

		yield return StartCoroutine(partBlob.LoadAndYield(false));
	}

	/// <summary>
	/// Unloads every stored blob but leaves its entry in the dictionary.
	/// </summary>
	public IEnumerator UnloadPlayerMetaWeaponAssets()
	{
		foreach (var blob in playerWeaponTypeAssets.Values)
			if (blob != null)
				blob.Unload();
		yield break;
	}



    MetaWeaponRoot ComposeMetaWeapon(string newName, MetaWeaponRoot currentWeapon, IEnumerable<int> externalIDs)
    {
    	var prefabs = new List<GameObject> { };
		return ComposeMetaWeapon(newName, currentWeapon, prefabs);
    }

    /// <summary>
    /// Looks up each friendly ID's card and gathers its prefab and, for every part type but "Skin",
    /// its transition prefab. Paths that FindAsset cannot resolve, or that hold no GameObject, are
    /// skipped, so the two lists need not line up index for index.
    /// </summary>
    MetaWeaponRoot ComposeMetaWeaponAndTransitions(string newName, MetaWeaponRoot currentWeapon, IEnumerable<string> friendlyIDs)
    {
    	var weaponPrefabs = new List<GameObject> { };
    	var transitionPrefabs = new List<GameObject> { };

		foreach (string friendlyID in friendlyIDs)
		{
			var card = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<WeaponCraftPartCardDefinition>(friendlyID);

			string assetName = card.prefabPath;
			AssetRef assetRef = AssetManager.FindAsset(assetName);
			if (assetRef != null)
			{
				var prefab = assetRef.Asset as GameObject;
				if (prefab)
					weaponPrefabs.Add(prefab);
			}

			if (card.partType != "Skin")
			{
				assetName = CraftPartTransitionAssetName(card.type, card.partType);
				assetRef = AssetManager.FindAsset(assetName);
				if (assetRef != null)
				{
					var prefab = assetRef.Asset as GameObject;
					if (prefab)
						transitionPrefabs.Add(prefab);
				}
			}
		}

		return ComposeMetaWeaponAndTransitions(newName, currentWeapon, weaponPrefabs, transitionPrefabs);
    }



    /// <summary>
    /// A null currentWeapon produces a new object at the local origin with WeaponProjectile and
    /// MetaWeaponRoot added. A non-null one is recomposed in place and returned as is.
    /// </summary>
    MetaWeaponRoot ComposeMetaWeapon(string newName, MetaWeaponRoot currentWeapon, IEnumerable<GameObject> weaponPrefabs)
    {
		// first time in...spin up a new weapon
		if (currentWeapon == null)
		{
			var newMetaWeapon = new GameObject(newName);
			newMetaWeapon.AddComponent<WeaponProjectile>();
			currentWeapon = newMetaWeapon.AddComponent<MetaWeaponRoot>();
			newMetaWeapon.transform.localPosition = Vector3.zero;
		}
		currentWeapon.ComposeWeapon(weaponPrefabs);
		return currentWeapon;
    }
	/// <summary>
	/// Same creation rule as ComposeMetaWeapon, but it passes the transition prefabs to the root
	/// along with the part prefabs.
	/// </summary>
	MetaWeaponRoot ComposeMetaWeaponAndTransitions(string newName, MetaWeaponRoot currentWeapon, IEnumerable<GameObject> weaponPrefabs, IEnumerable<GameObject> transitionPrefabs)
	{
		// first time in...spin up a new weapon
		if (currentWeapon == null)
		{
			var newMetaWeapon = new GameObject(newName);
			newMetaWeapon.AddComponent<WeaponProjectile>();
			currentWeapon = newMetaWeapon.AddComponent<MetaWeaponRoot>();
			newMetaWeapon.transform.localPosition = Vector3.zero;
		}
		currentWeapon.ComposeWeaponAndTransitions(weaponPrefabs, transitionPrefabs);
		return currentWeapon;
	}




	public WeaponCraftPartCardDefinition GetEquippedWeaponPartCard(string wepType, string partType)
	{
		return null;
	}


    public bool AlreadyEquippedTutorialWeapon()
	{
		return false;
	}



	/// <summary>
	/// Removes only the literal "Common" and the type text: type "Rifle" with "CommonRifleGrip"
	/// gives "Grip". Other rarity words stay.
	/// </summary>
	string StripTypeAndRarity(string type, string strip)
	{
		// remove rarity and type strings
		var s = strip.Replace("Common", string.Empty);
		var s2 = s.Replace(type, string.Empty);
		return s2;
	}


	/// <summary>
	/// Each friendly ID becomes a CraftingPart, which looks up its card and assets. Parts whose
	/// prefab path does not exist are dropped from the result.
	/// </summary>
	IList<CraftingPart> EnumerateCraftingParts(string weaponType, string partType)
	{
		var craftingParts = new List<CraftingPart>();

        IList<string> friendlyIDs = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumerateWeaponPartFriendlyIDs(weaponType, partType);

        foreach(string friendlyID in friendlyIDs)
        {
            var part = new CraftingPart(friendlyID);
            if (part.AssetExists())
            	craftingParts.Add(part);
		}

		return craftingParts;
	}


	Dictionary<string, CraftingWeapon> BuildCraftingMaps(MetaCard externalBaseCard = null, List<MetaCard> profileCardList = null)
	{
		var weaponPartMaps = new Dictionary<string, CraftingWeapon>();

		return weaponPartMaps;
	}




	/// <summary>
	/// The path depends only on partType: partType "Stock" gives the Transitions_AR folder path
	/// ending in "PF_WEP_TRANS_AR_Stock.prefab".
	/// </summary>
	public string CraftPartTransitionAssetName(string weaponType, string partType)
	{
		return ("Assets/Weapons_Heist/Prefabs/Transitions_AR/PF_WEP_TRANS_AR_" + partType + ".prefab");
	}
}
