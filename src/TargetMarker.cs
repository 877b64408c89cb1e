/*
 * Marks an object as targetable and keeps its world and screen position for TargetMarkerManager.
 * The static AddTargetMarker overloads attach or reuse the component and record what it follows:
 * an enemy controller, a destructible group, a building group with a bounds radius, or nothing.
 * The marker registers with the manager on Start and OnEnable and removes itself on disable,
 * destroy and pool destroy. LateUpdate refreshes its positions, and its owning building decides
 * whether the manager treats it as active.
 */
using UnityEngine;
using ZALVATIA;

public sealed class TargetMarker : MonoBehaviour, IPoolRecycleable {
	EnemyBaseController enemyController;
	DestructibleGroup desGroup;
	BuildingDestructibleGroup bdGroup;

	public Vector3 vTMOffset = Vector3.zero;
	public string targetName = string.Empty;
	public Vector3 vWorldPos = Vector3.zero;
	public Vector3 vWorldPosPrevious = Vector3.zero;
	public Vector3 vScreenPos = Vector3.zero;
	
	/// <summary>
	/// Set by TargetMarkerManager; LateUpdate refreshes vScreenPos only while this is true.
	/// </summary>
	public bool inActiveList = false;

	/// <summary>
	/// When true, ProcessCoverPointActiveMarkers adds the marker to the active set without its
	/// enabled, building, distance and facing tests.
	/// </summary>
	public bool forceIntoActiveList = false;

	public bool mover = true;
	public string weightString = string.Empty;
	public float weightMultiplier = 1f;
		
	public Rigidbody rbody = null;
	public Transform parentTransform = null;

	public bool hasBoundsRadius = false;
	public float boundsRadius = 0f;

	public float flattenedDistance2 = 0f;

	public BuildingController buildingOwner = null;
	public GameObject ownerObj = null;

	public bool damageLevelEnvironmentType = false;

	public enum TargetType {
		NONE   				= 0,
		Squad  				= 1,
		EnemyTroop  		= 1 << 1,
		EnemyTurret    		= 1 << 2,
		Environment    		= 1 << 3,
		Projectile    		= 1 << 4,
		ViewMod    			= 1 << 5,
		BuildingFocus    	= 1 << 6,
		SquadLeader    		= 1 << 7,
		Disabled        	= 1 << 20,		
		/// <summary>
		/// ALL covers bits 0 to 6, so SquadLeader and Disabled are outside it. Filtered queries
		/// match a marker that shares any bit with them, while a query for ALL itself returns every
		/// active marker.
		/// </summary>
		ALL   				= 1 << 0 | 1 << 1 | 1 << 2 | 1 << 3 | 1 << 4 | 1 << 5 | 1 << 6,
		Enemy				= EnemyTroop | EnemyTurret,
		PlayerTargettable	= EnemyTroop | EnemyTurret | Environment,	// what the player's side shoots at
		EnemyTargettable	= Squad | SquadLeader,						// what the defenders shoot at
		PLAYER				= Squad | SquadLeader,
		ENEMY_ALL			= EnemyTroop | EnemyTurret,
		ENVIRONMENT			= Environment
	}	
	
	public TargetType targetType = TargetType.ALL;

	void IPoolRecycleable.PoolObject_Warmup() {

	}
	
	void IPoolRecycleable.PoolObject_Start() {
		UpdateBuildingOwner ();
	}
	
	void IPoolRecycleable.PoolObject_OnDestroy() {
		if(MonoSingletonAuto<TargetMarkerManager>.ValidInstance()) {
			MonoSingletonAuto<TargetMarkerManager>.Instance.RemoveMarker (this);
		}
		buildingOwner = null;
	}

	public Vector3 GetPosition () {
		return vWorldPos;
	}

	public EnemyBaseController GetEnemyController() {
		return enemyController;
	}

	public BuildingDestructibleGroup GetBuildingDestructibleGroup() {
		return bdGroup;
	}

