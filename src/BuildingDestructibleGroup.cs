/*
 * Turns hits on a building into damage and visible breakage. Initialise must run first. It gathers
 * the active child colliders and sends their hits to this group. It splits the owner building's
 * health evenly over the BuildingDestructible pieces, adds a target marker sized to the colliders'
 * bounds and builds the damage receiver. HitPercent then passes each hit to the owner building. It
 * also spends the same damage from a per-piece pool, and each time the pool runs out it switches
 * off the piece nearest the hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// One breakable piece. The group decides when it breaks, and deactivates it once its effect has
/// spawned.
/// </summary>
public class BuildingDestructible : MonoBehaviour
{
	public GameObject	destroyedEffect;
	public GameObject	destroyedObject;
	public bool			finalDestructible;
	public string		effectPositionName ="FX_Position";
	
	/// <summary>
	/// Spawns the effect at the child named effectPositionName, or at this piece's pose if that
	/// child is not found, and spawns the wreck at this piece's pose. Both go under this piece's
	/// parent, so they stay visible after the piece is deactivated. With no effect prefab it spawns
	/// nothing and returns false.
	/// </summary>
	public bool CreateDestroyedEffect(HitInfo hitInfo)
	{
		if (destroyedEffect == null)
			return false;

		GameObject  fxPositionObj   = Helper.FindInChildren(this.gameObject, effectPositionName);
		Vector3		effectPos		= fxPositionObj != null ? fxPositionObj.transform.position : this.transform.position;
		Quaternion	effectRot		= fxPositionObj != null ? fxPositionObj.transform.rotation : this.transform.rotation;

		Vector3		destructPos		= this.transform.position;
		Quaternion	destructRot		= this.transform.rotation;

		// Create Destroyed effect
		{
			GameObject gameObj = GameObject.Instantiate(destroyedEffect, effectPos, effectRot);
			gameObj.transform.parent = this.gameObject.transform.parent;
		}

		if (destroyedObject != null)
		{
			GameObject gameObj = GameObject.Instantiate(destroyedObject, destructPos, destructRot);
			gameObj.transform.parent = this.gameObject.transform.parent;
		}

		return true;
	}
	
}

/***
 * 
 *   Building Destructible Group:
 *     Parent object holding a group of colliders (raycast only) that define a hierarchy of building pieces that can be blown off
 *     Has it's own health value and can record damage being applied, and then cause the singular destructible pieces
 *     to be blown off (based on hitinfo and population).
 */
public class BuildingDestructibleGroup : MonoBehaviour
{
	public BuildingController	ownerBuilding;				// Hacky -- dependent on prefab handling

	List<BuildingDestructible>	destructibles;
	/// <summary>
	/// Health each piece is worth. destructibleHealth counts down from it and is refilled by this
	/// amount whenever a piece is removed.
	/// </summary>
	float						destructibleInitialHealth;
	float						destructibleHealth;
    private float markerRadius;

	private bool				invulnerable;


	//---------------------------
	private string[] hitFXKeys = new string[]
	{
		"SmallHit", 
		"SmallHit", 
		"SmallHit", 
		"SmallHit", 
		"SmallHit", 
		"SmallHit", 
		"SmallHit", 
		"SmallHitExplosion",
	};

	//----------------
	// Damage Receiver
	private DamageReceiver receiverDamageHandler;
    public float MarkerRadius
    {
        get { return this.markerRadius; }
    }

	public bool Invulnerable
	{
		get { return invulnerable; }
		set { invulnerable = value; }
	}

	public DamageReceiver ReceiverDamageHandler
	{
		get { return receiverDamageHandler; }
	}

