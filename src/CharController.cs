/*
 * Holds the shared state of a scene character: a bitmask of character kinds, lists of weapons,
 * props and bone-attached equipment, an optional health component and AI brain, a movement
 * destination and a cached outline material. Each frame, Update checks whether the character has
 * first come on screen, refreshes the animator state snapshots, then advances the logic
 * controller. Hits come in through Hit, which gates on the AI brain's flags before ApplyHitDamage.
 * ApplyHitDamage resolves damage from the attacker and receiver handlers, shows HUD text, applies
 * the damage to Health and runs OnDeath only on the hit that takes the character from alive to
 * dead. Weapon and projectile lists are kept index-aligned, so entry i of one matches entry i of
 * the other.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

public class CharController : MonoBehaviour, IPauseable {

	/// <summary>
	/// Driven once per frame from Update; its logic mode is read in Hit before the AI brain is told
	/// about the hit.
	/// </summary>
	public LogicControllerBase logicController = new LogicControllerBase();

	/// <summary>
	/// Cached by GetGlowMaterial on first use and reused by InitSpecialTarget and SetGlowColour.
	/// </summary>
	private Material glowMaterial;
	private Color glowColor = new Color(1f, 0f, 0f, 0.5f);

	/// <summary>
	/// Set by DetachWeapon and cleared by any reattach; it stops a second detach and stops
	/// DestroyWeapon from destroying weapons that have already been dropped.
	/// </summary>
	protected bool weaponDetached = false;
	public bool requiresHealthHUD = false;
	/// <summary>
	/// Found in Start; while it is null, health and hit-damage calls do nothing and GetHealth
	/// reports 1.0.
	/// </summary>
	public Health healthComponent = null;

	/// <summary>
	/// Chosen through InitEventSpecialTarget, which also updates the Boss and SpecialEvent bits in
	/// charMask.
	/// </summary>
	public enum EventSpecialTarget {
		None,
		Special, // marked up as per event target specification
		RaidBoss, // raid boss, not to be given any treatment other than an enemy (in terms of this reference)
	};

	public EventSpecialTarget eventSpecialTarget = EventSpecialTarget.None;

	/// <summary>
	/// Each value is its own bit, so kinds can be combined in charMask; for example Boss (1
	/// &lt;&lt; 7 = 128) plus Civilian (1 &lt;&lt; 6 = 64) gives a mask of 192.
	/// </summary>
	public enum CType {
		None			= 0,
		MainPlayer		= 1 << 0,
		SideKick		= 1 << 1,
		Enemy			= 1 << 2,
		ActiveEnemy		= 1 << 3,
		Cop				= 1 << 4,
		Crew			= 1 << 5,
		Civilian		= 1 << 6,
		Boss			= 1 << 7,
		Dog				= 1 << 8,
		Female			= 1 << 9,
		Male			= 1 << 10,
		Dead			= 1 << 11,
		Armoured		= 1 << 12,
		NonArmoured		= 1 << 13,
		EnemyCrew		= 1 << 14,
		Ally			= 1 << 15,
		SpecialEvent	= 1 << 16
	}

	/// <summary>
	/// Index i of this list belongs to weapon[i]; AddWeapon appends to both lists together, even
	/// when a weapon has no projectile component.
	/// </summary>
	public List<WeaponProjectile> weaponProjectileList = new List<WeaponProjectile>();
	public List<Transform> weapon = new List<Transform>();
	public List<Transform> prop = new List<Transform>();

	/// <summary>
	/// A negative value means "not a special target"; the specialTarget property maps true to 0 and
	/// false to -1.
	/// </summary>
	protected float specialTargetTime = -1.0f;
	public bool trackSpawnPoint = true;
	/// <summary>
	/// Stores the logic mode taken at the moment of the most recent accepted hit.
	/// </summary>
	protected int onHitState = -1;

	// Animation transforms.
	protected Transform transformLeftFoot = null; 
	protected Transform transformRightFoot = null; 

	/// <summary>
	/// Both rotation helpers and FaceDestination do nothing or return defaults while this is false.
	/// </summary>
	private bool hasDestination = false;
	private Vector3 destination;
	/// <summary>
	/// Only the y component (yaw) is used, in FaceDestination.
	/// </summary>
	private Vector3 destRotation;

	public bool HasDestination
	{
		get { return hasDestination; }
		private set { hasDestination = value; }
	}

	// equipment
	public Dictionary<string, GameObject> equipmentMap = new Dictionary<string, GameObject>();
	/// <summary>
	/// The reverse of equipmentMap, so an equipment object can be turned back into its ID and both
	/// entries removed together.
	/// </summary>
	private Dictionary<GameObject, string> equipmentMapInverse = new Dictionary<GameObject, string>();

	/// <summary>
	/// These bones are looked up by name the first time and then cached by GetHead, GetNeck and
	/// GetGameRoot.
	/// </summary>
	protected Transform headBone = null;
	private Transform neckBone = null;
	private Transform gameRootBone = null;

	public GameObject targetHUD = null; // We have one HUD indicator per target.  CharController holds a reference to it.

	/// <summary>
	/// Becomes true the first time CheckVisibility sees the character inside the viewport, and is
	/// never reset in this class.
	/// </summary>
	protected bool beenSeen = false;
	public CharBaseSpawn spawnNode { get; protected set; }
	/// <summary>
	/// The value is stored as a float sentinel and not as a bool: anything from 0 upward counts as
	/// special.
	/// </summary>
	public bool specialTarget
	{
		get { return specialTargetTime >= 0.0f; }
		set { specialTargetTime = value ? 0.0f : -1.0f; }
	}

	protected Vector3 viewPos;

	// General character mask.
	private int charMask = 0;

	public int CharMask
	{
		get { return charMask; }
		set { charMask = value; }
	}

	public AIBrain aiBrain;

	/// <summary>
	/// Returns a full 1.0 when there is no Health component.
	/// </summary>
	public float GetHealth() { if (healthComponent != null) return healthComponent.health; else return 1.0f; }

	/// <summary>
	/// The parameter hash is computed once for all characters and used by InitWeaponAnimSet.
	/// </summary>
	protected static int animSetID = Animator.StringToHash( "AnimSet" );

	/// <summary>
	/// The parent object built by DoMaintainCrowns, with the personal and cartel crown children
	/// found beneath it by name.
	/// </summary>
	private Transform crownInstance = null;
	private Transform crownPersonal = null;
	private Transform crownCartel = null;

	public float animSet = 0.0f;

	//anim state helpers
	private AnimatorStateInfo theCurrentBaseState;
	/// <summary>
	/// These are snapshots of animator layer 0, refreshed every frame by UpdateAnimatorRefs.
	/// </summary>
	private AnimatorStateInfo theNextBaseState;
	private Animator theAnimator;

	public DamageReceiver damageHandlerRef{get;set;}

	/// <summary>
	/// References are dropped when the component is destroyed; calls made after this point would
	/// find these lists null.
	/// </summary>
	private void OnDestroy()
	{
		logicController = null;
		glowMaterial = null;
		weaponProjectileList = null;
		weapon = null;
		prop = null;
		spawnNode = null;
		aiBrain = null;
		damageHandlerRef = null;
	}

    public AnimatorStateInfo CurrentBaseState { get {return theCurrentBaseState;} }
    public Animator Anim              { get {return theAnimator;} }
    public AnimatorStateInfo NextBaseState { get {return theNextBaseState;} }

	/// <summary>
	/// The animator is looked up before InitWeaponAnimSet, because that method writes to the
	/// animator only when it exists.
	/// </summary>
	protected virtual void Start()
	{
		healthComponent = GetComponent<Health>();
		hasDestination = false;
        
		UpdateAnimatorRefs();
		InitWeaponAnimSet();
	}

	/// <summary>
	/// Visibility is checked before the animator snapshots and the logic update, so logic running
	/// this frame already sees beenSeen.
	/// </summary>
	protected virtual void Update()
	{
		CheckVisibility();
        UpdateAnimatorRefs();
		logicController.UpdateController();
	}

	private void UpdateAnimatorRefs()
	{
		// The animator is looked up again each frame until a non-null one is found, and after that
		// it is cached.
		if(theAnimator == null)
		{
			theAnimator = this.AssetInstance().Animator();
		}
		if(theAnimator!=null)
		{
			theCurrentBaseState = Anim.GetCurrentAnimatorStateInfo(0);
			theNextBaseState = Anim.GetNextAnimatorStateInfo(0);
		}

	}


	/// <summary>
	/// Disabling the component stops Unity from calling Update, which halts visibility checks and
	/// logic updates until unpaused.
	/// </summary>
	public virtual void OnPause(bool doPause)
	{
		enabled = !doPause;
	}

	public bool hasBeenSeen()
	{
		return beenSeen;
	}

	private bool flaggedForRemoval = false;
	public bool IsFlaggedForRemoval() { return flaggedForRemoval; }
	public void SetFlaggedForRemoval() { flaggedForRemoval = true; }
	public void ClearFlaggedForRemoval() { flaggedForRemoval = false; }

	// Check if this is a boss.
	public bool IsBoss() { return (charMask & (int)CType.Boss) > 0; }
	/// <summary>
	/// Sets or clears only the Boss bit and leaves every other bit in charMask unchanged; the
	/// civilian and female setters below follow the same pattern.
	/// </summary>
	public void SetIsBoss(bool setIsBoss)
	{
		if (setIsBoss) charMask |= (int)CType.Boss;
		else charMask &= ~((int)CType.Boss);
	}

	// Check if this is a civilian.
	public bool IsCivilian() { return (charMask & (int)CType.Civilian) > 0; }
	public void SetIsCivilian(bool setIsCivilian)
	{
		if (setIsCivilian) charMask |= (int)CType.Civilian;
		else charMask &= ~((int)CType.Civilian);
	}

	// Check if this is a female character.
	public virtual bool IsFemale() { return (charMask & (int)CType.Female) > 0; }
	public void SetIsFemale(bool setIsFemale)
	{
		if (setIsFemale) charMask |= (int)CType.Female;
		else charMask &= ~((int)CType.Female);
	}

	/// <summary>
	/// This is empty here; ApplyHitDamage calls it on a killing hit, before OnDeath.
	/// </summary>
	public virtual void GetScore(HitInfo hitInfo)
	{
	}

	public virtual int GetCharacterTypeMask()
	{
		return charMask;
	}
	
	private void SetHeadScale(float scale)
	{
		if (headBone != null)
		{
			headBone.localScale = new Vector3(scale, scale, scale);
		}
	}

	private void GetGlowMaterial()
	{
		// Scans only while nothing is cached. The break leaves only the inner loop, so a later
		// renderer that has an outline material replaces the earlier pick.
		if (glowMaterial == null)
		{
			// Search for a material with an outline colour.
			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer render in renderers)
			{
				foreach (Material mat in render.materials)
				{
					if (mat.HasProperty("_OutlineColor"))
					{
						glowMaterial = mat;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Special adds the SpecialEvent bit, clears Boss and creates the event HUD. RaidBoss only
	/// clears Boss. Any other value removes the target HUD and clears SpecialEvent.
	/// </summary>
	public void InitEventSpecialTarget(EventSpecialTarget targetType)
	{
		eventSpecialTarget = targetType;

		if(targetType == EventSpecialTarget.Special)
		{
			// base lets the necessary structures handle it - so they can filter out SquadMembers etc.
			EnemyManager.CreateSpecialEventTargetHUD(gameObject, Vector3.zero);
			charMask |= (int)CType.SpecialEvent;
			charMask &= ~((int)CType.Boss);
		}
		else if(targetType == EventSpecialTarget.RaidBoss)
		{
			charMask &= ~((int)CType.Boss);
		}
		else
		{
			EnemyManager.RemoveTargetHUD(this);
			charMask &= ~((int)CType.SpecialEvent);
		}

	}

	/// <summary>
	/// The outline becomes yellow with alpha 0.5 when isSpecial is true, and red with alpha 0.5
	/// otherwise. It is tinted only if an outline material was found.
	/// </summary>
	public void InitSpecialTarget(bool isSpecial)
	{
		specialTarget = isSpecial;

		GetGlowMaterial();

		// Setup glow color.
		if (glowMaterial != null)
		{
			Color color = glowColor;
			if (specialTarget) { color = Color.yellow; }
			else if (isSpecial) color = Color.white;
			else color = Color.red;
			color.a = 0.5f;
			glowMaterial.SetColor("_OutlineColor", color);
		}
	}

	public void SetGlowColour( Color c )
	{
		GetGlowMaterial();

		// Setup glow color.
		if (glowMaterial != null)
		{
			glowMaterial.SetColor("_OutlineColor", c);
		}
	}

	/// <summary>
	/// Unlike SetGlowColour, this does not use the cache: it tints every outline material on every
	/// child renderer.
	/// </summary>
	public void SetGlowColourMulti( Color c )
	{
		// Setup glow color on every material with an outline colour.
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer render in renderers)
		{
			foreach (Material mat in render.materials)
			{
				if (mat.HasProperty("_OutlineColor"))
				{
					mat.SetColor("_OutlineColor", c);
				}
			}
		}
	}

	// Check if I'm ON screen horizontally - to be called after a seen check is deemed as 'true','
	// otherwise it can't know whether to observe left or right, as there is no recorded history.
	private bool OnScreen(float yBorder)  {
		// yBorder trims only the horizontal range, while the vertical range is always the open
		// interval from 0 to 1. With 0.01, x must lie strictly between 0.01 and 0.99.
		if (Camera.main != null && transform != null) {
			viewPos = Camera.main.WorldToViewportPoint(transform.position);
			return (viewPos.x > yBorder && viewPos.x < (1.0f - yBorder) &&
				viewPos.y > 0 && viewPos.y < 1.0f);		
		}
		return false;               
	}


	protected void CheckVisibility()
	{
		// This is a one-shot check; once beenSeen is set, it never calls OnScreen again.
		if (!beenSeen)
		{
			if (OnScreen(0.01f))
			{
				beenSeen = true;

				if (specialTarget)
					Fabric.EventManager.Instance.PostEvent("Hud/Timed_Enemy_Appear", gameObject);
			}
		}
	}

	protected bool CheckStillVisible()
	{
		// The negative border widens the horizontal range to between -0.1 and 1.1, so a character
		// that has been seen counts as visible a little past the screen edges.
		return OnScreen(-0.1f);
	}

	public void AttachEquipmentToBone(Transform equipment, string boneName, string equipmentID)
	{
		weaponDetached = false;
		// The character root is the fallback parent, used when boneName is empty or no bone with
		// that name is found.
		equipment.parent = transform;

		if (boneName != string.Empty)
		{
			Transform bone = SearchHierarchyForBone(transform, boneName);
			if (bone != null)
			{
				equipment.parent = bone;
			}
		}
		equipment.gameObject.SetActive(true);
		// Everything is reset to the parent's origin with identity rotation and unit scale, so the
		// equipment's own offsets decide where it sits.
		equipment.position = Vector3.zero;		
		equipment.localPosition = Vector3.zero;
		equipment.localRotation = Quaternion.identity;
		equipment.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		// The forward and reverse maps are written together so that ReleaseEquipment can later
		// remove both entries.
		equipmentMap[equipmentID] = equipment.gameObject;
		equipmentMapInverse[equipment.gameObject] = equipmentID;
	}

	public GameObject GetEquipment(string equipmentID)
	{
		GameObject equipment;
		if (equipmentMap.TryGetValue(equipmentID, out equipment))
		{
			return equipment;
		}
		return null;
	}

	// Release equipment that was placed in structure for easy access.
	private void ReleaseEquipment(GameObject equipment)
	{
		string id;
		// Objects that were never registered are ignored.
		if (!equipmentMapInverse.TryGetValue(equipment, out id))
		{
			return;
		}
		equipmentMapInverse.Remove(equipment);
		equipmentMap.Remove(id);
	}

	private void ReleaseAllEquipment()
	{
		equipmentMapInverse.Clear();
		equipmentMap.Clear();
	}

	// force any held equipment to become unattached - useful for just basic initial validation on say a new squadmember not intended to hold anything
	public void DropAllEquipment(float destroyDelay = 1.5f)
	{
		// The values are copied first, because DropEquipment removes entries from equipmentMap and
		// a dictionary cannot be changed while a foreach runs over it.
		List<GameObject> values = new List<GameObject>();

		foreach(KeyValuePair<string, GameObject> kvp in equipmentMap)
		{
			values.Add(kvp.Value);
		}

		foreach(GameObject go in values)
		{
			DropEquipment(go , destroyDelay);
		}
	}

	// change the layer of held equipment - used to switch it back to enemy layer when it is held and disable projectile layers for instance, when the stronghold/raid engages
	public void SetEquipmentLayer(int layer)
	{
		// Only objects registered through AttachEquipmentToBone are affected; weapons and props
		// are not.
		List<GameObject> values = new List<GameObject>();
		
		foreach(KeyValuePair<string, GameObject> kvp in equipmentMap)
		{
			values.Add(kvp.Value);
		}
		
		foreach(GameObject go in values)
		{
			Helper.SetLayer(go, layer);
		}
	}


	public void DropEquipment(GameObject equipment, float destroyDelay = 1.5f)
	{
		if (equipment == null)
		{
			return;
		}

		// Make sure the child is an independent entity.
		ReleaseEquipment(equipment);
		// Release and repartitioning happen before the physics setup, so the dropped object is
		// already detached from the maps even when it has no Rigidbody.
		SceneManager.AddToPartition(equipment.transform, PartitionID.Enemy);

		// The object destroys itself after destroyDelay seconds, which is 1.5 by default.
		DestroyDelayed destroyer = Helper.GetOrAddComponent<DestroyDelayed>(equipment);
		if (destroyer != null)
		{
			destroyer.delay = destroyDelay;
		}

		// Make him fall.
		Rigidbody rigidBody = equipment.GetComponent<Rigidbody>();
		if (rigidBody != null)
		{
			rigidBody.isKinematic = false;
			Collider collider = equipment.GetComponent<Collider>();
			if (collider != null)
				collider.enabled = true;
			
			equipment.layer = LayerMask.NameToLayer("Enemy");
			
			// The upward part of the velocity is random between 0.5 and 2, and x and z are random
			// within the span of the character's right vector.
			Vector3 direction = Vector3.up * Random.Range(0.5f, 2.0f);
			direction.x = Random.Range(-transform.right.x, transform.right.x);
			direction.z = Random.Range(-transform.right.z, transform.right.z);
			direction += transform.forward * Random.Range(0.25f, 0.0f);
			
			// Applying the impulse far from the centre of mass (radius 50 on a random unit sphere)
			// makes the object spin as well as fly.
			rigidBody.AddForceAtPosition(direction * 3.0f, rigidBody.worldCenterOfMass + Random.onUnitSphere * 50.0f, ForceMode.VelocityChange);
		}
	}

	public void ClearWeapons()
	{
		weapon.Clear ();
		weaponProjectileList.Clear ();
	}

	public void AddWeapon( Transform weaponToAttach )
	{
		// The count is taken before Add, so it is the index the new weapon will occupy; for
		// example, with two weapons already held, the new one becomes index 2.
		int newWeaponIndex = weapon.Count;

		if( weaponToAttach != null )
		{
			weapon.Add( weaponToAttach );

			int layer = 18; // This is the correct setting to fire without hitting ourselves.
			Transform[] weaponTransforms = weaponToAttach.GetComponentsInChildren<Transform>( true );
			foreach( Transform t in weaponTransforms )
			{
				t.gameObject.layer = layer;
			}
			
			WeaponProjectile projectile = weaponToAttach.GetComponent<WeaponProjectile>();
			// A null projectile is still added, to keep weaponProjectileList aligned with weapon
			// by index.
			weaponProjectileList.Add( projectile );
			if (projectile)
			{
				if (weaponProjectileList[newWeaponIndex].rightHandLocator != null)
				{
					AttachWeaponToPropBone( weapon[newWeaponIndex], weaponProjectileList[newWeaponIndex].rightHandLocator.transform );
				}
				else
				{
					AttachWeaponToPropBone( weapon[newWeaponIndex], null );
				}
				// The projectile records its owner's type mask and its own slot index at the time
				// it is attached.
				weaponProjectileList[newWeaponIndex].ownerTypeMask = GetCharacterTypeMask();
				weaponProjectileList[newWeaponIndex].weaponIndex = newWeaponIndex;
			}
		}
	}

	public virtual void DoAmmoSwap() {}

	public void AttachWeaponToPropBone(Transform weaponT, Transform rightHandLocator)
	{
				weaponDetached = false;
				
				// Weapons go to the bone named R_Hand_Prop if one exists, and to the character
				// root otherwise.
				Transform bone = SearchHierarchyForBone( transform, "R_Hand_Prop" );
				if(bone != null)
					weaponT.parent = bone;
				else
					weaponT.parent = transform;
				
				weaponT.gameObject.SetActive( true );
				if (rightHandLocator != null)
				{
					// Shifting by the negated locator offset moves the weapon so that a locator
					// placed directly under it lands on the bone's origin.
					weaponT.localPosition = -rightHandLocator.localPosition;
				}
				else
				{
					weaponT.localPosition = Vector3.zero;	
				}
				weaponT.localRotation = Quaternion.identity;
				weaponT.localScale = new Vector3(1.0f,1.0f,1.0f);
	}

	public Transform GetWeapon()
	{
		// The first entry counts as the primary weapon.
		if (weapon != null && weapon.Count>0)
			return weapon[0];
		return null;
	}

	public Weapon GetWeaponComponent()
	{
		Transform weaponT = GetWeapon();
		if(weaponT == null) return null;

		return weaponT.gameObject.GetComponent<Weapon>();
	}

	public WeaponProjectile GetWeaponProjectile(int index)
	{
		// An out-of-range index falls back to slot 0, or to null when the list is empty.
		if(weaponProjectileList!=null && weaponProjectileList.Count>index)
			return weaponProjectileList[index];
		return GetWeaponProjectile();
	}
	
	public WeaponProjectile GetWeaponProjectile()
	{
		if(weaponProjectileList!=null && weaponProjectileList.Count>0)
			return weaponProjectileList[0];
		return null;
	}

	public void DestroyWeapon()
	{
		// Weapons already detached are skipped; those are left to their own drop and delete
		// timing.
		if (weapon != null && !weaponDetached)
		{
			for(int i = 0; i < weapon.Count; i++)
			{
				if (weapon[i] != null)
				{
					// Weapons go back through the object pool's Destroy instead of being destroyed
					// directly.
					SceneManager.ObjectPools.Destroy(weapon[i].gameObject);
				}
			}

			// prevent we get double deleted when destruction animator plays etc during removal of enemies per strongholds etc.
			weapon = null; 
		}
	}

	public void DetachWeapon( float deleteTime = 1.5f )
	{
		// This only asks each projectile to drop its weapon; the weapon list is kept so that
		// ReattachWeapon can use it again.
		if (!weaponDetached && weapon != null)
		{
			for(int i = 0; i < weapon.Count; i++)
			{
				if (weapon[i] != null)
				{
					if (weaponProjectileList[i] != null)
						weaponProjectileList[i].DropWeapon( deleteTime );
				}
			}
			
			weaponDetached = true;
		}
	}

	public void ReattachWeapon()
	{
		if (weaponDetached && weapon != null)
		{
			for(int i = 0; i < weapon.Count; i++)
			{
				if (weapon[i] != null)
				{
					// The same rule as AddWeapon is used: align to the hand locator if one exists,
					// otherwise put the weapon at the bone origin.
					if (weaponProjectileList[i] != null && weaponProjectileList[i].rightHandLocator != null)
					{
						AttachWeaponToPropBone( weapon[i], weaponProjectileList[i].rightHandLocator.transform );
					}
					else
					{
						AttachWeaponToPropBone( weapon[i], null );
					}

					Rigidbody rb = weapon[i].GetComponent<Rigidbody>();
					if ( rb != null )
					{
						// The weapon is made kinematic without gravity again, undoing the physics
						// that a drop may have turned on.
						rb.isKinematic = true;
						rb.useGravity = false;
					}
				}
			}
			
			weaponDetached = false;
		}

	}


	
	public Transform GetNeck()
	{
		// If no bone with the name is found, the cache stays null and every later call searches
		// again.
		if (neckBone == null)
		{
			neckBone = SearchHierarchyForBone( transform, "Neck");
		}
		return neckBone;
	}
	
	public Transform GetHead()
	{
		if (headBone == null)
		{
			headBone = SearchHierarchyForBone( transform, "Head");
		}
		return headBone;
	}

	public Transform GetGameRoot()
	{
		if (gameRootBone == null)
		{
			gameRootBone = SearchHierarchyForBone( transform, "GameRoot");
		}
		return gameRootBone;
	}

	/// <summary>
	/// Returns the world origin when the bone is missing, so callers cannot tell "missing" apart
	/// from a real position at zero.
	/// </summary>
	public Vector3 GetGameRootPos() {
		if (GetGameRoot ())
			return GetGameRoot ().position;
		else
			return Vector3.zero;
	}

	public Vector3 GetHeadPos()
	{
		if (GetHead ())
			return GetHead ().position;
		else
			return Vector3.zero;
	}

	// Search the hierarchy rooted at parent for a bone with a given name.
	public Transform SearchHierarchyForBone(Transform current, string name)
	{
		// The search is depth-first and tests the starting transform itself before its children,
		// returning the first match in child order.
		if (current.name == name)
		{
			return current;
		}
		else
		{
			for (int i = 0; i < current.childCount; i++)
			{
				Transform bone = SearchHierarchyForBone(current.GetChild(i), name);
				
				if (bone != null)
				{
					return bone;
				}
			}
		}
		return null;
	}

	// AI Controllers can choose to damage or hit when being covered - protracted hit/reaction/damage explosion - we apply damage too - stray bullet action works like this, for both.
	public bool CanTakeDamage()
	{
		// The AI brain is fetched lazily. Without one, the character always accepts damage.
		if( aiBrain == null )
		{
			aiBrain = GetComponent<AIBrain>();
		}

		if( aiBrain != null )
		{
			return aiBrain.okToDamage;
		}

		return true;
	}



	/// <summary>
	/// The same lazy lookup is used here, but this reads the hit-reaction flag instead of the
	/// damage flag.
	/// </summary>
	public virtual bool CanBeHit(bool Explosion)
	{
		if(aiBrain == null)
			aiBrain = GetComponent<AIBrain>();

		if(aiBrain != null)
		{
			return aiBrain.okToHitReact;
		}
		return true;
	}
	
	public void ApplyHealthAdjustment(float adjustAmount, bool percentageAdjust = false)
	{
		if(healthComponent == null) return;

		float amountToAdjust = adjustAmount;
		// With percentageAdjust set, adjustAmount is a fraction of MaxHealth; for example, 0.25 on
		// a maximum of 100 gives 25.
		float maxh = healthComponent.MaxHealth;
		
		if(percentageAdjust)
			amountToAdjust = maxh * adjustAmount;
		
		// The result is capped at MaxHealth; for example, health 90 plus 25 on a maximum of 100
		// becomes 100.
		float newHealth = Mathf.Clamp(healthComponent.health + amountToAdjust, amountToAdjust, maxh);

		healthComponent.SetHealth(newHealth); 
	}

		public static bool ApplyHealthAdjust(CharController charController, float adjustAmount)
	{
		// Any value below 1.0 is treated as a fraction of MaxHealth, so 0.5 heals half the maximum
		// while 5 adds a flat 5.
		bool isPercent = adjustAmount < 1.0f;
		charController.ApplyHealthAdjustment(adjustAmount, isPercent);
		
		return true;
	}

	public float ApplyHitDamage(HitInfo hitinfo, float percentToApply = 100.0f)
	{
		float hitDamage = 0;

		if(healthComponent)
		{
			// If the hit has no receiver handler, this character's own handler is used, when there
			// is one.
			if(hitinfo.receiverDamageHandler == null)
				hitinfo.receiverDamageHandler = damageHandlerRef; // set reference (may or may not exist depending on player character)

			if(hitinfo.receiverDamageHandler != null && hitinfo.attackDamageHandler != null)
			{
				float damageFromAttacker = hitinfo.attackDamageHandler.ApplyToReceiver(hitinfo.receiverDamageHandler);
				// percentToApply is on a 0 to 100 scale, so 50 halves the damage. Positive results
				// are then rounded up; for example, 12.3 becomes 13.
				damageFromAttacker*= (percentToApply/100.0f);
				if(damageFromAttacker > 0)
				{
					damageFromAttacker = Mathf.Ceil(damageFromAttacker);
				}

				// The CriticalHit flag is added to any damage-type flags already set on the hit,
				// and is not used in place of them.
				if(hitinfo.attackDamageHandler.IsKeyActive("CRITICAL", hitinfo.receiverDamageHandler))
				{
					hitinfo.damageType |= HitInfo.DamageType.CriticalHit;
				}

				hitinfo.SetDamage(damageFromAttacker); 
			}

			// When there are no damage handlers, the damage already stored on the hit is used as
			// it is.
			hitDamage = hitinfo.GetHitDamage();

			if(hitinfo.IsOneHitKill())
			{
				hitinfo.damageType = HitInfo.DamageType.OneHitKill;
				// Replacing the damage type removes any critical or headshot flag. The damage
				// becomes a thousand times the current health, which is sure to empty it.
				hitDamage = healthComponent.health * 1000;
			}

			if(HUD_DebugOptions.Instance.invulnerable)
			{
				EnemyBaseController ebc = this as EnemyBaseController;
				// This is a debug option: it zeroes the damage only for enemies whose brain has
				// attacker loyalty, and only when the damage is not exactly 99999.
				if(ebc!=null && ebc.aiBrain && ebc.aiBrain.enemyLoyalty ==  EnemyTargetManager.Loyalty.Attacker && hitinfo.GetHitDamage() != 99999.0f)
				{						
					hitDamage = 0.0f;
				}
			}


			// The final damage is written back before the HUD and mission calls read it.
			hitinfo.SetDamage(hitDamage);

			DisplayDamageHUD(hitinfo);

			//store off death state to see if we can check when we hit a new dead state
			bool wasDead = healthComponent.IsDead();

			// Do the damage.
			healthComponent.SetDamage(hitDamage);
			// wasDead was captured just before SetDamage, so the death branch below runs only on
			// the hit that crosses into death.
			healthComponent.ShowHealthBar();

			var ai = aiBrain;
			string atFID = string.Empty;
			if(ai != null)
			{
				atFID = ai.enemyCard.attributeFID;
			}
			// The mission is told about every processed hit. The attribute ID stays empty when
			// there is no AI brain.
			MonoSingletonAuto<MissionManager>.Instance.RegisterTroopHit(healthComponent.MaxHealth, healthComponent.GetHealth(), hitinfo.AttackerDamageElementString(), hitinfo.ReceiverDamageElementString(), atFID);

			//check death state to increment kill count on a single hit kill/0 to death
			if(healthComponent.IsDead() && !wasDead)
			{
				// The order is: mark the kill, score it, run OnDeath, then show the death
				// indicator.
				hitinfo.hitKill = true;

				GetScore(hitinfo);

				OnDeath(hitinfo);

				DisplayDeathHUD(hitinfo);
			}
		}
		return hitDamage;
	}

	private void DisplayDeathHUD(HitInfo hitinfo)
	{
		// These are exact equality tests, so a damage type that has other flags combined with
		// CriticalHit does not match here.
		if(hitinfo.damageType == HitInfo.DamageType.CriticalHit || 
		   hitinfo.damageType == HitInfo.DamageType.OneHitKill)
		{
			// The overhead marker is placed 0.4 units above the head bone, or above the hit point
			// when there is no head bone.
			Transform head = GetHead();
			if(head != null)
				DisplaySpecialDamagerOverheadIndicatorHUD(head.position + ( Vector3.up * 0.4f) , HUDManager_Crime.Instance.hudCriticalHitOverhead);
			else
				DisplaySpecialDamagerOverheadIndicatorHUD(hitinfo.hitPoint + ( Vector3.up * 0.4f) , HUDManager_Crime.Instance.hudCriticalHitOverhead);
		}
		else if(hitinfo.damageType == HitInfo.DamageType.HeadShot)
		{
			// Crazy hack:
			if(hitinfo.receivingCollider != null && hitinfo.receivingCollider.transform != null)
				DisplaySpecialDamagerOverheadIndicatorHUD(hitinfo.receivingCollider.transform.position + ( Vector3.up * 0.4f) , HUDManager_Crime.Instance.hudHeadShotOverhead);
			else
				DisplaySpecialDamagerOverheadIndicatorHUD(hitinfo.hitPoint + ( Vector3.up * 0.4f) , HUDManager_Crime.Instance.hudHeadShotOverhead);
		}
	}

	private void DisplayDamageHUD (HitInfo hitinfo)
	{
		// DISPLAYS HIT INDICATION IN OVER HEAD FONT
		bool doDamageDisplay = false;
		// The value is truncated to an integer first, so a damage below 1 shows no number.
		doDamageDisplay = (int)hitinfo.GetHitDamage () > 0;

		// The damage text is shown only when a text prefab is set, the damage is positive, and the
		// attacker has a handler whose display string is not empty.
		if(HUDManager_Crime.Instance.hudDamageHitText && doDamageDisplay && hitinfo.attackDamageHandler != null && hitinfo.attackDamageHandler.hudDamageDisplayString != string.Empty)
		{	
			GameObject dhud = ZALVATIA.SceneManager.ObjectPools.Instantiate(HUDManager_Crime.Instance.hudDamageHitText, Vector3.zero, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.HUD) , false);
			if(dhud)
			{
				HUD_3DHUDWorldPositioner positioner = dhud.GetComponent<HUD_3DHUDWorldPositioner>();

				if(positioner)
				{
					// A random offset of up to 0.5 units keeps numbers from several hits from
					// stacking on the same spot.
					Vector3 randOffset = UnityEngine.Random.insideUnitSphere * 0.5f;
					positioner.worldTargetPosition = hitinfo.hitPoint + randOffset;
				}

				HUD_3DTextBase text = dhud.GetComponent<HUD_3DTextBase>();

				if(text)
				{
					DamageHandlerBase.DamageElement attackingElement = hitinfo.attackDamageHandler.GetDamageElement();
					// The receiver handler was assigned in ApplyHitDamage only when a damage
					// handler exists.
					DamageHandlerBase.DamageElement receiverElement = hitinfo.receiverDamageHandler != null ? hitinfo.receiverDamageHandler.GetDamageElement() : DamageHandlerBase.DamageElement.Undefined;

					// The default of 100 stands for neutral, and it is kept whenever either
					// element is Undefined or the receiver's element is not one of the five
					// listed.
					int attackingFactor = 100;
					if( attackingElement != DamageHandlerBase.DamageElement.Undefined && receiverElement != DamageHandlerBase.DamageElement.Undefined )
					{
						// The table is chosen by the receiver's element and indexed by the
						// attacker's element number.
						switch( receiverElement )
						{
							case DamageHandlerBase.DamageElement.RED:
							{
								attackingFactor = MetaConstsManager.metaConsts.damageRedFactors[ (int)attackingElement ];
								break;
							}
							case DamageHandlerBase.DamageElement.BLUE:
							{
								attackingFactor = MetaConstsManager.metaConsts.damageBlueFactors[ (int)attackingElement ];
								break;
							}
							case DamageHandlerBase.DamageElement.GREEN:
							{
								attackingFactor = MetaConstsManager.metaConsts.damageGreenFactors[ (int)attackingElement ];
								break;
							}
							case DamageHandlerBase.DamageElement.YELLOW:
							{
								attackingFactor = MetaConstsManager.metaConsts.damageYellowFactors[ (int)attackingElement ];
								break;
							}
							case DamageHandlerBase.DamageElement.PURPLE:
							{
								attackingFactor = MetaConstsManager.metaConsts.damagePurpleFactors[ (int)attackingElement ];
								break;
							}
						}
					}

					// Text grows to 0.15 when the factor is above 100, shrinks to 0.075 when it is
					// below 100, and is 0.1 at exactly 100.
					if( attackingFactor > 100 )
					{
						positioner.normalisedScale = 0.15f;
					}
					else if( attackingFactor < 100 )
					{
						positioner.normalisedScale = 0.075f;
					}
					else
					{
						positioner.normalisedScale = 0.1f;
					}

					text.SetOverrideColoursFromAttackElement(hitinfo);
					string damageString = string.Empty;

					// An empty display string falls back to the truncated damage; any other
					// display string is shown in its place.
					if(hitinfo.attackDamageHandler != null)
					{
						if(hitinfo.attackDamageHandler.hudDamageDisplayString == null 
						   || hitinfo.attackDamageHandler.hudDamageDisplayString == string.Empty)
						{
							damageString = ((int)hitinfo.GetHitDamage()).ToString();
						}
						else
						{
							damageString = hitinfo.attackDamageHandler.hudDamageDisplayString;
						}
					}

					text.SetText(damageString, true);
				}
			}
		}
	}

	private void DisplaySpecialDamagerOverheadIndicatorHUD(Vector3 vWorldPos, GameObject HUDPrefabType)
	{
		// With no prefab given, nothing is spawned.
		if(HUDPrefabType == null) return;

		GameObject dch = ZALVATIA.SceneManager.ObjectPools.Instantiate(HUDPrefabType, Vector3.zero, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.HUD), false);
		if (dch)
		{
			HUD_3DHUDWorldPositioner positioner = dch.GetComponent<HUD_3DHUDWorldPositioner>();
			
			if (positioner)
			{
				
				positioner.worldTargetPosition = vWorldPos;
			}
		}
	}


	// exportable base for scoring, tutorials etc
	public virtual void OnDeath( HitInfo hitInfo )
	{
		// RemoveHit deaths skip scoring and rewards completely.
		if (hitInfo.damageType == HitInfo.DamageType.RemoveHit)
		{
			return;
		}

		Vector3 Pos = GetHeadPos();
		// Hits flagged noXP skip score, medals and clearing specialTarget.
		if (!hitInfo.noXP)
		{
			ProcessScore(hitInfo, Pos, gameObject);

			// We only award MEDALS for the defender loyalty, because otherwise we won't get any medals for hitting the boss
			// since his loyalty is attacker whilst he is alive.			
			if (aiBrain != null && aiBrain.enemyLoyalty == EnemyTargetManager.Loyalty.Defender)
			{
				// The reward is given only when the brain's loyalty is Defender.
				ProcessReward();
			}

			specialTarget = false;
		}
	}

	// if tutorial - intercepting prizes, do it anyway - add the method in - for tutes we can use this, and since it's static and outside of CharController, it will work on own (without need to overload class) for the touch control tute
	public static void ProcessScore(HitInfo hitInfo, Vector3 Pos, GameObject go)
	{
		// Process boss scoring.
		bool special = (hitInfo.hitBonus & (HitBonus.SpecialTarget | HitBonus.Boss)) == (HitBonus.SpecialTarget | HitBonus.Boss);
		// This matches only when both the SpecialTarget and Boss bits are set, and then only
		// SpecialTarget is cleared; the Boss bit stays.
		if (special)
		{
			// Don't give out score, since the boss gave us a cash prize.
			// Simply clear the bonus.
			hitInfo.hitBonus &= ~HitBonus.SpecialTarget;
		}
	}

	private int GetMedalCount()
	{
		// One medal is returned when there is no health component or no brain to size the award
		// from.
		if (healthComponent == null)
		{
			return 1;
		}

		if (aiBrain == null)
		{
			return 1;
		}

		float hitPointsPerAward = MonoSingletonAuto<EnemyManager>.Instance.HitPointsPerMedal(aiBrain.enemyCard);
		float maxhealth = healthComponent.MaxHealth;
		// The medal count is MaxHealth divided by the hit points per medal, then truncated; for
		// example, 250 divided by 100 gives 2.5, which becomes 2.
		float awardCount = maxhealth / hitPointsPerAward;

		// Always award the lowest amount of medals.
		return (int)awardCount;
	}

	private string GetDamageElementString()
	{
		return damageHandlerRef.GetDamageElementString();
	}

	private void ProcessReward()
	{
		Vector3 Pos = GetHeadPos();
		int medalCount = GetMedalCount();

		// Without a damage handler, no medal is spawned and nothing is reported to the mission.
		if (damageHandlerRef != null)
		{
			string elementString = GetDamageElementString();

			// The reward prefab is chosen by the character's damage element string, which is also
			// reported to the mission below.
			GameObject prefab = MonoSingleton<GameResourceHolder>.Instance.GetEnemyRewardPrefab(elementString);
			GameObject medalObject = SceneManager.ObjectPools.Instantiate(prefab, Pos, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX), false);
			RewardMedal medal = medalObject.GetComponent<RewardMedal>();
			Vector3 awayFromCamera = Vector3.forward;

			// Point away from camera and slightly randomise the direction.
			if (CameraManager.GetMainCamera() != null)
			{
				// The vector points from the head toward the camera. It keeps Vector3.forward when
				// no main camera exists.
				awayFromCamera = (CameraManager.GetMainCamera().transform.position - Pos).normalized;
			}
			// Swapping x and z gives a horizontal side axis; a random amount from -1 to 1 of it is
			// added to vary the direction.
			Vector3 offsetAxis = new Vector3(awayFromCamera.z, 0, awayFromCamera.x);
			awayFromCamera += ZALVATIA.Rand.RandomFloat(-1f, 1f) * offsetAxis;

			Vector3 velocity = awayFromCamera * 4.0f;
			// The horizontal speed is four times the direction, and the upward speed is always 8.
			medal.Init(new Vector3(velocity.x, 8.0f, velocity.z), medalCount);

			MonoSingletonAuto<MissionManager>.Instance.RegisterMedalReward(medalCount, elementString);
		}
	}

	public virtual void Hit( HitInfo hitinfo )
	{		
		// Only hits the brain allows to react get any processing; rejected hits neither change
		// health nor reach the brain.
		if (CanBeHit( hitinfo.damageType == HitInfo.DamageType.Explosion ))
		{
			// we need to stop explosions from hurting when shield is held
			if(CanTakeDamage() || hitinfo.GetHitDamage() == 99999.0f) // eliminator 'bullet' always hits
				ApplyHitDamage(hitinfo, 100.0f); 	// Apply hit damage.


			// This is read after ApplyHitDamage, so on a killing hit OnDeath has already run.
			onHitState = logicController.GetLogicMode();							// Get the current state before OnDeath is called. For enemies, it might melee animate!
			
			if(aiBrain == null)
				aiBrain = GetComponent<AIBrain>();
		
			// The brain hears about every accepted hit, even one that did no damage.
			if(aiBrain!=null)
				aiBrain.HitBrain(hitinfo);

		}
	}

	public virtual bool IsActive()
	{
		return true;
	}
	
	public virtual bool IsDead()
	{
		return false;
	}

	public virtual void SetSpawnNode(CharBaseSpawn spawn)
	{
		spawnNode = spawn;
	}

	public bool IsSquad()
	{
		// The character counts as squad exactly when its spawn node is a PlayerBaseSpawn.
		PlayerBaseSpawn pspawn = this.spawnNode as PlayerBaseSpawn;
		if(pspawn != null)
			return true;

		return false;
	}

	public void DisableRender()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers)
		{
			r.enabled = false;
		}
		
		// CharacterController colliders are left enabled, so movement collision keeps working
		// while the character is hidden.
		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach(Collider c in colliders)
		{
			if(!(c is CharacterController))
				c.enabled = false;
		}
	}
	
	public void EnableRender()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers)
		{
			r.enabled = true;
		}
		
		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach(Collider c in colliders)
		{
			if(!(c is CharacterController))
				c.enabled = true;
		}
	}

	public void EnableColliders(bool state)
	{
		Collider[] cols = GetComponentsInChildren<Collider>();
		foreach (Collider col in cols)
		{
			// This is the reverse of the filter in DisableRender and EnableRender: only
			// CharacterController colliders are switched here.
			if (col as CharacterController != null)
			{
				col.enabled = state;
			}
		}
	}

	public void EnableSkinnedRenderers(bool state)
	{
		SkinnedMeshRenderer[] skinned = GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer skinm in skinned)
		{
			skinm.enabled = state;
		}
	}

	public void EnableWeapon(bool enable)
	{
		// Only weapons that have a projectile component are shown or hidden.
		foreach(WeaponProjectile wp in weaponProjectileList)
		{
			if(wp!=null)
				wp.gameObject.SetActive(enable);
		}
	}

	protected void DoFire(int shots, Vector3? targetPos)
	{
		// Every weapon that has a projectile fires the same number of shots at the same target; a
		// null target is passed straight on.
		for( int i = 0; i < weaponProjectileList.Count; i++ )
		{
			if( weaponProjectileList[i] != null )
			{
				weaponProjectileList[i].FireMultiple(targetPos, shots);
			}
		}
	}

	protected float RotateTowardsDest(float t)
	{
		float deltaAng;
		return RotateTowardsDest( t, out deltaAng );
	}

	// General purpose function to rotate towards an arbitrary destination position.
	// It returns a value indicating the distance to the destination in the x & z (only) plane. Ignoring height.
	public float RotateTowardsDest(float turnRate, Vector3 vDest, out float deltaAng)
	{
		float distance = 9999.0f;

		// Height is flattened to 0, so the returned distance lies in the horizontal plane only.
		Vector3 vecToDest = vDest - transform.position;
		vecToDest.y = 0.0f;
		distance = vecToDest.magnitude;

		// Using atan2 with x first gives a yaw where +z is 0° and +x is 90°, which matches Unity's
		// y rotation.
		float angToDest = Mathf.Atan2(vecToDest.x, vecToDest.z) * Mathf.Rad2Deg; // atan2(d.x, d.z) is the true direction using X to find specific unit circle quadrant
		float currentAng = transform.rotation.eulerAngles.y;
		

		deltaAng = angToDest - currentAng;

		// The turn is wrapped to the shortest way. For example, a target at 45° seen from a
		// heading of 350° gives -305, which becomes 55.
		if( deltaAng > 180.0f ) deltaAng = deltaAng - 360.0f;
		else if( deltaAng < -180.0f ) deltaAng = deltaAng + 360.0f;
		
		// turnRate is the fraction of the remaining angle turned this call. It is capped at 1 so
		// the turn never overshoots; 0.5 on 55° turns 27.5°.
		if( turnRate > 1.0f ) turnRate = 1.0f;

		transform.Rotate(0.0f, deltaAng * turnRate, 0.0f);

		return distance;
	}

	//assumes destination was set by SetDestination via transform
	protected float RotateTowardsDest(float t, out float deltaAng)
	{
		// When there is no destination, it returns 9999 with no turn.
		float distance = 9999.0f;
		if (hasDestination)
		{
			return RotateTowardsDest(t, destination, out deltaAng);
		}

		deltaAng = 0.0f;
		return distance;
	}

	public void SetDestination(Transform t)
	{
		// Passing null clears the destination instead of keeping the old one.
		if (t)
		{
			destination = t.position;
			hasDestination = true;
			destRotation = t.rotation.eulerAngles;
		}
		else
		{
			hasDestination = false;
		}
	}

	protected void SetDestinationPosRot(Vector3 pos, Vector3 rot)
	{
		destination = pos;
		destRotation = rot;
		hasDestination = true;
	}

	protected void ClearDestination()
	{
		hasDestination = false;
	}

	protected void FaceDestination(float t, float offset = 0)
	{
		if (hasDestination)
		{
			if (t > 1.0f) t = 1.0f;
			
			// The target yaw is the destination's own heading minus offset, not the direction
			// toward the destination. The difference is wrapped to ±180 and scaled by t, with t
			// capped at 1.
			float deltaAng = destRotation.y - offset - transform.eulerAngles.y;
			
			if( deltaAng > 180.0f ) deltaAng = deltaAng - 360.0f;
			else if( deltaAng < -180.0f ) deltaAng = deltaAng + 360.0f;	
			
			transform.Rotate(0.0f, deltaAng * t, 0.0f);
		}
	}

	protected Vector3 Destination()
	{
		return destination;
	}

	public void InitWeaponAnimSet()
	{
		// Pushes the current animSet value to the animator's AnimSet float; it is called from
		// Start once the animator has been found.
		if(Anim!=null)
			Anim.SetFloat( animSetID, animSet );
	}


	public void CreateShadow( GameObject shadowObject )
	{
		// The foot bones are cached for use by subclasses; the object passed in is not used here.
		transformLeftFoot = Helper.FindInChildren( transform, "L_Foot" );
		transformRightFoot = Helper.FindInChildren( transform, "R_Foot" );
	}
	
	public void DestroyProps()
	{
		// Props are destroyed directly and not returned to the object pool.
		if (prop != null)
		{
			for(int i = 0; i < prop.Count; i++)
			{
				if (prop[i] != null)
				{
					Destroy(prop[i].gameObject);
				}
			}
		}
		prop.Clear();
	}

	// Carry on with an additional prop - used for stronghold stuff where some squadmembers need the sandbag attachement asap
	public void AddProp(Transform newProp)
	{
		// Props added here are removed later by DestroyProps.
		prop.Add(newProp);
	}

	public void SetCrownVisibility( bool visible )
	{
		if( crownInstance != null )
		{
			// This changes renderer visibility only; the crown objects stay active.
			Renderer[] renderers = crownInstance.gameObject.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in renderers)
			{
				r.enabled = visible;
			}
		}
	}

	public void DoMaintainCrowns(bool doPersonalCrown, bool doCartelCrown, int layer = -1, bool frontend = false)
	{
		// If we need to create / add crown(s)
		if (doPersonalCrown || doCartelCrown)
		{
			// Create new crown instance
			if( crownInstance == null )
			{
				// The menu-screen crown prefab is used when frontend is true.
				string crownPrefabName = frontend ? "Combined_Crown_MenuScreens" : "Combined_Crown";

				// A referenced prefab is preferred and wrapped in a new empty parent; otherwise
				// the enemy manager's crown prefab is used directly.
				if (MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab(crownPrefabName) != null)
				{
					GameObject crownObj = GameObject.Instantiate(MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab(crownPrefabName));
					crownInstance = new GameObject().transform;
					crownObj.transform.parent = crownInstance;
				}
				else if( MonoSingletonAuto<EnemyManager>.Instance.crownPrefab != null )
				{
					crownInstance = GameObject.Instantiate( MonoSingletonAuto<EnemyManager>.Instance.crownPrefab );
				}

				if( crownInstance != null )
				{
					// The crown parent sits at the head bone's origin with identity rotation.
					crownInstance.parent = GetHead().transform;
					crownInstance.localPosition = Vector3.zero;
					crownInstance.localRotation = Quaternion.identity;
					crownInstance.gameObject.SetActive( true );

					// Either child may be missing, in which case its visibility toggle below is
					// skipped.
					crownPersonal = Helper.FindInChildren( crownInstance, "Solo Crown" );
					crownCartel = Helper.FindInChildren( crownInstance, "Cartel Crown" );

					// A layer of -1 leaves the crown on the layers its prefab already has.
					if (layer != -1)
					{
						MoveToLayer(crownInstance, layer);
					}
				}
			}			
			
			// Each crown child is switched on or off to match its flag every call, including calls
			// that did not create the instance.
			if (crownPersonal != null)
			{
				crownPersonal.gameObject.SetActive(doPersonalCrown);
			}
			if (crownCartel != null)
			{
				crownCartel.gameObject.SetActive(doCartelCrown);
			}			
		}
		// if no crowns, if we have a reference to a crown remove it
		else if( crownInstance != null )
		{
			// When neither crown is wanted, the whole instance is destroyed and all three
			// references are cleared, so the next call builds a fresh one.
			DestroyObject( crownInstance.gameObject );
			crownInstance = null;
			crownPersonal = null;
			crownCartel = null;
		}
	}

	void MoveToLayer(Transform root, int layer)
	{
		// The layer is applied recursively to the root and every descendant.
		root.gameObject.layer = layer;
		foreach (Transform child in root)
		{
			MoveToLayer(child, layer);
		}
	}

}