	void Start () {
		MonoSingletonAuto<TargetMarkerManager>.Instance.AddMarker (this); 
	}
	
	void LateUpdate () {

		Color c = Color.yellow;
		if (parentTransform != null) {
			// The world position comes from the parent transform first, then the rigidbody centre
			// of mass, then the own position plus vTMOffset.
			vWorldPos = parentTransform.position;
			c = Color.red;
		} else if (rbody != null) {
			vWorldPos = rbody.worldCenterOfMass;
		} else {
			vWorldPos = vTMOffset + transform.position;
		}

		if(desGroup != null) {
			// Destructible groups are flagged as movers every frame, undoing the reset to false in
			// ProcessCoverPointActiveMarkers.
			mover = true;
		}
		
		Camera cam = CameraManager.GetMainCamera ();
		if (cam && inActiveList) {
			vScreenPos = cam.WorldToScreenPoint(vWorldPos);
			// Depth is dropped so vScreenPos holds only screen x and y.
			vScreenPos.z = 0;
			vWorldPosPrevious = vWorldPos;
		}

	}
	
	/// <summary>
	/// Resolves the owner from the enemy's AI brain, else the building group, else the game
	/// controller's active building. The manager compares this owner with the active building to
	/// filter markers.
	/// </summary>
	public void UpdateBuildingOwner() {
		if (enemyController) {
			buildingOwner = enemyController.aiBrain.ownerBuilding;
		} else if(bdGroup) {
			buildingOwner = bdGroup.ownerBuilding;
		} else {
			buildingOwner = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
		}
	}
	
	void OnDestroy() {
		if(MonoSingletonAuto<TargetMarkerManager>.ValidInstance()) {
			MonoSingletonAuto<TargetMarkerManager>.Instance.RemoveMarker (this);
		}
		enemyController = null;
		buildingOwner = null; 
	}

	void OnDisable() {
		if(MonoSingletonAuto<TargetMarkerManager>.ValidInstance()) {
			MonoSingletonAuto<TargetMarkerManager>.Instance.RemoveMarker (this);
		}
		// Cleared so OnEnable resolves the owner afresh on the next use.
		buildingOwner = null; 
	}

	void OnEnable() {
		MonoSingletonAuto<TargetMarkerManager>.Instance.AddMarker (this); 
		UpdateBuildingOwner ();
	}
	
	public static TargetMarker AddTargetMarker (EnemyBaseController obj) {
		// An existing marker is reused, so each overload resets the other sources and keeps one
		// source set at a time.
		TargetMarker tr = Helper.GetOrAddComponent<TargetMarker>(obj.gameObject);
		tr.enemyController = obj;
		tr.desGroup = null;
		tr.bdGroup = null;
		tr.hasBoundsRadius = false;
		return tr;
	}
	
	public static TargetMarker AddTargetMarker (DestructibleGroup obj) {
		TargetMarker tr = Helper.GetOrAddComponent<TargetMarker>(obj.gameObject);
		tr.enemyController = null;
		tr.desGroup = obj;
		tr.bdGroup = null;
		tr.hasBoundsRadius = false;
		return tr;
	}

	public static TargetMarker AddTargetMarker (BuildingDestructibleGroup obj, float radius) {
		TargetMarker tr = Helper.GetOrAddComponent<TargetMarker>(obj.gameObject);
		tr.enemyController = null;
		tr.desGroup = null;
		tr.bdGroup = obj;
		tr.hasBoundsRadius = true;
		tr.boundsRadius = radius;
		return tr;
	}

	public static TargetMarker AddTargetMarker (GameObject obj) {
		TargetMarker tr = Helper.GetOrAddComponent<TargetMarker>(obj.gameObject);
		tr.enemyController = null;
		tr.desGroup = null;
		tr.bdGroup = null;
		tr.hasBoundsRadius = false;
		return tr;
	}
	
	public void SetPositioningByRigidBodyCentre() {
		rbody = GetComponent<Rigidbody>();
	}
}