	//-------------------------------------------------------------
	// Up to this script to initialise at some point
	public void Initialise()
	{
        // Default for when no active collider is found; otherwise the bounds radius below replaces
        // it.
        this.markerRadius = 4f;
		//----
		destructibles = new List<BuildingDestructible>(16);

		Bounds bounds = new Bounds();
		// Despite its name, first turns true once any bounds are recorded. The first collider
		// replaces the default Bounds, so the world origin is not pulled into the total.
		bool first = false;

		// Collect radial extent of total destructibles
		//
		Collider[] colliders = GetComponentsInChildren<Collider>(true);
		// Colliders are gathered including inactive ones. Each is kept only if it and every
		// ancestor below this object are active.
		foreach (Collider collider in colliders)
		{
			Transform parentTransform = collider.transform;
			bool	ParentObjectsActive = parentTransform.gameObject.activeSelf;
			while(parentTransform != null && parentTransform != this.transform)
			{
				if (parentTransform.gameObject.activeSelf == false)
				{
					ParentObjectsActive = false;
					break;
				}
				parentTransform = parentTransform.parent;
			}
			// if all parents weren't active, ignore this collider
			if (!ParentObjectsActive)
				continue;

			// Child colliders get a redirector aimed at this group so their hits arrive here.
			if (collider.gameObject != this.gameObject)
			{
				HitInfoRedirector hitInfoRedirector = Helper.GetOrAddComponent<HitInfoRedirector>(collider.gameObject);
				if (hitInfoRedirector != null)
					hitInfoRedirector.target = this.gameObject;
			}
			BuildingDestructible destructible = collider.GetComponent<BuildingDestructible>();
			if (destructible != null)
				destructibles.Add(destructible);

			// Bounds
			if (first)
			{
				bounds.Encapsulate(collider.bounds);
			}
			else
			{
				bounds = collider.bounds;
			}
			first = true;
		}

		// Destructible health per entry
		//
		float buildingHealth = 0f;
		if (ownerBuilding)
		{
			buildingHealth = ownerBuilding.GetCurrentHealth();
		}

		// Example: building health 800 with 4 pieces gives 200 per piece. With no pieces both
		// values stay 0 and HitPercent skips piece removal.
		if (destructibles.Count > 0)
		{
			destructibleInitialHealth = buildingHealth / destructibles.Count;
			destructibleHealth = destructibleInitialHealth;
		}
		else
		{
			destructibleInitialHealth = 0f;
			destructibleHealth = 0f;
		}

		// Make a known target point 
		if (first)
		{
			// calculate offset from target box center to transform center
			Vector3 offset = (bounds.center - this.transform.position);

			// Half-diagonal of the combined bounds; extents (3, 4, 0) give 5.
			markerRadius = bounds.extents.magnitude;
			
            TargetMarker marker = TargetMarker.AddTargetMarker(this, markerRadius);

			if (marker)
			{
				marker.targetName = "OwnerX_" + base.name;
				marker.targetType = TargetMarker.TargetType.Environment;
				// Puts the marker's target point at the bounds centre rather than at this object's
				// pivot.
				marker.vTMOffset = offset;		
				marker.buildingOwner = ownerBuilding;
			}
		}

		//-----------
		// Damage receivers

		BuildingCardDefinition cardInstance = ownerBuilding.GetBuildingCardDefinition();
		BuildingCardDefinition cardBase = CardDefinitionManager.Instance.CardDefinition<BuildingCardDefinition>(cardInstance.baseID);
		
		// Each field falls back to the base card's value when the instance's value is empty.
		// Enum.Parse throws if the element isn't a DamageElement name.
		DamageHandlerBase.DamageElement damageElement = (DamageHandlerBase.DamageElement)Enum.Parse(typeof(DamageHandlerBase.DamageElement), String.IsNullOrEmpty(cardInstance.element) ? cardBase.element : cardInstance.element);
		String buildingType    = String.IsNullOrEmpty(cardInstance.buildingType) ? cardBase.buildingType : cardInstance.buildingType;
		String buildingSubType = String.IsNullOrEmpty(cardInstance.buildingSubType) ? cardBase.buildingSubType : cardInstance.buildingSubType;
		
		// Type "Tower" and subtype "Gun" give "building_ON tower_ON gun_ON".
		receiverDamageHandler = new DamageReceiver();
		receiverDamageHandler.ParseReceiver(
			damageElement,
			"building_ON " + buildingType.ToLower() + "_ON " + buildingSubType.ToLower() + "_ON"
			);
	}
	
	/// <summary>
	/// Hit effects spawn before the invulnerable and level-exit checks, so they appear even when no
	/// damage is dealt.
	/// </summary>
	public void HitPercent(HitInfo hitInfo, float percentToApply)
	{
		SpawnBuildingHitFX(hitInfo.hitPoint);

		if (invulnerable)
			return;

		if (MonoSingleton<LevelController>.Instance.LevelExiting())
			return;

		// Writes the group's receiver into the caller's HitInfo. With an attack handler, the
		// damage becomes its result scaled by percentToApply, so 50 at 40 percent gives 20.
		// Without one, the HitInfo keeps its existing damage.
		hitInfo.receiverDamageHandler = receiverDamageHandler;

		if (hitInfo.attackDamageHandler != null && hitInfo.receiverDamageHandler != null)
		{
			float baseDamage = hitInfo.attackDamageHandler.ApplyToReceiver(hitInfo.receiverDamageHandler);
			hitInfo.SetDamage(baseDamage * (percentToApply / 100f));
		}

		float damage = hitInfo.GetHitDamage();
		
		// Apply damage to the Building, in the case of collapse will get destroyed and explode out
		if (ownerBuilding)
		{
			ownerBuilding.TryApplyDamage(hitInfo, false, true);
		}

		if (destructibles.Count > 0)
		{
			destructibleHealth -= damage;

			int iteration = 0;
			// Each time the pool goes below zero it is refilled by one piece's health and one
			// piece is removed. Example: pool 200, piece health 200, damage 450 gives -250, then
			// -50, then 150, so two pieces go. With piece health 0 the pool never rises and only
			// the pass cap ends the loop.
			while (destructibleHealth < 0)
			{
				destructibleHealth += destructibleInitialHealth;
				
				// Find nearest destructible
				BuildingDestructible destructible							= FindNearestDestructibleToPosition(hitInfo.hitPoint);
				// A piece with no effect prefab stays active and can be picked again on the next
				// pass.
				if (destructible != null && destructible.CreateDestroyedEffect(hitInfo))
					destructible.gameObject.SetActive(false);

				// check for calamitous failure!
				iteration++;
				if (iteration > 100)
					break;

			}
		}
	}


