/*
 * Runs one placed building through its whole life on the island map. Initialise links the building
 * to its card, attaches the intact and rubble objects, sets up health, storage gauges, spawners
 * and the kill target, then enters the Asleep mode. Each frame, Update initialises the
 * destructible group once, reruns Refresh when the building is marked dirty, and ticks the mode
 * machine. The modes run Asleep, Awake, FatalHit, Destroying and then Destroyed, or CollapseActive
 * on an external event. Hits and enemy kills lower health, and Awake_Update watches for death to
 * start the collapse. A static flag lets any instance ask for every building's booster buffs to be
 * rebuilt across the grid on the next LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingController : MonoBehaviour, IMapEditor
{	
	/// <summary>
	/// Each value is cast to int and registered with logicController in RegisterLogicModes. None
	/// has no callbacks. IsActive treats None, Asleep and Destroyed as inactive and every other
	/// mode as active.
	/// </summary>
	public enum BuildingMode 
	{
		None,
		Asleep,
		Awake,
		FatalHit,
		Destroying,
		Destroyed,
		CollapseActive,
	}

	public enum AttackDirection
	{
		Normal,
		CornerForward,
		CornerReverse,
	}

	/// <summary>
	/// Seconds that FatalHit counts down before it hands over to Destroying.
	/// </summary>
	const float collapseDelayMaxTime = 0.5f;
    /// <summary>
    /// Also sizes the camera shake in Collapse_Start. A 6 m tall building gives 6 / 6 * 2 + 1 = 3
    /// seconds of shake.
    /// </summary>
    const float collapseDropRate = 6.0f;                    // In meters per second
	/// <summary>
	/// Seconds that Collapse_Update waits before reporting the end, for buildings whose definition
	/// says they cannot collapse.
	/// </summary>
	const float nonCollapseDestroyedMaxTime = 0.5f;
	/// <summary>
	/// Awake_Update and IsBuildingDead treat any health at or below this value as dead, so a tiny
	/// float remainder left after the last hit still counts as a kill.
	/// </summary>
	const float buildingDeadHealth = 0.01f;

	/// <summary>
	/// Base camera mode for this building. GetCameraViewType can replace it depending on subtype,
	/// hex count and vehicleMode.
	/// </summary>
	public CameraManager.ShooterCamMode cameraViewType;
	/// <summary>
	/// Replaces either vehicle camera mode in GetCameraViewType. Initialise sets it to ground when
	/// a card attribute names a tank, and to air otherwise.
	/// </summary>
	CameraManager.ShooterCamMode vehicleMode = CameraManager.ShooterCamMode.VehicleAir;

	public GameObject collapseVFXPrefab;
	public GameObject focalPointObject;

	/// <summary>
	/// Anchor for the intact and rubble objects, the trigger and dressing roots and the building
	/// VFX. When it is null, this transform's own origin is used.
	/// </summary>
	public GameObject buildingPositioner;
	/// <summary>
	/// GetSquadPositionerInfo reports nothing and returns false while this is null.
	/// </summary>
	public GameObject squadPositioner;
	public GameObject specialAttackPositioner;
	public GameObject forwardLimiter;
	public GameObject backLimiter;
	
	/// <summary>
	/// Not serialised, so it starts false on every load. EnterScope adds the hit tint to the intact
	/// object only when this is set.
	/// </summary>
	[NonSerialized] public bool onRoute = false;
	public bool invulnerable = false;

	/// <summary>
	/// Posted to the audio event manager at the start of a collapse, unless it is empty.
	/// </summary>
	public string collapseSFX = string.Empty;

	/// <summary>
	/// Enabled when the building wakes and switched off when it sleeps, hides or dies. Its Complete
	/// flag counts as building death, the same as empty health.
	/// </summary>
	public ActionScene actionScene = null;
	/// <summary>
	/// Filled lazily by FindLogicTimelineByName when it is left unassigned. The sleep and wake
	/// modes play the "AsleepRange" and "AwakeRange" ranges on it.
	/// </summary>
	public ZALVATIA.TimelineController logicTimeline = null;
	public string destructionDeck = "hard";

	public string logicTimelineName = string.Empty;

	public string overrideKillRequirementText;
	public string overrideKillRequirementText2;
		
	/// <summary>
	/// The instance already held by this link is reparented under the building, not cloned. It
	/// becomes mainIntactObj.
	/// </summary>
	[HideInInspector] public ZALVATIA.PrefabLink buildingPrefabLink = null;
	[HideInInspector] public ZALVATIA.PrefabLink destroyedPrefabLink = null;

	/// <summary>
	/// Set once CreateBuildingObjects has attached the objects, and cleared by
	/// DestroyBuildingObjects.
	/// </summary>
	public bool CreatedObjects { get; private set; }

	GameObject mainIntactObj = null;
	GameObject mainDestroyedObj = null;

	/// <summary>
	/// Created by FatalHit or CollapseActive with a plain Instantiate. DustSettle_Update destroys
	/// it and nulls this field once its particles have died out.
	/// </summary>
	GameObject collapseVFXObj = null;

	BuildingDestructibleGroup destructibleGroup = null;
	/// <summary>
	/// Makes Update attempt the destructible-group setup only on its first run.
	/// </summary>
	bool destructibleGroupInitialised = false;

	/// <summary>
	/// Captured from the focal object, or from this transform, when the building wakes. FocalPoint
	/// lowers it by collapseOffset.
	/// </summary>
	Vector3 focalPoint = Vector3.zero;

	/// <summary>
	/// World-space union of the intact object's mesh bounds. Its height sets how far and for how
	/// long the collapse drops.
	/// </summary>
	Bounds intactBounds;
	Bounds destroyedBounds;

	LogicControllerBase logicController = new LogicControllerBase();

	bool isDestroying = false;
	bool isDestroyed = false;
	/// <summary>
	/// Stage counter for CollapseActive_Update, running 0 to 3.
	/// </summary>
	int destroyStage = 0;
	bool isHidden = false;
	float timer = 0.0f;
	/// <summary>
	/// Metres the intact object has sunk during a collapse. It is always zero or negative and
	/// returns to zero in Asleep_Start.
	/// </summary>
	float collapseOffset = 0.0f;
	float revealTimer = 0.0f;
	float revealMaxTime = 0.0f;

	/// <summary>
	/// Shared by every building. It is set by ForceRefreshAllBoosters and consumed by the first
	/// LateUpdate that sees it.
	/// </summary>
	static bool refreshAllBoosters = false;
	/// <summary>
	/// Keys of the form "RRRxCCC" for each standing booster found by the last RefreshAllBoosters.
	/// </summary>
	static List<string> activeBoosterIDs = new List<string>();

	/// <summary>
	/// Cache filled by GetBuildingCardDefinition on its first successful lookup and never refreshed
	/// afterwards.
	/// </summary>
	BuildingCardDefinition buildingCardDefinition = null;
    MetaID buildingCardIID = null;
	string buildingCardFID = null;
	/// <summary>
	/// The card's resource quantity, capped at 1. It scales the storage gauges, which DoApplyDamage
	/// lowers further as health drops.
	/// </summary>
	float resourceNormalisedAmount = 0.0f;

	Health buildingHealth = null;
	TintChildMaterials hitTint = null;
	StorageLevel[] storageLevels = new StorageLevel[0];

	/// <summary>
	/// Set by SetDirty and by Initialise. The next Update runs Refresh and then clears it.
	/// </summary>
	bool dirty = false;
	/// <summary>
	/// A row or column of -1 means no override, and the card's own grid position is used instead.
	/// </summary>
	GridLocation overrideCellLocation;

	// -------------------------------------------------------------------------
    
	public int CompletionKills()
    {
		return completionKills;
    }
    
	// -------------------------------------------------------------------------

	public static void ForceRefreshAllBoosters()
	{
		refreshAllBoosters = true;
	}

	/// <summary>
	/// Whichever instance's LateUpdate runs first performs the rebuild for the whole grid and
	/// clears the flag, so the other instances skip it that frame.
	/// </summary>
	void LateUpdate()
	{
		if (refreshAllBoosters)
		{
			RefreshAllBoosters(MissionManager.GetIslandCards());
			refreshAllBoosters = false;
        }
	}

	public string BuildingCardFriendlyID()
	{
		return buildingCardFID;
	}
	
    public MetaID BuildingCardMetaID()
    {
        return buildingCardIID;
	}

	/// <summary>
	/// Null until Initialise creates the dictionary.
	/// </summary>
	public Dictionary<GridLocation, List<EquippedBuff>> Buffs()
	{
		return buffs;
	}

    /// <summary>
    /// The IID is used for card lookups on the island and for mission tracking. The FID selects the
    /// card definition.
    /// </summary>
    public void LinkToCard(MetaCard card)
	{
		this.buildingCardIID = card.IID;
		this.buildingCardFID = card.FID;
	}
	
	/// <summary>
	/// Refresh does not run now; it runs on the next Update.
	/// </summary>
	public void SetDirty()
    {
		dirty = true;
	}

	public void SetOverrideCellLocation(GridLocation location)
	{
		overrideCellLocation = location;
	}

	/// <summary>
	/// Puts both fields back to the -1 sentinel, so GetGridCell and GetLocationInfo fall back to
	/// the card's grid position.
	/// </summary>
	public void ClearOverrideCellLocation()
	{
		overrideCellLocation.row = -1;
		overrideCellLocation.column = -1;
	}
	
    /// <summary>
    /// Returns null until LinkToCard has supplied a friendly ID. After that, the first lookup is
    /// cached and reused on every later call.
    /// </summary>
    public BuildingCardDefinition GetBuildingCardDefinition()
	{
		string cardFID = BuildingCardFriendlyID();
		if(cardFID == null)
			return null;
		
		if(buildingCardDefinition == null)
			buildingCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(cardFID);

		return buildingCardDefinition;
	}

	public string BuildingSubType()
    {
		BuildingCardDefinition def = GetBuildingCardDefinition();
		if(def == null)
			return string.Empty;

		return def.buildingSubType;
	}

	/// <summary>
	/// Buildings without a definition never collapse. They take the timer-based destroy path and
	/// keep their intact object shown when hidden.
	/// </summary>
	public bool CanCollapse()
	{
		BuildingCardDefinition buildingDef = GetBuildingCardDefinition();
		if(buildingDef != null)
			return buildingDef.CanCollapse();

		return false;
    }

	public Health GetBuildingHealth()
	{
		return buildingHealth;
	}
	
	// -------------------------------------------------------------------------
	// Map Editor Interface

	bool editorActionSceneState = false;

	/// <summary>
	/// Remembers whether the action scene was active when the editor created this building, so
	/// OnMapEditorEnable can turn it back on.
	/// </summary>
	public void OnMapEditorCreate()
	{
		if(actionScene != null && actionScene.isActiveAndEnabled)
        {
			editorActionSceneState = true;
		}
	}

	public void OnMapEditorEnable()
	{
		if(actionScene && editorActionSceneState)
        {
			actionScene.gameObject.SetActive(true);
		}
	}

	// -------------------------------------------------------------------------
	// Damage

	bool takeDirectDamage = false;

	/// <summary>
	/// Hits are passed on only for direct-damage buildings such as walls. Every other building
	/// ignores them here.
	/// </summary>
	public void TryApplyDamage(HitInfo hitInfo, bool applyToDestructibles, bool spawnHitFX)
	{
		if(takeDirectDamage)
			DoApplyDamage(hitInfo, applyToDestructibles, spawnHitFX);
    }

	/// <summary>
	/// Hits are dropped while the level is exiting and for buildings that cannot be attacked.
	/// Otherwise the damage is tallied, the hit is reported to the mission, and the storage gauges
	/// are rescaled.
	/// </summary>
	public void DoApplyDamage(HitInfo hitInfo, bool applyToDestructibles, bool spawnHitFX)
    {
		// Ignore hits if we're exiting the level.
	    if(MonoSingleton<LevelController>.Instance.LevelExiting())
			return;

		if(IsBuildingAttackable() == false)
			return;

		if(buildingHealth != null)
		{
			float damage = hitInfo.GetHitDamage();
			// The mission damage tally grows only while the building still has health left, and
			// not for the single excluded amount tested here.
			if(buildingHealth.health > 0.0f && damage != 99999.0f)
			{
				MonoSingletonAuto<MissionManager>.Instance.mission_dmgdt += damage;
			}

			// Apply the damage.
			if(takeDirectDamage || spawnHitFX == false)
				buildingHealth.SetDamage(damage);

			// The hit is reported to the mission on every call, even when health did not change.
			MonoSingletonAuto<MissionManager>.Instance.RegisterBuildingHit(BuildingCardMetaID(), buildingHealth.MaxHealth, buildingHealth.GetHealth(), hitInfo.AttackerDamageElementString());

			// Gauges follow the remaining health. At half health with a resource amount of 0.8,
			// each StorageLevel is set to 0.4.
			float normalisedHealth = buildingHealth.NormalisedHealth();
			float normalisedReward = normalisedHealth * resourceNormalisedAmount;
			foreach(StorageLevel level in storageLevels)
            {
				level.SetNormalisedLevel(normalisedReward);
            }
		}

		// Spawn the hit fx
		if(takeDirectDamage)
        {
			// Spawn the hit - It will spawn different effects based on how badly damaged the building is
			SpawnHitEffect(hitInfo, buildingHealth.MaxHealth);
			
			// Flash the building if it's hit by a player
			if (hitTint != null && hitInfo.AttackerIsPlayer())
			{
				hitTint.FlashMe(Color.white);
			}
		}
	}

	int totalKills = 0;
	int completionKills = 0;

	/// <summary>
	/// Every death is counted for the HUD. Only kills of enemies without an element damage a
	/// building that does not take direct damage, each removing an equal share of its maximum
	/// health.
	/// </summary>
	public void OnEnemyDeath(EnemyBaseController enemyController)
	{
		HitInfo hitInfo = new HitInfo();
		hitInfo.hitPoint = enemyController.transform.position;
		hitInfo.SetDamage(0.1f);

		totalKills++;
		UpdateEnemyKillsHUD(totalKills, completionKills);

		// An enemy counts as elemental when its card's attribute FID is not empty.
		bool enemyHasElement = enemyController.aiBrain.enemyCard.attributeFID != string.Empty;
		bool nonElementalKill = (enemyHasElement == false);
		if(!takeDirectDamage && nonElementalKill)
		{
			float maxHealth = buildingHealth.MaxHealth;
			// Each kill removes one share of the maximum health. With a maximum of 1000 and
			// completionKills of 4, each kill deals 250, so the fourth kill empties the building.
			// If completionKills is 0, the float division gives infinity.
			float killHealth = maxHealth / completionKills;
			HitInfo enemyHitInfo = new HitInfo();
			enemyHitInfo.SetDamage(killHealth);

			DoApplyDamage(enemyHitInfo, true, false);
		}
	}

	/// <summary>
	/// Spawns reward-style hit effects only for resource buildings that have a commodity. A prefab
	/// key resolved from the definition is pooled into the VFX partition at the hit point.
	/// </summary>
	void SpawnHitEffect(HitInfo hitInfo, float maxHealth)
	{
		BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
		if(buildingCardDefinition.IsResourceBuilding() == false)
			return;

		string commodity = buildingCardDefinition.ResourceCommodity();
		if(commodity == string.Empty)
			return;
		
		const float damageBigVFXThreshold = 0.30f;
		// A hit larger than 30% of the maximum health selects the big effect. With a maximum of
		// 1000, a 400 hit gives 0.4 and uses key 1, while a 200 hit gives 0.2 and uses key 0.
		float damagePercentage = hitInfo.GetHitDamage() / maxHealth;
		string rewardKey = (damagePercentage > damageBigVFXThreshold) ? buildingCardDefinition.ResolveHitFXKey(1) : buildingCardDefinition.ResolveHitFXKey(0);
		GameObject prefab = MonoSingleton<GameResourceHolder>.Instance.GetBuildingRewardPrefab(rewardKey);
		if(prefab == null)
			return;

		ZALVATIA.SceneManager.ObjectPools.Instantiate(prefab, hitInfo.hitPoint, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.VFX), false);		
	}

	// -------------------------------------------------------------------------

	public void CreateObject(GameObject prefab, ref GameObject obj, Vector3 pos, Quaternion rot)
	{
		if(obj != null)
			DestroyObject(ref obj);
		
		if (prefab == null)
			return;

		if (prefab.GetComponent<PoolObject>())
			obj = ZALVATIA.SceneManager.ObjectPools.Instantiate(prefab, Vector3.zero, Quaternion.identity, null, false);
		else
			obj = GameObject.Instantiate(prefab);

		if (obj == null)
			return;

		obj.transform.parent = this.transform;
		obj.transform.localPosition = pos;
		obj.transform.localRotation = rot;

        // The hit tint is looked up again across the whole hierarchy, because the new child may
        // bring its own TintChildMaterials.
        hitTint = GetComponentInChildren<TintChildMaterials>();

		FindLogicTimelineByName();

		// A kinematic Rigidbody without gravity keeps the child's colliders on a rigidbody without
		// letting physics move the object.
		Rigidbody body = Helper.GetOrAddComponent<Rigidbody>(obj);
		if(body != null)
		{
			body.isKinematic = true;
			body.useGravity = false;
		}
    }

	/// <summary>
	/// Searches only while no timeline is assigned and a name is given. Inactive children are
	/// included, and the first controller whose GameObject name matches is kept.
	/// </summary>
	void FindLogicTimelineByName()
    {
		if(logicTimeline == null && logicTimelineName != string.Empty)
        {
			ZALVATIA.TimelineController[] timelineControllers = GetComponentsInChildren<ZALVATIA.TimelineController>(true);
			foreach(ZALVATIA.TimelineController tc in timelineControllers)
            {
				if(tc.name == logicTimelineName)
                {
					logicTimeline = tc;
					break;
                }
            }
        }
    }

	/// <summary>
	/// Pooled objects go back to the pool. Others are destroyed deferred in players and immediately
	/// in the editor. The caller's reference is nulled in every case that had an object.
	/// </summary>
	void DestroyObject(ref GameObject obj)
	{
		if(obj == null)
			return;

		if(obj.GetComponent<PoolObject>())
			ZALVATIA.SceneManager.ObjectPools.Destroy(obj);
		else if(Application.isEditor == false)
            GameObject.Destroy(obj);
		else
            GameObject.DestroyImmediate(obj);

		obj = null;
    }

	/// <summary>
	/// Gives the positioner's position in this transform's local space, and a rotation formed from
	/// its world rotation and the inverse of this transform's rotation. Without a positioner, the
	/// result is the local origin and identity.
	/// </summary>
	public void GetIntactInitialPosRotLocal(out Vector3 pos, out Quaternion rot)
	{
		if(buildingPositioner != null)
		{
			pos = transform.InverseTransformPoint(buildingPositioner.transform.position);
			rot = buildingPositioner.transform.rotation * Quaternion.Inverse(transform.rotation);
		}
		else
		{
			pos = Vector3.zero;
			rot = Quaternion.identity;
		}
    }
	
	/// <summary>
	/// Gives the world-space counterpart of the local pose. Without a positioner, this transform's
	/// own pose is used.
	/// </summary>
	public void GetIntactInitialPosRotWorld(out Vector3 pos, out Quaternion rot)
	{
		if(buildingPositioner != null)
		{
			pos = buildingPositioner.transform.position;
			rot = buildingPositioner.transform.rotation;
		}
		else
		{
			pos = transform.position;
			rot = transform.rotation;
		}
    }

	void AddTintChildMaterials(GameObject obj)
	{
		if(obj != null)
			hitTint = Helper.GetOrAddComponent<TintChildMaterials>(obj.gameObject);
	}

	/// <summary>
	/// Every root that represents the building is placed at the positioner's local pose so they
	/// line up. The intact object is shown with the rubble hidden, and static parts are pulled out
	/// last.
	/// </summary>
	public void CreateBuildingObjects(int assetLOD)
	{
		Vector3 pos;
		Quaternion rot;
		GetIntactInitialPosRotLocal(out pos, out rot);

        if(buildingPrefabLink != null)
        {
			mainIntactObj = AttachLinkedObject(buildingPrefabLink, pos, rot);
        }

		if (destroyedPrefabLink != null)
		{
			mainDestroyedObj = AttachLinkedObject(destroyedPrefabLink, pos, rot);
		}
		
        Component triggerRoot = Helper.FindInChildren<Component>(this.gameObject, "TriggerRoot");
        if(triggerRoot != null)
        {
			triggerRoot.transform.localPosition = pos;
			triggerRoot.transform.localRotation = rot;
        }

        if(focalPointObject != null)
		{
			TargetMarker targetMarker = Helper.GetOrAddComponent<TargetMarker>(this.gameObject);
			if(targetMarker)
			{
				// Marker names take the form "BUILDINGFOCUS_<building>_<focal object>", and the
				// marker follows the focal object's transform.
				targetMarker.targetName = "BUILDINGFOCUS_" + this.name + "_" + focalPointObject.name;
				targetMarker.targetType = TargetMarker.TargetType.BuildingFocus;
				targetMarker.vTMOffset = Vector3.zero;

				targetMarker.parentTransform = focalPointObject.transform;
				targetMarker.buildingOwner = this;
			}
        }

        Component dressingRoot = Helper.FindInChildren<Component>(this.gameObject, "DressingRoot");
        if(dressingRoot != null)
        {
			dressingRoot.transform.localPosition = pos;
			dressingRoot.transform.localRotation = rot;
        }
		
		SetObjectVisibility(true, false);

		CreatedObjects = true;
        SetupStaticParts();
	}

	public void DestroyBuildingObjects()
	{
		DestroyObject(ref mainIntactObj);
        DestroyObject(ref mainDestroyedObj);

		CreatedObjects = false;
    }

	/// <summary>
	/// Returns null when the link or its instance is missing. Otherwise the existing instance is
	/// moved under this building at the given local pose.
	/// </summary>
	GameObject AttachLinkedObject(ZALVATIA.PrefabLink prefabLink, Vector3 pos, Quaternion rot)
    {
		if(prefabLink == null)
			return null;

		if(prefabLink.PrefabInstance == null)
			return null;
		
		GameObject instancedObject = prefabLink.PrefabInstance;
		instancedObject.transform.parent = this.transform;
		instancedObject.transform.localPosition = pos;
		instancedObject.transform.localRotation = rot;
		
		return instancedObject;
	}

	/// <summary>
	/// Binds each BuildingMode value to its start, update and end callbacks. Initialise calls it
	/// before entering the first mode.
	/// </summary>
	public void RegisterLogicModes()
	{
		logicController.RegisterLogicMode((int)BuildingMode.None, null, null, null, null);
		logicController.RegisterLogicMode((int)BuildingMode.Asleep, Asleep_Start, Asleep_Update, Asleep_End, null);
		logicController.RegisterLogicMode((int)BuildingMode.Awake, Awake_Start, Awake_Update, Awake_End, null);
		logicController.RegisterLogicMode((int)BuildingMode.FatalHit, FatalHit_Start, FatalHit_Update, FatalHit_End, null);
		logicController.RegisterLogicMode((int)BuildingMode.Destroying, Destroying_Start, Destroying_Update, Destroying_End, null);
		logicController.RegisterLogicMode((int)BuildingMode.Destroyed, Destroyed_Start, Destroyed_Update, Destroyed_End, null);
		logicController.RegisterLogicMode((int)BuildingMode.CollapseActive, CollapseActive_Start, CollapseActive_Update, CollapseActive_End, null);
    }

	/// <summary>
	/// With no destructible group in the children, including inactive ones, a group is added to the
	/// intact object or to this object, and the first collider found gets a BuildingDestructible.
	/// Otherwise the first group found becomes the primary, and every group found is owned by this
	/// building.
	/// </summary>
	public void InitialiseDestructibleGroup(float health)
	{
		BuildingDestructibleGroup[] destructibleGroups = this.GetComponentsInChildren<BuildingDestructibleGroup>(true);
		if (destructibleGroups.Length == 0)
		{
			GameObject objWithDestructible = mainIntactObj != null ? mainIntactObj : this.gameObject;
			destructibleGroup = objWithDestructible.AddComponent<BuildingDestructibleGroup>();
			if(destructibleGroup)
			{
				destructibleGroup.ownerBuilding = this;
                Collider[] colliders = objWithDestructible.GetComponentsInChildren<Collider>(true);
                if(colliders.Length > 0)
                {
                    BuildingDestructible firstDestructible = Helper.GetOrAddComponent<BuildingDestructible>(colliders[0].gameObject);
                }
			}
		}
		else
		{
			destructibleGroup = destructibleGroups[0];
			for(int i=0; i<destructibleGroups.Length; ++i)
			{
				if(destructibleGroups[i] != null)
				{
					destructibleGroups[i].ownerBuilding = this;
				}
			}
		}

		if(destructibleGroup != null)
		{
			destructibleGroup.Initialise();
		}
	}

	/// <summary>
	/// Takes the building off the field: rubble hidden, intact visible only for non-collapsing
	/// buildings, all active enemies killed, and the action scene, static parts, grid placement
	/// marker and owned mines hidden.
	/// </summary>
	public void HideBuilding()
	{
		SetObjectVisibility(!this.CanCollapse(), false);

		// If we're gonna run away, we need to kill off any remaining enemies.
		KillActiveEnemies();

		if(actionScene != null)
		{
			actionScene.gameObject.SetActive(false);
		}

		// Disable the static parts
		Transform staticPartRoot = Helper.FindInChildren<Transform>(this, "StaticParts");
		if (staticPartRoot != null)
		{
			staticPartRoot.gameObject.SetActive(false);
		}

		// Hide the placement obj of all Cells under the building
		IslandCards islandCards = MissionManager.GetIslandCards();
		if (islandCards != null)
		{
			GridCell gridCell = GetGridCell(islandCards);
			if (gridCell != null)
			{
				if (gridCell.PlacementObj != null)
				{
					gridCell.PlacementObj.SetActive(false);
				}
			}
		}

		// Hide all the mines for this Building
		// First mines that are children of this Building
		MineController[] mines = GetComponentsInChildren<MineController>(true);
		foreach (MineController mine in mines)
		{
			mine.SetVisibility(false, false);
		}

		// And then mines that are in the same scene as this Building but managed by a different BuildingController
		mines = ZALVATIA.SceneManager.GetPartition(PartitionID.Enemy).GetComponentsInChildren<MineController>(true);
		foreach (MineController mine in mines)
		{
			if (mine.OwnerBuilding() == this)
			{
				mine.SetVisibility(false, false);
			}
		}
	}

	public bool Hidden()
	{
		return isHidden;
	}

	public void FlashBuilding()
	{

	}

	/// <summary>
	/// Order matters here. The card link must come first, because the definition lookup, deck
	/// binding and kill target all read the card IDs. The deck map must exist before BindSpawners
	/// and CalculateCompletionKills, which read it.
	/// </summary>
	public void Initialise(GridCell gridCell, IslandCards islandCards, MetaCard card)
	{
		// Building Init is called when a new instance of a building is created - so we can set up meta ID.
        LinkToCard(card);

		CreatedObjects = false;
		CreateBuildingObjects(islandCards.GetAssetLOD());
		
		InitCollapsibleParts();

		RegisterLogicModes();
		logicController.SetLogicMode((int)BuildingMode.Asleep);

		// Buffs exist only from this point, so ClearBoosters and AddBooster need Initialise to
		// have run first.
		buffs = new Dictionary<GridLocation, List<EquippedBuff>>();

		BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
		float health = buildingCardDefinition.hitPoints;
		
		// Set up default Building Health ready for boost calculations below.
		buildingHealth = Helper.GetOrAddComponent<Health>(this.gameObject);
		// Health starts full at the definition's hit points. ApplyBoosts can later rescale it with
		// the building-HP buff.
		buildingHealth.SetFullHealth(health, health);

		resourceNormalisedAmount = Mathf.Min(1.0f, islandCards.NormalisedBuildingResourceQuantity(card.FID));

		storageLevels = this.GetComponentsInChildren<StorageLevel>(true);

		// Storage gauges clip dynamically only at asset LOD 0.
		bool useDynamicClipping = islandCards.GetAssetLOD() == 0;
		foreach(StorageLevel level in storageLevels)
        {
			level.SetDynamicUpdate(useDynamicClipping);
			level.SetNormalisedLevel(resourceNormalisedAmount);
		}

		enemyDeckMap = MonoSingletonAuto<EnemyDeckManager>.Instance.BuildInstanceDeckMap(card);
		BindSpawners(card, enemyDeckMap);

		completionKills = CalculateCompletionKills(card);
		totalKills = 0;
		
		vehicleMode = GetVehicleCameraMode(card, buildingCardDefinition);

		// Marking the building dirty makes the first Update run Refresh, which sets up walls or
		// bunkers and requests a booster rebuild.
		dirty = true;
		ClearOverrideCellLocation();
	}

	/// <summary>
	/// Recomputes health with the building-HP buff while keeping the damage already taken. Base
	/// 1000 boosted to 1200, with 700 of 1000 left, loses 300 and becomes 900. That 900 is set as
	/// both current and maximum health.
	/// </summary>
	public void ApplyBoosts()
	{
		BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
		float health = buildingCardDefinition.hitPoints;

        MetaCard card = MissionManager.GetIslandCards().Card(BuildingCardMetaID());
        BuildingCardDefinition buildingCardDefinitionBase = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(buildingCardDefinition.baseID);
		DamageReceiver damageReceiver = new DamageReceiver();
		// The damage receiver is tagged from the base definition as "<subtype>_ON <type>_ON" along
		// with its element. Buff conditions are tested against these tags.
		damageReceiver.ParseReceiver(buildingCardDefinitionBase.GetDamageElement(), buildingCardDefinitionBase.buildingSubType + "_ON " +  buildingCardDefinitionBase.buildingType + "_ON");
        health = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(health, "BuildingHP", false, damageReceiver, null, true, this, EquippedBuff.SourceType.all);
		
		buildingHealth = Helper.GetOrAddComponent<Health>(this.gameObject);
		
		if(buildingHealth.health < buildingHealth.MaxHealth)
        {
			float difference = buildingHealth.MaxHealth - buildingHealth.health;
			health -= difference;
        }
		
		buildingHealth.SetFullHealth(health, health);

		completionKills = CalculateCompletionKills(card);
	}

	/// <summary>
	/// When the intact object has no mesh renderers, a 1 by 3 by 1 metre box standing on the
	/// building's position stands in. Rubble bounds remain a zero box in that case.
	/// </summary>
	void InitCollapsibleParts()
	{
		if(FindBounds(mainIntactObj, ref intactBounds) == false)
		{
			float defaultHeight = 3.0f;
			intactBounds.min = transform.position + new Vector3(-0.5f, 0.0f, -0.5f);
			intactBounds.max = transform.position + new Vector3(0.5f, defaultHeight, 0.5f);
		}

		FindBounds(mainDestroyedObj, ref destroyedBounds);
	}

	/// <summary>
	/// Moves every transform listed by each BuildingStaticPart into a new "StaticParts" container
	/// directly under this building. The parts then stay in place while the intact object sinks or
	/// is hidden, and HideBuilding finds the container by that name.
	/// </summary>
	void SetupStaticParts()
	{
		if (mainIntactObj != null)
		{
			// Find all BuildingStaticPart, create a group and move them into it.
			BuildingStaticPart[] staticParts = mainIntactObj.GetComponentsInChildren<BuildingStaticPart>(true);
			if (staticParts.Length > 0)
			{
				// Create a container
				GameObject obj = new GameObject("StaticParts");
				obj.transform.parent = this.transform;
				obj.transform.localPosition = Vector3.zero;

				// Move static children into the container
				foreach(BuildingStaticPart staticPart in staticParts)
				{
					foreach (Transform tr in staticPart.StaticPartTransforms())
					{
						tr.parent = obj.transform;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gathers every BuildingDynamicPart under a new "DynamicParts" container inside the intact
	/// object, so they move with it during a collapse. Awake_Start calls this each time the
	/// building wakes.
	/// </summary>
	void SetupDynamicParts()
	{
		BuildingDynamicPart[] dynamicParts = this.GetComponentsInChildren<BuildingDynamicPart>(true);
		if (dynamicParts.Length > 0)
		{
			// Create a container
			GameObject obj = new GameObject("DynamicParts");
			obj.transform.parent = mainIntactObj.transform;
			obj.transform.localPosition = Vector3.zero;

			// Move dynamic children into the container
			foreach (BuildingDynamicPart dynamicPart in dynamicParts)
			{
				dynamicPart.gameObject.transform.parent = obj.transform;
			}
		}
	}

	/// <summary>
	/// Makes the building take direct damage, then shows each wall section whose hex neighbour
	/// holds wall. End pillars are hidden where a pillar is already flagged. Returns true only when
	/// at least one section changed visibility.
	/// </summary>
	public bool InitialiseWall(IslandCards islandCards)
	{
		// A new wall must become an active source of damage to all surrounding enemies.
		takeDirectDamage = true;

		GridCell thisCell = GetGridCell(islandCards);
		if(thisCell == null)
			return false;

		bool changed = false;

		// Check surrounding buildings to determine which sections to show
		bool[] neighbours = null;
		bool[] pillars = null;
		int surroundCount = MonoSingletonAuto<LevelBuilder>.Instance.CellSurroundedByStructure(thisCell, BuildingCardDefinition.buildingSubTypeWall, islandCards, ref neighbours, ref pillars);
		if (surroundCount == 0)
		{
			// A wall with no wall neighbours aligns itself perpendicular to neighbouring home base
			// cells instead.
			MonoSingletonAuto<LevelBuilder>.Instance.GetNeighboursPerpendicularToBuilding(thisCell, BuildingCardDefinition.buildingSubTypeHomeBase, islandCards, ref neighbours);
		}
		else if (surroundCount == 1)
		{
			// Special case - a wall with a single neighbour
			for (int i = 0; i < 6; ++i)
			{
				if (neighbours[i])
				{
					// Index (i + 3) % 6 is the opposite hex side. A single neighbour on side 1
					// therefore also turns on side 4, giving a straight run instead of a stub.
					neighbours[(i + 3) % 6] = true;
					break;
				}
			}
		}

		// Offset neighbour bools
		float yRotation = this.gameObject.transform.rotation.eulerAngles.y;
		if (yRotation < 0)
		{
			yRotation += 360;
		}

		// Rounds the yaw to the nearest 60 degree hex side. A yaw of 120 gives 2.5, truncated to
		// 2, and a yaw of 350 gives 6.33, truncated to 6, which wraps to 0 under % 6.
		int start = (int)Mathf.Abs((yRotation / 60.0f) + 0.5f);
		bool[] newNeighbours = new bool[neighbours.Length];
		bool[] newPillars = new bool[pillars.Length];
		for (int i = 0; i < 6; ++i)
		{
			// Rotates the world-side flags into the wall's local frame. With start 2, local side 0
			// reads world side 2.
			newNeighbours[i] = neighbours[(i + start) % 6];
			newPillars[i] = pillars[(i + start) % 6];
		}
		neighbours = newNeighbours;
		pillars = newPillars;

		// Show/hide wall section markers
		bool right = false;
		WallSectionMarker[] sections = mainIntactObj.GetComponentsInChildren<WallSectionMarker>(true);
		foreach(WallSectionMarker section in sections)
		{
			if(section.neighbour >= 0 && section.neighbour < neighbours.Length)
			{
				bool use = right || neighbours[section.neighbour];
				if(section.isEndPillar)
				{
					use = use && !pillars[section.neighbour];
				}
				if (use != section.gameObject.activeSelf)
				{
					section.gameObject.SetActive(use);
					changed = true;
				}
			}
		}

		return changed;
	}

	public void InitialiseMinefield(IslandCards islandCards)
	{
		if(actionScene == null)
			return;

		MineController mineController = actionScene.GetComponentInChildren<MineController>();
		if(mineController == null)
			return;

		mineController.Initialise();
	}

	/// <summary>
	/// Acts only in editor levels with a non-default island type. There, spawners whose deck name
	/// contains "vehicle" are disabled.
	/// </summary>
	public void InitialiseBunker()
	{
		if(!MonoSingletonAuto<LevelBuilder>.Instance.IsEditorLevel()) return;
		if(MonoSingletonAuto<LevelBuilder>.Instance.GetIslandType() == 0) return; // default
		
		EnemyBaseSpawn[] broodingCoves = this.GetComponentsInChildren<EnemyBaseSpawn>(true);
		foreach(EnemyBaseSpawn cove in broodingCoves)
		{
			// Remove any vehicle locators from player land
			if(!string.IsNullOrEmpty(cove.enemyDeck) && cove.enemyDeck.Contains("vehicle"))
			{
				cove.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Walls reinitialise their destructible group only when a section actually changed visibility.
	/// Every call also requests a grid-wide booster rebuild.
	/// </summary>
	public void Refresh(IslandCards islandCards)
	{
		if (BuildingSubType() == BuildingCardDefinition.buildingSubTypeWall)
		{
			if (InitialiseWall(islandCards) && destructibleGroup != null)
			{
				destructibleGroup.Initialise();
			}
		}
		else if(BuildingSubType() == BuildingCardDefinition.buildingSubTypeBunker)
        {
			InitialiseBunker();
		}

		ForceRefreshAllBoosters();
	}

	void Update()
	{
		// Fix for invulnerable Home Base when editing a map.
		if(!destructibleGroupInitialised)
        {
            // The flag is set even when no Health exists yet, so setup is attempted only once.
            if(buildingHealth != null)
            {
                InitialiseDestructibleGroup(buildingHealth.health);
            }

            destructibleGroupInitialised = true;
        }
        
		if(dirty)
		{
			Refresh(MissionManager.GetIslandCards());
			dirty = false;
		}

		logicController.UpdateController();
		
		// Reward temples play the "ON" range while charging. Charging is only evaluated with the
		// map editor enabled, so outside the editor the range is always "OFF".
		string buildingSubType = BuildingSubType();
		if(!string.IsNullOrEmpty(buildingSubType) && buildingSubType == BuildingCardDefinition.buildingSubTypeRewardTemple)
		{
			ZALVATIA.TimelineController rewardTempleController = GetComponentInChildren<ZALVATIA.TimelineController>(true);
			if(rewardTempleController != null)
            {
				bool templeIsCharging = false;
				if(MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled())
				{
					TimeSpan timeRemaining;
					RewardManager.RewardEntry cachedReward;
					templeIsCharging = !RewardManager.GetRewardTempleTimeRemaining(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true), out timeRemaining, out cachedReward);
				}
				string range = templeIsCharging ? "ON" : "OFF";
				
				// The range is replayed only when it differs from the active one, so it does not
				// restart every frame.
				if (rewardTempleController.ActiveRange.identifier != range)
					rewardTempleController.PlayRange(range, false);
            }
		}
    }


	// -------------------------------------------------------------------------
	// BuildingController Functions:

	// ----------------------------------------------------
	// Layered Mode Control Functions

	public void WakeUp()
	{
		if(logicController.GetLogicMode() == (int)BuildingMode.Asleep)
        {
			logicController.SetLogicMode((int)BuildingMode.Awake);
		}
    }
	
	/// <summary>
	/// Calls made during Destroying, Destroyed or CollapseActive are ignored, so sleeping cannot
	/// undo a destruction in progress.
	/// </summary>
	public void Sleep(bool turnOffActionScene = true)
	{		
		switch((BuildingMode)logicController.GetLogicMode())
		{
			case BuildingMode.Destroying:
			case BuildingMode.Destroyed:
            case BuildingMode.CollapseActive:
				break;

			default:
				{
					logicController.SetLogicMode((int)BuildingMode.Asleep);
					if(turnOffActionScene && actionScene)
						actionScene.gameObject.SetActive(false);
				}
				break;
		}	
	}

	/// <summary>
	/// Leaving scope hides the rubble and leaves the intact object shown only for buildings that
	/// cannot collapse. Entering scope while on the route attaches a hit tint to the intact object.
	/// </summary>
	public void EnterScope(bool scope)
	{
		if(scope == false)
		{
			SetObjectVisibility(!CanCollapse(), true);
		}
		else
        {
			if(onRoute)
			{
				AddTintChildMaterials(mainIntactObj);
			}
		}
    }

	/// <summary>
	/// Jumps straight to Destroyed, skipping the fatal hit and the collapse. The check stops a
	/// building that is already Destroyed from restarting that mode.
	/// </summary>
	public void InstantDestroy()
	{
		// We need to be able to destroy a building when we've already destroyed it.
		// I.e. When running past it.
		if(logicController.GetLogicMode() != (int)BuildingMode.Destroyed)
		{
			logicController.SetLogicMode((int)BuildingMode.Destroyed);
        }
    }

	// ----------------------------------------------------
	// Object Visibility Functions

	public void SetObjectVisibility(bool mainActive, bool RubbleActive)
	{
		if(mainIntactObj != null)
		{
			mainIntactObj.SetActive(mainActive);
		}

		if(mainDestroyedObj != null)
		{
			mainDestroyedObj.SetActive(RubbleActive);
		}
	}

	public void SetDestroyed(bool destroyed)
	{
		isDestroyed = destroyed;
	}

	void SetEditorColliderActive(bool active)
    {
		// Make the building targeting collider non active so that we can have 
		// Units walk freely around the other side of the building in level editor mode.
		Collider collider = gameObject.GetComponent<Collider>();
		if(collider != null)
		{
			collider.enabled = active;
		}
	}

	/// <summary>
	/// Reports false without a logic controller. It is true only for Awake, FatalHit, Destroying
	/// and CollapseActive.
	/// </summary>
	public bool IsActive
	{
		get
		{
			if(logicController != null)
			{
				switch((BuildingMode)logicController.GetLogicMode())
				{
					case BuildingMode.None:
					case BuildingMode.Asleep:
					case BuildingMode.Destroyed:
						return false;
					
					default:
						return true;
				}
			}
			
			return false;
		}
	}

	public bool Destroying 
	{ 
		get
		{
			return isDestroying;
		}
	}

	public bool Destroyed
	{
		get
		{
			return isDestroyed;
		}
	}

	public ActionScene ActiveActionScene
	{
		get
        {
			return actionScene;
		}
    }
	
	public BuildingDestructibleGroup DestructibleGroup
	{
		get
		{
			return destructibleGroup;
		}
	}

	public GameObject FocalPointObject
	{
		get
		{
			return focalPointObject;
		}
	}

	/// <summary>
	/// Targeting requires a focal object and an intact object, and stops as soon as destruction
	/// begins.
	/// </summary>
	public bool CanTargetFocalPoint()
    {
		// If there is no focal point Object then we cannot target it.
		if(focalPointObject == null)
			return false;

		// If the building is NOT showing, we cannot target it (we have been destroyed)
		if(mainIntactObj == null)
			return false;

		// If we are about to destroy or have destroyed this building - we cannot target it.
		if(isDestroying || isDestroyed)
        {
			return false;
        }
		else
        {
			return true;
        }
    }

	/// <summary>
	/// Sinks with the collapse. A focal height of 10 with a collapseOffset of -3 reports 7.
	/// </summary>
	public Vector3 FocalPoint
	{
		get
		{
			return new Vector3(focalPoint.x, focalPoint.y + collapseOffset, focalPoint.z);
		}
	}

	public Vector3 FocalPointOriginal
    {
		get
        {
			return focalPoint;
		}
    }

	public Bounds IntactBounds
	{
		get 
		{ 
			return intactBounds; 
		}
	}

	/// <summary>
	/// Places the collapse VFX half a metre above the positioner's local pose, parented to this
	/// building. The previous reference is overwritten if one was already set.
	/// </summary>
	public void CreateCollapseVFX()
	{
		if(collapseVFXPrefab != null)
		{
			collapseVFXObj = Instantiate(collapseVFXPrefab);
			if (collapseVFXObj != null)
			{
				GetIntactInitialPosRotLocal(out Vector3 pos, out Quaternion rot);
				pos += new Vector3(0, 0.5f, 0); // cheese to make sure the VFX is positioned correctly above the geo
			
				collapseVFXObj.transform.parent = this.transform;
				collapseVFXObj.transform.localPosition = pos;
				collapseVFXObj.transform.localRotation = rot;
				
				//Note - We don't want the collapse vfx to get pooled, as we clear up  on building destroy.
			}
		}
	}

	/// <summary>
	/// The effect is placed at the positioner's world pose and moved into the VFX partition. It is
	/// neither parented to this building nor kept in a field.
	/// </summary>
	public void CreateBuildingVFX(string vfxKey)
    {
		GameObject vfxPrefab = MonoSingleton<GameResourceHolder>.Instance.GetBuildingVFXPrefab(vfxKey);
		if(vfxPrefab != null)
		{
			GameObject vfxObj = Instantiate(vfxPrefab);
			if (vfxObj != null)
			{
				GetIntactInitialPosRotWorld(out Vector3 pos, out Quaternion rot);
				vfxObj.transform.position = pos;
				vfxObj.transform.rotation = rot;
				ZALVATIA.SceneManager.AddToPartition(vfxObj.transform, PartitionID.VFX);
			}
		}
    }

	// ---------------
	// Cleanup

	public static bool FindBounds(GameObject obj, ref Bounds bounds)
	{
		bounds.min = Vector3.zero;
		bounds.max = Vector3.zero;

		if(obj == null)
			return false;

		bool found = false;

		MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>(true);		
		foreach(MeshRenderer mr in renderers)
		{
			if(!found)
			{
				bounds = mr.bounds;
				found = true;
			}
			else
			{
				bounds.Encapsulate(mr.bounds);
			}
		}
		
		return found;
	}
	
	/// <summary>
	/// Kills every active enemy through the global enemy manager, not only enemies tied to this
	/// building.
	/// </summary>
	void KillActiveEnemies()
	{
		MonoSingletonAuto<EnemyManager>.Instance.KillAllActiveEnemies();
	}

	/// <summary>
	/// Maps deck keys such as "pl_grunt" to deck names for this building's card. It is built in
	/// Initialise and read by spawner binding and by the kill calculation.
	/// </summary>
	Dictionary<string, string> enemyDeckMap = null;
	
	void BindSpawners(MetaCard card, Dictionary<string, string> deckMap)
    {
		BindSpawnersToEnemyDecks(card, deckMap);
        
		// At this point we're done, so we can attach all enemies that need to target this building to it.
		SpawnGroupController spawnGroup = GetComponent<SpawnGroupController>();
		if(spawnGroup != null)
		{
			spawnGroup.AttachToBuilding(this);
		}
	}

	/// <summary>
	/// Brood spawners with an empty deck keep their deck but are still owned by this building.
	/// Other spawners are renamed to the card's target deck, or disabled when the definition gives
	/// no name. Locators try the deck map first, then the definition alone.
	/// </summary>
	void BindSpawnersToEnemyDecks(MetaCard card, Dictionary<string, string> deckMap)
	{
		EnemyBaseSpawn[] broodingCoves = this.GetComponentsInChildren<EnemyBaseSpawn>(true);
		SpawnLocator[] spawnLocators = GetComponentsInChildren<SpawnLocator>(true);
		BuildingCardDefinition buildingCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
		
		foreach (EnemyBaseSpawn pBroodingCove in broodingCoves)
		{
			// Do NOT renum those without an enemy deck set - just leave them
			if (pBroodingCove.enemyDeck != string.Empty)
			{
				string identCode = buildingCardDef.DataDeckName(pBroodingCove.enemyDeck, deckMap);

				// If our friendly deck name is set, then convert to base name -  Otherwise this brood is disabled.
				if (identCode != string.Empty)
				{
					pBroodingCove.enemyDeck = card.TargetEnemyDeckName(identCode);
				}
				else
				{
					// We don't want to use it ever, as this brood deck is inactive @ this level
					pBroodingCove.gameObject.SetActive(false);
				}
			}

			pBroodingCove.buildingOwner = this;
		}

		foreach (SpawnLocator locator in spawnLocators)
		{
			string identCode = buildingCardDef.DataDeckName(locator.enemyDeck, deckMap);
			if (identCode == string.Empty)
				identCode = buildingCardDef.DataDeckName(locator.enemyDeck);

			if(identCode != string.Empty)
			{
				locator.enemyDeck = card.TargetEnemyDeckName(identCode);
			}

			// We don't want to use it ever, as this spawn is inactive @ this level
			if (identCode == string.Empty || identCode.Contains("NONE"))
			{
				locator.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Returns 0 without an active mission and 1 for home bases. Otherwise it uses the first deck,
	/// tried in the listed order, that yields a positive card count for the definition's hit
	/// points. When "pl_grunt" has no mapping, "pl_jet_grunt" is tried next.
	/// </summary>
	int CalculateCompletionKills(MetaCard card)
    {
		if(MissionManager.ActiveMissionInstance == null)
			return 0;

		// Different building types have different kill requirements.
		BuildingCardDefinition buildingDef = GetBuildingCardDefinition();
		int buildingHealth = buildingDef.hitPoints;

		// Home bases require one kill to destroy
		if(buildingDef.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase)
			return 1;

		// Find out how many kills it's worth, based on the enemy deck health
		string[] enemyDecks = 
        {
			"pl_grunt",
			"pl_jet_grunt"
		};

		foreach(string deck in enemyDecks)
        {
			int completionKills = HealthToKills(card, buildingHealth, deck, enemyDeckMap, MissionManager.ActiveMissionInstance.MissionDecks);
			if(completionKills > 0)
				return completionKills;
		}

		return 0;
    }

	/// <summary>
	/// Returns 0 when the deck key has no mapping or the mission has no such target deck. Otherwise
	/// it asks the deck how many of its cards cover the given health.
	/// </summary>
	int HealthToKills(MetaCard card, int health, string deck, Dictionary<string, string> deckMap, MissionDecks missionDecks)
    {
		int killCount = 0;
		
		// Check if the deck exists.
		string deckName = string.Empty;
		if(deckMap.TryGetValue(deck, out deckName) == false)
            return 0;

		// Check if the deck contains cards.
		string targetDeckName = card.TargetEnemyDeckName(deckName);
		EnemyDeck enemyDeck = missionDecks.GetEnemyDeck(targetDeckName);
		if(enemyDeck == null)
			return 0;

		killCount = enemyDeck.CardCountFromHealth(health);
		return killCount;
    }
	
	/// <summary>
	/// Only turret definitions with attributes and a card that can rearm use ammo. Each shot
	/// subtracts the card's drain and floors the result at zero, so 0.04 left with a 0.1 drain is
	/// stored as 0.
	/// </summary>
	public void OnTurretFire()
	{
		BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
		if(buildingCardDefinition.ValidAttributes() == null)
			return;

		if(buildingCardDefinition.buildingSubType != BuildingCardDefinition.buildingSubTypeTurret)
			return;
		
		// Building Card Attributes
		MetaCard card = MissionManager.ActiveMissionInstance.islandCards.Card(buildingCardIID);
		if(card.CanReArm() == false)
			return;
		
		float cur_ammo_percent = MonoSingletonAuto<MissionManager>.Instance.GetAbsBuildingAmmoPercent(buildingCardIID);
		float ammo_drain = card.AmmoDrain();
		cur_ammo_percent = Mathf.Max(0.0f, cur_ammo_percent - ammo_drain);
		MonoSingletonAuto<MissionManager>.Instance.RegisterAbsBuildingAmmoPercent(buildingCardIID, cur_ammo_percent);
	}

	/// <summary>
	/// Buildings that are not turrets, have no attributes, or cannot rearm can always fire. A
	/// turret is blocked with no active mission or island cards, and otherwise needs ammo above
	/// zero.
	/// </summary>
	public bool TurretCanFire()
	{
		BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
		if(buildingCardDefinition.ValidAttributes() == null)
			return true;

		if(buildingCardDefinition.buildingSubType != BuildingCardDefinition.buildingSubTypeTurret)
			return true;
		
		// Building Card Attributes
		var activeMission = MissionManager.ActiveMissionInstance;
		if (activeMission == null || activeMission.islandCards == null)
			return false;
		
		MetaCard card = activeMission.islandCards.Card(buildingCardIID);
		if (card.CanReArm() == false)
			return true;

		float cur_ammo_percent = MonoSingletonAuto<MissionManager>.Instance.GetAbsBuildingAmmoPercent(buildingCardIID);
		return cur_ammo_percent > 0.0f;
	}

	/// <summary>
	/// Any combined attribute containing "attributeVehTank" selects the ground vehicle camera.
	/// Otherwise the air camera stays.
	/// </summary>
	CameraManager.ShooterCamMode GetVehicleCameraMode(MetaCard card, BuildingCardDefinition buildingCardDefinition)
	{
		CameraManager.ShooterCamMode camMode = CameraManager.ShooterCamMode.VehicleAir;

		List<string> combinedAttributes = card.CombinedAttributes();
		foreach (string curAttribute in combinedAttributes)
		{
			if (curAttribute.Contains("attributeVehTank"))
				camMode = CameraManager.ShooterCamMode.VehicleGround;
		}

		return camMode;
	}

    // ----------------------------------------------------
	// Asleep Control Functions
	public void Asleep_Start(int PrevMode)
    {
		// Reset initial pos
		if(mainIntactObj != null)
		{
			GetIntactInitialPosRotLocal(out Vector3 resetPos, out Quaternion resetRot);
			mainIntactObj.transform.localPosition = resetPos;
			mainIntactObj.transform.localRotation = resetRot;
		}

		timer = 0.0f;
		collapseOffset = 0.0f;
		isDestroying = false;
		SetDestroyed(false);
		SetEditorColliderActive(false);

		FindLogicTimelineByName();
		if(logicTimeline != null) { logicTimeline.PlayRange("AsleepRange", false); }
		if(destructibleGroup != null) { destructibleGroup.Invulnerable = true; }
    }

	public void Asleep_Update() { }

	public void Asleep_End(int NextMode) { }

    // ----------------------------------------------------
	// Awake Control Functions
	public void Awake_Start(int PrevMode)
	{
		SetupDynamicParts();

		// Update the focal point
		focalPoint = transform.position;
		if (focalPointObject != null)
		{
			focalPoint = focalPointObject.transform.position;
		}

		foreach (AIBrain aiBrain in MonoSingletonAuto<AIBrainManager>.Instance.brainList)
		{
			aiBrain.OnNewCoverPoint(this);
		}

		// Start the Action Scene
		if (actionScene != null)
		{
			actionScene.EnableScene();
		}

		FindLogicTimelineByName();
		if(logicTimeline != null) { logicTimeline.PlayRange("AwakeRange", false); }
		if(destructibleGroup != null) { destructibleGroup.Invulnerable = false; }

		// Don't initialise HUD for direct damage targets such as walls
		ShowEnemyKillsHUD(false);
		if(takeDirectDamage == false)
		{
			if(completionKills > 1)
				InitialiseEnemyKillsHUD(completionKills);
			else
				ShowEnemyKillsHUD(false);
		}

		if(hitTint != null && takeDirectDamage)
		{
			hitTint.isActiveTarget = true;
		}

		// Don't animate walls / turrets / bunkers
		if(takeDirectDamage == false)
        {
			CarWobble[] wobbles = this.GetComponentsInChildren<CarWobble>();
			foreach(CarWobble wobble in wobbles)
			{
				if(wobble != null)
					wobble.wobbleActive = false;
			}
        }
	}

	/// <summary>
	/// Checks each buff's conditions against this building's tags. One passing condition shows a
	/// boosted effect, and a passing overloaded buff shows the overload effect. Overload also gives
	/// matching renderers a copy of the overload material.
	/// </summary>
	public void SetBoostEffects()
	{
		if(this.Buffs() != null)
		{
            bool hasBoostEffects = false;
            bool isOverload = false;

			DamageReceiver damageReceiver = new DamageReceiver();
			BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
			BuildingCardDefinition buildingCardDefinitionBase = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(buildingCardDefinition.baseID);

			damageReceiver.ParseReceiver(buildingCardDefinitionBase.GetDamageElement(), buildingCardDefinitionBase.buildingSubType + "_ON " +  buildingCardDefinitionBase.buildingType + "_ON");

			foreach (KeyValuePair<GridLocation, List<EquippedBuff>> buff in this.Buffs())
            {
				foreach(EquippedBuff buffDefinition in buff.Value)
				{
					for(int i=0; i<buffDefinition.conditionSub.Length; ++i)
					{
						if(MonoSingletonAuto<BuffManager>.Instance.CheckStatCondition(buffDefinition.conditionSub[i], damageReceiver))
                        {
	                        hasBoostEffects = true;
							isOverload |= buffDefinition.overloaded;
						}
					}
				}
			}

			if(hasBoostEffects)
			{
				GameObject vfxPrefab = MonoSingleton<GameResourceHolder>.Instance.GetBuildingVFXPrefab(isOverload ? "BuildingOverload" : "BuildingBoosted");
				if(vfxPrefab != null)
				{
					boosterEffect = Instantiate(vfxPrefab, transform.position, Quaternion.identity);
					if(boosterEffect != null)
					{
						boosterEffect.transform.parent = this.transform;
						
						GetIntactInitialPosRotWorld(out Vector3 pos, out Quaternion rot);
						boosterEffect.transform.position = pos;
						boosterEffect.transform.rotation = rot;
					}
				}

				if(isOverload)
				{
					Material mat = MonoSingleton<GameResourceHolder>.Instance.GetReferencedMaterial("ATL_Placements01_Overload_mat");
					if(mat != null)
					{
						// Get all attached renderers
						MeshRenderer[] meshRenderers = Helper.FindAllInChildren<MeshRenderer>(this.gameObject);
						foreach(MeshRenderer meshRenderer in meshRenderers)
						{
							// Only renderers whose first shared material name starts with
							// "ATL_Placements01" are swapped. Each one gets its own new Material
							// copy.
							if(meshRenderer.sharedMaterials != null && meshRenderer.sharedMaterials.Length > 0 && meshRenderer.sharedMaterials[0].name.StartsWith("ATL_Placements01"))
							{
								meshRenderer.sharedMaterial = new Material(mat);
							}
						}
					}
				}
			}
        }
	}

	/// <summary>
	/// The maximum changes only when maxHealth is positive, so the default of -1 keeps the current
	/// maximum.
	/// </summary>
	public void SetHealth(float currentHealth, float maxHealth = -1.0f)
    {
        if(buildingHealth)
        {
            buildingHealth.SetHealth(currentHealth);

            if(maxHealth > 0.0f)
                buildingHealth.MaxHealth = maxHealth;
        }
    }

    public float GetCurrentHealth()
	{
        if(buildingHealth)
            return buildingHealth.health;

        return 0;
	}

	public float GetNormalisedHealth()
	{
        if(buildingHealth)
            return buildingHealth.health / buildingHealth.MaxHealth;

        return 0;
    }

	/// <summary>
	/// Counts down only during the first 1.5 seconds of Awake_Update, then locks this building in
	/// the culling manager once. It is never reset, so later wakes skip the lock.
	/// </summary>
	float cameraSettleTimer = 1.5f;

	/// <summary>
	/// Checks for death every frame. The building moves to FatalHit only while the camera follows
	/// the route and is not blending. Otherwise it stays Awake and repeats the check, killing
	/// enemies again, on the next frame.
	/// </summary>
	public void Awake_Update()
    {
		// Some walls won't actually use the camera at all, so they need to release the lock after a time.
		// Also certain scripted circumstances cause walls to appear prematurely leading to this issue.
		if(cameraSettleTimer > 0.0f)
        {
			cameraSettleTimer -= Time.deltaTime;
			if(cameraSettleTimer <= 0.0f)
				MonoSingleton<CullingManager>.Instance.LockBuilding(MissionManager.GetIslandCards().Card(BuildingCardMetaID()));
		}
        
        bool chkComplete = false;
        if (GetCurrentHealth() <= buildingDeadHealth)
        {
            // We die, so kill all enemies and turn action scene off
            KillActiveEnemies();
            if(actionScene != null)
            {
                actionScene.gameObject.SetActive(false);
            }

            chkComplete = true;
        }
        else if (actionScene != null && actionScene.Complete)
        {
            // Action scene is complete
            chkComplete = true;
        }

        if (chkComplete)
        {
			MonoSingleton<CullingManager>.Instance.ReleaseBuilding();

			// If we are on the map (not chasing the squad), do not execute destroy anim.
			if (CameraManager.GetMode() != CameraManager.CameraMode.FollowRoute)
            {
                return;
            }

			if (MonoSingletonAuto<CameraManager>.Instance.IsBlendingBetweenModes())
			{
                // In shooter we can Destroy squad instantly (according to death)
                // and GetMode() returns FollowRoute as we may not complete blending yet
                return;
			}
			logicController.SetLogicMode((int)BuildingMode.FatalHit);	
		}
    }

	/// <summary>
	/// Uses the same two death tests as Awake_Update, without changing any state.
	/// </summary>
	public bool IsBuildingDead()
	{
		if (GetCurrentHealth() <= buildingDeadHealth)
		{
			return true;
		}
		else if (actionScene != null && actionScene.Complete)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Removes the effect created by SetBoostEffects when the building leaves Awake.
	/// </summary>
	public void Awake_End(int NextMode) 
	{
		
		if(boosterEffect != null)
		{
			Destroy(boosterEffect);
			boosterEffect = null;
		}
	}

	// ----------------------------------------------------
	// FatalHit Control Functions
	public void FatalHit_Start(int PrevMode)
    {
		isDestroying = true;
		timer = collapseDelayMaxTime;

		CreateCollapseVFX();
    }

	public void FatalHit_Update()
    {
		timer -= Time.deltaTime;
		if(timer < 0.0f)
        {
			logicController.SetLogicMode((int)BuildingMode.Destroying);
        }
	}

	public void FatalHit_End(int NextMode)
    {

	}

	// ----------------------------------------------------
	// Destroying Control Functions
	public void Destroying_Start(int PrevMode)
	{
		isDestroying = true;
		destroyStage = 0;

		KillActiveEnemies();

		Collapse_Start();

		Fabric.EventManager.Instance.PostEvent("VO/Squad_Cheer");
    }
    
	public void Destroying_Update()
	{
		if (!Collapse_Update())
		{
			logicController.SetLogicMode((int)BuildingMode.Destroyed);
		}
	}

	/// <summary>
	/// Collapsing buildings shake the camera for a time set by their height. A 9 m building gives 9
	/// / 6 * 2 + 1 = 4 seconds, and resource buildings also drop their reward effect. Other
	/// buildings only start the short timer. Both paths disable the target marker and show the
	/// intact object together with the rubble.
	/// </summary>
	public void Collapse_Start()
	{
		if (collapseSFX != string.Empty)
			Fabric.EventManager.Instance.PostEvent(collapseSFX, gameObject);

		if(CanCollapse())
		{
			// Collapse animation
			collapseOffset = 0.0f;

			// Shake the camera
			float originalHeight = intactBounds.max.y - intactBounds.min.y;
			float destroyTime = (originalHeight / collapseDropRate) * 2.0f;
            destroyTime += 1.0f;
			CameraManager.SetShake(destroyTime, 1.5f);

            BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
            if(buildingCardDefinition != null)
            {
				if(buildingCardDefinition.IsResourceBuilding())
				{
					Vector3 hitPoint = transform.position;
					string rewardKey = buildingCardDefinition.ResolveHitFXKey(2);
					
					GameObject prefab = MonoSingleton<GameResourceHolder>.Instance.GetBuildingRewardPrefab(rewardKey);
					if(prefab != null)
					{
						ZALVATIA.SceneManager.ObjectPools.Instantiate(prefab, hitPoint, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.VFX), false);
					}
				}
			}
		}
		else
		{
			// Just a timer based delay.
			timer = nonCollapseDestroyedMaxTime;
		}

		// Make sure the target system no longer points to this object, as it no longer really exists.
		TargetMarker targetMarker = gameObject.GetComponent<TargetMarker>();
		if(targetMarker)
			targetMarker.targetType = TargetMarker.TargetType.Disabled;

		SetObjectVisibility(true, true);
	}

	/// <summary>
	/// The intact object sinks 6 m per second with a small random roll each frame, while the rubble
	/// rises from below. With a height of 6 and an offset of -2, the rubble is half buried; at -4
	/// or lower it sits at full height. Returns false once the offset passes minus the height,
	/// which takes 1 second for a 6 m building.
	/// </summary>
	public bool Collapse_Update()
	{
		// Returns false when the base is destroyed
		if(CanCollapse())
		{
			collapseOffset -= collapseDropRate * Time.deltaTime;

			float height = intactBounds.size.y;

            GetIntactInitialPosRotLocal(out Vector3 initialPos, out Quaternion initialRot);

            if(mainIntactObj != null)
			{
				Vector3 newPos = initialPos + new Vector3(0.0f, collapseOffset, 0.0f);
				Quaternion newRot = initialRot * Quaternion.Euler(0.0f, 0.0f, ZALVATIA.Rand.RandomFloat(0, 2.5f));	// showing that it has been damaged by rotating it a bit.
				mainIntactObj.transform.localPosition = newPos;
				mainIntactObj.transform.localRotation = newRot;
			}

			if(mainDestroyedObj != null)
			{
				float destroyedHeight = destroyedBounds.size.y;
				float destroyedAmount = Mathf.Min(1.0f, Mathf.Abs(collapseOffset) / height * 1.5f);
				float destroyedPos = (1.0f - destroyedAmount) * destroyedHeight;

				Vector3 newPos = initialPos - new Vector3(0.0f, destroyedPos, 0.0f);
				mainDestroyedObj.transform.localPosition = newPos;
			}

			if(collapseOffset < -height)
				return false;
		}
		else
		{
			timer -= Time.deltaTime;
			if(timer < 0.0f)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Stops emission only, so the particles already in the air finish their lifetime.
	/// </summary>
	public void DustSettle_Start()
	{
		if(collapseVFXObj != null)
		{
			 ParticleSystem particles = collapseVFXObj.GetComponentInChildren<ParticleSystem>();
			if(particles != null)
			{
				particles.enableEmission = false;
			}
		}
    }

	/// <summary>
	/// Returns true while collapse particles remain. It returns false once they are gone,
	/// destroying the effect, and also returns false when no effect exists.
	/// </summary>
	public bool DustSettle_Update()
	{
		if(collapseVFXObj != null)
		{
			ParticleSystem particles = collapseVFXObj.GetComponentInChildren<ParticleSystem>();
			if(particles != null)
			{
				if(particles.particleCount == 0)
				{
					Destroy(collapseVFXObj);
					collapseVFXObj = null;
					return false;
				}
			}
			return true;
		}
		return false;
    }

	/// <summary>
	/// Clears the destroying flag and lets the HUD add this location's rewards.
	/// </summary>
	public void Destroying_End(int NextMode)
	{
		isDestroying = false;

        HUD_UI2D hudElement = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;
        if (hudElement != null)
        {
            hudElement.AddLocationRewards(BuildingCardMetaID());
        }
    }

	// ----------------------------------------------------
	// Destroyed Control Functions
	public void Destroyed_Start(int PrevMode)
	{
		// Squad must move on now.
		SetDestroyed(true);

		KillActiveEnemies();

        // Update all boosters in case this one was removed.
        if(BuildingSubType() == BuildingCardDefinition.buildingSubTypeBooster)
            ForceRefreshAllBoosters();


        // No longer need to ensure everyone is dead
        ShowEnemyKillsHUD(false);
    }

	public void Destroyed_Update()
	{
	}

	public void Destroyed_End(int NextMode)
	{
	}

	// ----------------------------------------------------
	// CollapseActive Control Functions
	void CollapseActive_Start(int prevMode)
	{
		destroyStage = 0;
		
		CreateCollapseVFX();
		Collapse_Start();
	}
	
	/// <summary>
	/// Stage 3 holds the rubble in place until IsBuildingDead reports true, and only then moves to
	/// Destroyed.
	/// </summary>
	void CollapseActive_Update()
	{
		if(destroyStage == 0)
		{
			if(Collapse_Update() == false)
			{
				DustSettle_Start();
				destroyStage++;
			}
		}
		else if(destroyStage == 1)
		{
			if(DustSettle_Update() == false)
			{
				destroyStage++;
			}
		}
		else if(destroyStage == 2)
		{
			SetObjectVisibility(false, true);
			destroyStage++;
		}
		else
		{
			// Have to check health here, as this object controls the destruction of its destructible group.
			if(IsBuildingDead())
			{
				logicController.SetLogicMode((int)BuildingMode.Destroyed);
			}		
		}
	}
	
	void CollapseActive_End(int nextMode)
	{
	}

	// -------------------------------------------------------
	// HUD chatter

	void ShowEnemyKillsHUD(bool state)
	{
		HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
		if(hud != null)
		{
			hud.ShowEnemyKillsHUD(state);
		}
	}

	/// <summary>
	/// The HUD starts with the remaining kills equal to the total, and the boss health bar is
	/// hidden.
	/// </summary>
	void InitialiseEnemyKillsHUD(int completions)
	{
		HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
		if(hud != null)
		{
			hud.SetEnemyKills(completions, completions);
			hud.ShowEnemyKillsHUD(true);
			hud.ShowBossHealthHUD(false, DamageHandlerBase.DamageElement.Undefined);
		}
	}

    /// <summary>
    /// Shows the remaining kills, floored at zero. Five kills against a target of 4 display 0 of 4.
    /// </summary>
    void UpdateEnemyKillsHUD(int cur, int max)
    {
        HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
        if (hud != null)
        {
            hud.SetEnemyKills(Mathf.Max(0, max - cur), max);
        }
	}

	// -------------------------------------
	// Helpers for Locators

	public void GetLookAtTargetInfo(ref Vector3 targetPos, ref float targetRadius, ref int targetID)
	{
		if(focalPointObject != null)
		{
			targetPos = focalPoint;
			targetRadius = 4.0f;
			targetID = focalPointObject.GetInstanceID();
		}
	}

    /// <summary>
    /// Reports the squad positioner's pose, with the yaw in radians and a flat unit direction.
    /// Walls whose neighbour-0 section is visible swing that pose 30 degrees either way, chosen at
    /// random, around the intact object.
    /// </summary>
    public bool GetSquadPositionerInfo(ref Vector3 pos, ref float rotY, ref Vector3 dirXZ)
    {
		// Ret false if the positioning stuff was wrong...
		if (squadPositioner == null)
			return false;

		// Update these to find a random location within the bounds of the building
		float angle = 0f;
		Vector3 buildingLocation = Vector3.zero;

		// If this is a wall with at least one open neighbour, then add a bit of randomness
		if (BuildingSubType() == BuildingCardDefinition.buildingSubTypeWall)
		{
			// Find the random location
			WallSectionMarker[] wallSections = mainIntactObj.GetComponentsInChildren<WallSectionMarker>(true);
			WallSectionMarker targetedMarkerSection = null;
			
			// Most straight walls only have a neighbour at [0], so look for that
			foreach(WallSectionMarker wallSectionMarker in wallSections)
			{
				if (wallSectionMarker.neighbour == 0)
				{
					targetedMarkerSection = wallSectionMarker;
					break;
				}
			}
			
			// If we found it and it's active, it means this wall is not "closed", offering an advantageous marking position
			if (targetedMarkerSection != null && targetedMarkerSection.gameObject.activeSelf && mainIntactObj != null)
			{
				// Need to make sure that squads do not run to the edge of the wall if it is open, and instead back out of place
				// before rotating, so the wall's building location is stored for reversing back
				angle = ZALVATIA.Rand.RandomInt(2) == 0 ? 30.0f : -30.0f;
				buildingLocation = mainIntactObj.transform.position;
			}
		}

		// Squad positioner
		pos = squadPositioner.transform.position;

		// Get initial properties by the end from the squad positioner
		rotY = squadPositioner.transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
		dirXZ = squadPositioner.transform.forward;
		dirXZ.y = 0.0f;
		dirXZ.Normalize();

		// If the wall randomness modifier was set, move squad down open space instead of outright perpendicular. This helps
		// players avoid unintended building contact and ends with squads positioned away from mine locations
		if (angle != 0f)
		{
			Quaternion rotateY = Quaternion.Euler(0.0f, angle, 0.0f);

			// Get squad positioner relative to the building and rotate squad position around the building it's positioned by
			pos = pos - buildingLocation;
			pos = rotateY * pos;
			pos = pos + buildingLocation;

			// Rotate direction vector and update the rotY to align with the new direction
			dirXZ = rotateY * dirXZ;
			// Keeps rotY consistent with the rotated direction. A forward of (0, 0, 1) turned 30
			// degrees becomes (0.5, 0, 0.866), and Atan2 gives 0.524 radians.
			rotY = Mathf.Atan2(dirXZ.x, dirXZ.z);
		}

		return true;
	}

	/// <summary>
	/// Compares squared distances from the positioner's world position and takes one square root at
	/// the end. An empty squad returns the square root of float.MaxValue.
	/// </summary>
	public float GetNearestSquadDistanceToBuilding()
    {
		GetIntactInitialPosRotWorld(out Vector3 pos, out Quaternion rot);

		float distance = float.MaxValue;
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for(int i=0; i< squad.Count; i++)
        {
			float buildingDist = (squad[i].transform.position - pos).sqrMagnitude;
			if(buildingDist < distance)
            {
				distance = buildingDist;
			}
		}

		return Mathf.Sqrt(distance);
	}

	// -------------------------------------
	// Boosters

	Dictionary<GridLocation, List<EquippedBuff>> buffs;

	//multiple boosters adding to same building; need to rebuild buffs every time
	public void ClearBoosters()
    {
		buffs.Clear();
	}

    /// <summary>
    /// Ignores a second buff from the same booster and any null buff ID. Booster (4, 12) gives the
    /// condition "BoosterActive=$004x012", and overload doubles the value, so 0.1 becomes 0.2.
    /// </summary>
    public void AddBooster(GridLocation boosterLocation, string buffID, float buffValue, bool overload)
    {
        // If we already have a buff from this location don't add a new one.
        if (buffs.ContainsKey(boosterLocation))
            return;

        if (buffID != null)
        {
			// Need to create a condition string based on what booster this is
			string conditionString = "BoosterActive=$" + boosterLocation.row.ToString("000") + "x" + boosterLocation.column.ToString("000");

            List<EquippedBuff> buffList = new List<EquippedBuff>();
            buffList.Add(new EquippedBuff(buffID, new float[1] { buffValue * (overload ? 2.0f : 1.0f) }, conditionString, EquippedBuff.SourceType.boosterBuilding, overload));
            buffs[boosterLocation] = buffList;
        }
    }

	/// <summary>
	/// The key must be in the last scan's active list. The row is parsed from the first three
	/// characters and the column from characters five to seven, so "004x012" is row 4, column 12.
	/// The booster at that cell must still have health above zero.
	/// </summary>
	public static bool IsBoosterActive(string boosterKey)
    {
		if(activeBoosterIDs.Contains(boosterKey) == false)
			return false;

		Grid mapGrid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
		if(mapGrid != null)
        {
			int row = 0;
			int column = 0;

			int.TryParse(boosterKey.Substring(0, 3), out row);
			int.TryParse(boosterKey.Substring(4, 3), out column);

			GridCell cell = mapGrid.Cell(row, column);
			if(cell != null)
			{
				BuildingController boosterBuildingController = cell.BuildingController;
				if(boosterBuildingController != null)
				{
					if(boosterBuildingController.GetBuildingHealth().health > 0.0f)
                    {
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the override location when both parts are non-negative. Otherwise it uses the card's
	/// position, with GridY as the row and GridX as the column. Returns null without a grid or
	/// card.
	/// </summary>
	public GridCell GetGridCell(IslandCards islandCards)
	{
		GridCell cell = null;

		Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
		if(grid == null)
			return null;

		if(overrideCellLocation.row >= 0 && overrideCellLocation.column >= 0)
		{
			cell = grid.Cell(overrideCellLocation);
		}
		else
		{
			MetaCard card = islandCards.Card(BuildingCardMetaID());
			if(card != null)
			{
				cell = grid.Cell(card.GridY, card.GridX);
			}
		}

		return cell;
	}

	/// <summary>
	/// Gives (-1, -1) when neither an override nor a card is found.
	/// </summary>
	public void GetLocationInfo(out GridLocation location, out BuildingCardDefinition definition, IslandCards islandCards)
	{
		if (overrideCellLocation.row >= 0 && overrideCellLocation.column >= 0)
		{
			location = overrideCellLocation;
		}
		else
		{
			MetaCard card = islandCards.Card(BuildingCardMetaID());
			if(card != null)
			{
				location = new GridLocation(card.GridY, card.GridX);
			}
			else
			{
				location = new GridLocation(-1, -1);
			}
		}

		definition = GetBuildingCardDefinition();
	}

	/// <summary>
	/// Scans the grid for standing buildings and lists the boosters among them. It then clears
	/// every building's buffs and adds one buff from each booster whose footprint lies within that
	/// booster's range of the building. Booster efficiency is read with a different flag for remote
	/// profiles and PVE missions.
	/// </summary>
	public static void RefreshAllBoosters(IslandCards islandCards)
	{
		float additiveBoosterEfficiency = 1.0f;
        if (islandCards.createContext == "Remote Profile" || 
            islandCards.createContext == "PVE Mission")
        {
            additiveBoosterEfficiency = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(1.0f, "BoosterEfficiency", false, null, null, false, null, EquippedBuff.SourceType.all);
		}
        else
        {		
            additiveBoosterEfficiency = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(1.0f, "BoosterEfficiency", false, null, null, true, null, EquippedBuff.SourceType.all);
		}

		Grid mapGrid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
		if(mapGrid == null)
			return;

		List<GridCell> boostedCells = new List<GridCell>();
		List<GridCell> boosterCells = new List<GridCell>();
        activeBoosterIDs.Clear();

        for(int row = mapGrid.info.firstRow; row < mapGrid.info.firstRow + mapGrid.info.rows; ++row)
        {
			for(int column = mapGrid.info.firstColumn; column < mapGrid.info.firstColumn + mapGrid.info.columns; ++column)
            {
				GridCell cell = mapGrid.Cell(row, column);
				if(cell == null)
                {
					continue;
                }

				BuildingController buildingController = cell.BuildingController;
				if(buildingController == null)
                {
					continue;
                }

				if(buildingController.Destroyed)
				{
					continue;
				}

				if(buildingController.BuildingSubType() == BuildingCardDefinition.buildingSubTypeBooster)
				{
					// Boosters
					boosterCells.Add(cell);
                    activeBoosterIDs.Add(row.ToString("000") + "x" + column.ToString("000"));
				}
				
				// Boosters are also added to the boosted list, so one booster can boost another.
				boostedCells.Add(cell);
			}
		}

		for(int affected = 0; affected < boostedCells.Count; ++affected)
		{
			GridCell boostedCell = boostedCells[affected];

			BuildingController boostedBuildingController = boostedCell.BuildingController;
			boostedBuildingController.GetLocationInfo(out GridLocation boostedLocation, out BuildingCardDefinition boostedDef, islandCards);

			boostedBuildingController.ClearBoosters();

			//and do not add boosts for decoration
			if (boostedDef.buildingType == "Decoration")
				continue;

			for(int b=0; b<boosterCells.Count; ++b)
			{
				GridCell boostBuildingCell = boosterCells[b];
				BuildingController boosterBuildingController = boostBuildingCell.BuildingController;
				boosterBuildingController.GetLocationInfo(out GridLocation boosterLocation, out BuildingCardDefinition boosterDef, islandCards);

				// Retrieve the minimum distance between the buildings
				int minDistance = MinHexDistanceBetweenBuildings(boostedLocation, boostedDef, boosterLocation, boosterDef);
				
				// Is it within range?
				// Note that distances in the grid system origin at 1 hex = 1 grid unit
				
				if(minDistance <= boosterDef.range)
				{
					string buffCard = boosterDef.GetBoost(boosterBuildingController);
                    bool overheat = false;
                    MetaCard boostingCard = MissionManager.GetIslandCards().Card(boosterBuildingController.BuildingCardMetaID());
                    // A booster whose first time stamp lies in the future is treated as
                    // overheated, which AddBooster turns into a doubled, overloaded buff.
                    if(boostingCard.TimeStamps != null && boostingCard.TimeStamps.Length > 0 && boostingCard.TimeStamps[0].IsInTheFuture())
                    {
                        overheat = true;
                    }
			
					if(buffCard != null)
					{
						// Boost strings take the form "id:value", parsed with the invariant
						// culture. An entry of "id:0.2" with an efficiency of 1.5 adds a value of
						// 0.3. Strings without exactly one colon are skipped.
						string[] split = buffCard.Split(':');
						if (split.Length == 2)
						{
							boostedBuildingController.AddBooster(boostBuildingCell.Location, split[0], float.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture) * additiveBoosterEfficiency, overheat);
						}
					}
				}
			}

			boostedBuildingController.RefreshBoosterEffects();
		}
	}


	GameObject boosterEffect = null;
	GameObject mapBoosterEffect = null;

	/// <summary>
	/// Map effects appear only outside the start, transition, play and complete game modes, so
	/// during play the building keeps the normal material. Single-hex layouts use the "1" effect
	/// and larger ones the "3" effect, replacing any previous map effect. The material is swapped
	/// to match the boost state.
	/// </summary>
	public void RefreshBoosterEffects()
	{
		bool hasBoostEffects = false;

		GunSquadGameController.GameMode gameMode = MonoSingletonAuto<GunSquadGameController>.Instance.GetMode();
		if (gameMode != GunSquadGameController.GameMode.Start && gameMode != GunSquadGameController.GameMode.SectionTransition && gameMode != GunSquadGameController.GameMode.SectionAttackTransition &&
			 gameMode != GunSquadGameController.GameMode.SectionPlay && gameMode != GunSquadGameController.GameMode.Complete)
        {
            if (Buffs() != null)
            {
                bool isOverload = false;

                DamageReceiver damageReceiver = new DamageReceiver();
                BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
                BuildingCardDefinition buildingCardDefinitionBase = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(buildingCardDefinition.baseID);

                damageReceiver.ParseReceiver(buildingCardDefinitionBase.GetDamageElement(), buildingCardDefinitionBase.buildingSubType + "_ON " + buildingCardDefinitionBase.buildingType + "_ON");

                foreach (KeyValuePair<GridLocation, List<EquippedBuff>> buff in Buffs())
                {
                    foreach (EquippedBuff buffDefinition in buff.Value)
                    {
                        for (int i = 0; i < buffDefinition.conditionSub.Length; ++i)
                        {
                            if (MonoSingletonAuto<BuffManager>.Instance.CheckStatCondition(buffDefinition.conditionSub[i], damageReceiver))
                            {
                                hasBoostEffects = true;
                                isOverload |= buffDefinition.overloaded;
                            }
                        }
                    }
                }

                // Top level map overview shouldn't show boosters unless something has been boosted
                if (hasBoostEffects)
                {
                    GameObject vfxPrefab = null;
                    if (buildingCardDefinition.layout != null)
                    {
                        switch (buildingCardDefinition.layout.Length)
                        {
                            case 1:
                                vfxPrefab = MonoSingleton<GameResourceHolder>.Instance.GetBuildingVFXPrefab(isOverload ? "MapBuildingOverload1" : "MapBuildingBoosted1");
                                break;
                            default:
                                vfxPrefab = MonoSingleton<GameResourceHolder>.Instance.GetBuildingVFXPrefab(isOverload ? "MapBuildingOverload3" : "MapBuildingBoosted3");
                                break;
                        }
                    }
                    if (vfxPrefab != null)
                    {
                        if (mapBoosterEffect != null)
                        {
                            Destroy(mapBoosterEffect);
                            mapBoosterEffect = null;
                        }

                        mapBoosterEffect = Instantiate(vfxPrefab, transform.position, Quaternion.identity);
                        if (mapBoosterEffect != null)
                        {
                            mapBoosterEffect.transform.parent = this.transform;
                            mapBoosterEffect.transform.localRotation = Quaternion.identity;
                        }
                    }
                }
            }
        }

		Material buildingMaterial = MonoSingleton<GameResourceHolder>.Instance.GetReferencedMaterial(hasBoostEffects ? "ATL_Placements01_Overload_mat" : "ATL_Placements01_mat");
		if(buildingMaterial != null)
		{
			// Get all attached renderers
			MeshRenderer[] meshRenderers = Helper.FindAllInChildren<MeshRenderer>(this.gameObject);
			foreach(MeshRenderer meshRenderer in meshRenderers)
			{
				if(meshRenderer.sharedMaterials != null && meshRenderer.sharedMaterials.Length > 0 && meshRenderer.sharedMaterials[0].name.StartsWith("ATL_Placements01"))
				{
					meshRenderer.sharedMaterial = new Material(buildingMaterial);
				}
			}
		}

		if(!hasBoostEffects && (mapBoosterEffect != null))
		{
			Destroy(mapBoosterEffect);
			mapBoosterEffect = null;
		}
	}

	/// <summary>
	/// Each layout entry is a neighbour step taken from the previous hex, with -1 meaning stay put,
	/// so [-1, 0] covers the anchor and its side-0 neighbour. Both footprints are walked this way,
	/// and the smallest pairwise hex distance is returned. A null definition gives 99999, and an
	/// empty layout gives int.MaxValue.
	/// </summary>
	public static int MinHexDistanceBetweenBuildings(GridLocation location1, BuildingCardDefinition definition1, GridLocation location2, BuildingCardDefinition definition2)
	{
		if(definition1 == null || definition2 == null)
			return 99999;

		int minDistance = int.MaxValue;
	
		GridLocation hexLocation1 = location1;
		for (int k = 0; k < definition1.layout.Length; k++)
		{
			int newRotationInd1 = definition1.layout[k];
			if (newRotationInd1 != -1)
			{
				hexLocation1 = hexLocation1.GetNeighbour(newRotationInd1);
			}

			Hex hexRaw1 = new Hex(hexLocation1);
			GridLocation hexLocation2 = location2;
			for (int j = 0; j < definition2.layout.Length; j++)
			{
				int newRotationInd2 = definition2.layout[j];
				if (newRotationInd2 != -1)
				{
					hexLocation2 = hexLocation2.GetNeighbour(newRotationInd2);
				}

				Hex hexRaw2 = new Hex(hexLocation2);
				int gridDistance = Hex.Distance(hexRaw1, hexRaw2);

				if (gridDistance < minDistance)
				{
					minDistance = gridDistance;
				}
			}
		}

		return minDistance;
	}
	
	/// <summary>
	/// Destroyed buildings, buildings without a definition, and definitions marked not attackable
	/// all refuse attacks.
	/// </summary>
	public bool IsBuildingAttackable()
	{
		if (isDestroyed == true)
		{
			return false;
		}

		BuildingCardDefinition def = GetBuildingCardDefinition();
		if (def == null)
			return false;

		KitPieceDef.Attackable canAttack = def.Attackable();
		if (canAttack == KitPieceDef.Attackable.No)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Collects the grid locations of every other turret card whose building has this one within
	/// its attack radius. This building's own card is skipped by IID.
	/// </summary>
	public List<GridLocation> GetAttackingCells(MetaCard[] allBuildingCards, IslandCards islandCards)
	{
		List<GridLocation> attackers = new List<GridLocation>(allBuildingCards.Length);
		foreach (MetaCard cardLoc in allBuildingCards)
		{
			if (cardLoc.IID == BuildingCardMetaID())
				continue;

			BuildingCardDefinition card = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(cardLoc.FID);
			if (card.buildingSubType != BuildingCardDefinition.buildingSubTypeTurret)
				continue;

			if (MonoSingletonAuto<GunSquadGameController>.Instance.BuildingWithinAttackRadius(this, cardLoc))
			{
                attackers.Add(cardLoc.GridLocation());
            }
        }

		return attackers;
	}

	/// <summary>
	/// "CollapseActive" is the only event handled. Any other ID is ignored.
	/// </summary>
	public void ProcessBuildingEvent(string id)
	{
		if (id == "CollapseActive")
        {
			logicController.SetLogicMode((int)BuildingMode.CollapseActive);
        }
    }


	/// <summary>
	/// Returns 0 without a definition, 1 without a layout, and otherwise one per layout entry.
	/// </summary>
	public int GetBuildingHexCount()
	{
		BuildingCardDefinition buildingCardDefinition = GetBuildingCardDefinition();
		if(buildingCardDefinition == null)
			return 0;
		
		if(buildingCardDefinition.layout == null)
			return 1;

		return buildingCardDefinition.layout.Length;
	}

	/// <summary>
	/// Home bases switch to top-down while any troops are deployed, except during Destroying,
	/// Destroyed or CollapseActive. Other buildings turn top-down into the single-hex variant when
	/// they cover one hex, and replace either vehicle mode with vehicleMode.
	/// </summary>
	public CameraManager.ShooterCamMode GetCameraViewType()
	{
		CameraManager.ShooterCamMode camMode = cameraViewType;

		// Homebases use top down when troops are deployed, unless about to be destroyed or destroyed
		if (BuildingSubType() == BuildingCardDefinition.buildingSubTypeHomeBase)
		{
			switch (logicController.GetLogicMode())
			{
			case (int)BuildingMode.Destroying:
			case (int)BuildingMode.Destroyed:
			case (int)BuildingMode.CollapseActive:
				break;

			default:
				if (MissionManager.GetIslandCards().MetaTroopList().Count > 0)
					return CameraManager.ShooterCamMode.TopDown;
				break;
			}
		}
		else
		{
			if (camMode == CameraManager.ShooterCamMode.TopDown && (GetBuildingHexCount() == 1))
			{
				camMode = CameraManager.ShooterCamMode.TopDown1HEX;
			}
			else if (camMode == CameraManager.ShooterCamMode.VehicleAir || camMode == CameraManager.ShooterCamMode.VehicleGround)
			{
				camMode = vehicleMode;
			}
		}

		return camMode;
	}
	
	/// <summary>
	/// Home bases take their element from the attackType of the first assigned attribute whose
	/// friendly ID starts with "attributeHQMech". Other buildings use their own element name, or
	/// the base definition's when theirs is empty. Enum.Parse throws when the name is not a
	/// DamageElement member.
	/// </summary>
	public DamageHandlerBase.DamageElement GetBuildingColour()
	{
		IslandCards islandCards = MissionManager.GetIslandCards();
		if (islandCards == null)
			return DamageHandlerBase.DamageElement.Undefined;

		BuildingCardDefinition buildingDef = GetBuildingCardDefinition();
		if(buildingDef != null)
		{
			if (buildingDef.buildingSubType == BuildingCardDefinition.buildingSubTypeHomeBase)
			{
				MetaCard hqMechCard = islandCards.Card(BuildingCardMetaID());
				if (hqMechCard != null && hqMechCard.AssignedFIDs != null)
				{
					// Find the element
					foreach (string fid in hqMechCard.AssignedFIDs)
					{
						AttributeCardDefinition attForBuilding = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(fid);

						if (attForBuilding != null && attForBuilding.friendlyID != null && attForBuilding.friendlyID.StartsWith("attributeHQMech"))
						{
							return (DamageHandlerBase.DamageElement)(int)System.Enum.Parse(typeof(DamageHandlerBase.DamageElement), attForBuilding.attackType);
						}
					}
				}
			}
			else
			{
				BuildingCardDefinition buildingCardDefinitionBase = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(buildingDef.baseID);
				return (DamageHandlerBase.DamageElement)(int)System.Enum.Parse(typeof(DamageHandlerBase.DamageElement), string.IsNullOrEmpty(buildingDef.element) ? buildingCardDefinitionBase.element : buildingDef.element);
			}
		}

		return DamageHandlerBase.DamageElement.Undefined;
	}
}