	//-----------------------------------------------------------------------------------------------------------------
	public BuildingDestructible FindNearestDestructibleToPosition(Vector3 pos)
	{
		// First try to find a non-destructive destructible, and don't select the marked destructible
		BuildingDestructible	optimalDestructible	= null;
		float					optimalDist			= float.MaxValue;

		// Flagged pieces are skipped in the main search and tried only when no other active piece
		// remains. If several are flagged, the last one in the list is used.
		BuildingDestructible	finalDestructible	= null;

		for (int i = 0; i < destructibles.Count; i++)
		{
			if (destructibles[i].finalDestructible)
			{
				finalDestructible = destructibles[i];
				continue;
			}

			TestNearestDestructibleToPosition(pos, destructibles[i], ref optimalDestructible, ref optimalDist);
		}

		// If no destructible found, find the marked Master Destructible
		if (optimalDestructible == null)
		{
			TestNearestDestructibleToPosition(pos, finalDestructible, ref optimalDestructible, ref optimalDist);
		}

		return optimalDestructible;
	}

	//------------------------------------------------------
	void TestNearestDestructibleToPosition(Vector3 pos, BuildingDestructible destructible, ref BuildingDestructible nearestDestructible, ref float nearestDist2)
	{
		if (destructible == null)
			return;

		if (destructible.gameObject.activeSelf == false)
			return;
	
		Vector3		distancePos;
		Collider	collider		= destructible.gameObject.GetComponent<Collider>();
		if (collider != null)
			distancePos = collider.ClosestPointOnBounds(pos);
		else
			distancePos = destructible.transform.position;

		// Compares squared distances, so no root is taken. Null or inactive pieces are ignored,
		// and a point inside a collider's bounds gives distance zero.
		float		dist2			= (distancePos-pos).sqrMagnitude;
		if (dist2 < nearestDist2)
		{
			nearestDestructible = destructible;
			nearestDist2 = dist2;
		}
	}

	/// <summary>
	/// Without an owner building, health reads 0 and IsDestroyed reports true.
	/// </summary>
	public float CurrentHealth()
	{
		if (ownerBuilding)
		{
			return ownerBuilding.GetCurrentHealth();
		}
		return 0;
	}

	public bool IsDestroyed()
	{
		if (ownerBuilding)
		{
			return ownerBuilding.GetCurrentHealth() <= 0.0f;
		}
		return true;
	}

	//-------------------------------------------------------------
	void SpawnBuildingHitFX(Vector3 pos)
	{
		// Seven of the eight keys are SmallHit, so repetition weights the plain hit over the
		// explosion. A key with no prefab spawns nothing.
		string key = hitFXKeys.GetRandom();
		GameObject hitOneShot = MonoSingleton<GameResourceHolder>.Instance.GetBuildingHitPrefab(key);
		if(hitOneShot != null)
		{
			ZALVATIA.SceneManager.ObjectPools.Instantiate(hitOneShot, pos, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.VFX), false);
		}
	}

	//---------------------------------------------------
	void DisplayDamageHUD(HitInfo hitinfo)
	{
		// spawn the hud object
		bool bisPlayer = false;

		bisPlayer = hitinfo.AttackerIsPlayer();

		// Shown only for player attackers when a hit-text prefab is set.
		if(HUDManager_Crime.Instance.hudBuildingHitText && bisPlayer )
		{
			GameObject hudObject = ZALVATIA.SceneManager.ObjectPools.Instantiate(HUDManager_Crime.Instance.hudBuildingHitText, Vector3.zero, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.HUD), false);
			{
				if(hudObject)
				{
					HUD_3DHUDWorldPositioner worldPos = hudObject.GetComponent<HUD_3DHUDWorldPositioner>();
					if(worldPos)
					{
						worldPos.worldTargetPosition = hitinfo.hitPoint;
					}
					
					HUD_3DTextBase		hudtext = hudObject.GetComponent<HUD_3DTextBase>();
					if(hudtext)
					{
						hudtext.SetOverrideColoursFromAttackElement(hitinfo);
						
						if(hitinfo.attackDamageHandler != null)
						{
							if(	hitinfo.attackDamageHandler.hudDamageDisplayString == null ||
								hitinfo.attackDamageHandler.hudDamageDisplayString == string.Empty )
							{
								// Casting to int truncates 37.9 to "37". A non-empty display
								// string replaces the number, and no attack handler gives empty
								// text.
								hudtext.SetText( ((int)hitinfo.GetHitDamage()).ToString(), true);
							}
							else
							{
								hudtext.SetText( hitinfo.attackDamageHandler.hudDamageDisplayString, true);
							}
						}
						else
						{
							hudtext.SetText( string.Empty, true);
						}
					}
				}
			}
		}
	}
}
