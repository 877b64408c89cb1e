/*
 * Drives a thrown or launched weapon that lives in an object pool. Start or PoolObject_Start
 * resets its state, and the next FixedUpdate turns the object's facing and the target given to
 * SetThrownTargetPos into a ballistic throwVelocity, then shows the renderers. Each later
 * FixedUpdate runs the detonation checks in a fixed order, adds gravity to throwVelocity by hand
 * and writes it to the Rigidbody. OnCollisionEnter and Hit only record contact or damage taken.
 * Explode spawns the hit effect and a VolumeDamage, and returns the object to the pool unless a
 * Projectile component is attached.
 */
using UnityEngine;
using ZALVATIA;

[RequireComponent(typeof(Rigidbody))]
public sealed class WeaponThrown : Weapon, IPauseable, IPoolRecycleable
{
	public GameObject hitEffectExplosion;
  public GameObject hitExplosiveSplash;

	// Only ADDITIVE damage to health (constructive only damage), hitting damage does
	//  not change weaponHealth
	public float damage = 100;
	public bool willHitPlayer = true;
	public bool willHitEnemies = true;
	public bool willHitEnvironment = true;

	public enum FacingType
	{
		none,
		spin,
		facemovedir,
	};

	public enum ThrownWeaponType
	{
		ExplodeOnContact,
		Timed,			// Counts down a timer, explodes at 0
		ProximityOnly,
		ProximityAndTimed,
		Projectile,
	};


	/// <summary>
	/// lifetime is the configured fuse; life is the countdown that ResetRigidBody refills from it
	/// and UpdateTimer drains.
	/// </summary>
	public float lifetime = 2f;
	public float life = 2;
	public float throwspeed = 5f;
	/// <summary>
	/// proximityStartUpLifetime is the arming delay after the first contact; proximityStartUpTimer
	/// counts it down and is refilled on each reset.
	/// </summary>
	public float proximityStartUpLifetime = 1;
	public float proximityStartUpTimer = 1;
    public float mapFallOutFailsafe = -20.0f;
	public ThrownWeaponType thrownWeaponType = ThrownWeaponType.Timed;
	public PartitionID partitionGroup = PartitionID.Enemy;
	public float proximityDistance = 2;
	public float blinkDelay = 0.25f;
	public bool canBeShot;
	public float weaponHealth;
	public string audioFirstHitFloor = string.Empty;
	public string audioOnThrow = string.Empty;
	public string audioFlight = string.Empty;
	public float damageInflicted = 0;
	/// <summary>
	/// When above zero, the first launch scatters the target sideways and along the throw, so
	/// several throws in one volley land apart.
	/// </summary>
	public int blastIndex = 0;
	public Vector3 spinVector = new Vector3(60,0,0);
	public Vector3 localGravity = Vector3.zero;

	/// <summary>
	/// Set by CalculateLaunchSpeed, then lowered by gravity and copied into the Rigidbody on every
	/// physics step.
	/// </summary>
	private Vector3 throwVelocity = Vector3.zero;
	private Vector3 startPosition = Vector3.zero;
	private Vector3 targetPosition = Vector3.zero;
	private bool hasCollided = false;
	public bool hasExploded = false;
	private GameObject collideObject = null;
	public GameObject highlightObject;
	public float blinkTimer = 0;
	private Rigidbody objRigidBody = null;
	/// <summary>
	/// False means the launch velocity has not been computed yet; FixedUpdate computes it once and
	/// MakeVisisble sets this true.
	/// </summary>
	private bool isVisible = false;
	private Vector3 previousMove = Vector3.zero;
	private Projectile projectile = null;
	public WeaponProjectile ownerWeapon = null;
	public FacingType facingType = FacingType.none;
	private TargetMarker.TargetType targetType;
    private int enableCollisionFrameCount = 0;
    public bool useLocalGravity = false;
	

	/////////////////////////////////////////////
    void IPoolRecycleable.PoolObject_Warmup()
    {
    }

	/////////////////////////////////////////////
	public void OnPause(bool doPause)
	{
	}

  /////////////////////////////////////////////
  protected override void Start()
  {
    // Clears velocities, collision state, damage taken and the fuse and arming timers before each
    // use, including reuse from the pool.
    ResetRigidBody(true);

    isVisible = false;
    if (this.canBeShot)
    {
        // The marker is added only when none exists, so rerunning Start on a pooled object does
        // not stack markers; PoolObject_OnDestroy removes it.
        if (this.gameObject.GetComponent<TargetMarker>() == null)
        {
            var marker = this.gameObject.AddComponent<TargetMarker>();
            if(marker)
            {
                marker.targetType = TargetMarker.TargetType.Projectile;
                marker.targetName = "Owner Thrown " + this.name;
                marker.SetPositioningByRigidBodyCentre();
            }
        }

    }
    projectile = GetComponent<Projectile>();
    if (projectile)
    {
      // Stops the Projectile from moving the object itself; this component sets the velocity each
      // step.
      projectile.speed = 0;
      projectile.externalMovementCalc = true;
    }
  }

	/////////////////////////////////////////////
	private void MakeVisisble()
	{
		// Iterates the direct children only, so renderers nested deeper stay as they are.
		foreach (Transform trans in transform) 
		{
			if(trans.gameObject)
			{
				if(trans.gameObject.GetComponent<Renderer>())
				{
					trans.gameObject.GetComponent<Renderer>().enabled = true;
				}
			}
		}
		if(highlightObject)
		{
			// The highlight stays hidden until UpdateBlink switches it on after a proximity weapon
			// arms.
			highlightObject.GetComponent<Renderer>().enabled = false;
		}
		isVisible = true;
	}

	/////////////////////////////////////////////
	private void ResetRigidBody(bool activate)
	{
		// The body ends kinematic with collision detection off whatever activate is; FixedUpdate
		// turns kinematic off again, and collisions come back after five steps.
		if(objRigidBody != null)
		{
			bool isKinematic = objRigidBody.isKinematic;
			objRigidBody.isKinematic = false;
			objRigidBody.velocity = Vector3.zero;
			objRigidBody.angularVelocity = Vector3.zero;
			objRigidBody.detectCollisions = false;
			objRigidBody.isKinematic = isKinematic;
			if (!activate)
			{
				objRigidBody.isKinematic = true;
			}
			else
			{
				objRigidBody.isKinematic = false;
			}
			objRigidBody.isKinematic = true;
		}
		hasCollided = false;
		collideObject = null;
		hasExploded = false;
		damageInflicted = 0;
		
		// Enemy throws have their fuse capped: with lifetime 6 an enemy grenade gets life 4, while
		// a player grenade gets 6.
		if (ownerType == OwnerType.Enemy)
			life = Mathf.Min(lifetime, 4.0f);
		else
			life = lifetime;

		proximityStartUpTimer = proximityStartUpLifetime;
		blinkTimer = 0;
		enableCollisionFrameCount = 0;
	}

	/////////////////////////////////////////////
	protected override void Awake()
	{
		objRigidBody = gameObject.GetComponent<Rigidbody>();
		targetType = TargetMarker.TargetType.NONE;
		// The three hit flags are combined into one flag set, for example player plus environment
		// when willHitEnemies is false.
		targetType |= willHitPlayer ? TargetMarker.TargetType.PLAYER : TargetMarker.TargetType.NONE;
		targetType |= willHitEnemies ? TargetMarker.TargetType.ENEMY_ALL : TargetMarker.TargetType.NONE;
		targetType |= willHitEnvironment ? TargetMarker.TargetType.ENVIRONMENT : TargetMarker.TargetType.NONE;
	}

	/////////////////////////////////////////////
	public void Hit(HitInfo hitinfo)
	{
		// Damage from its own attack source is ignored, so the thrower's own shots cannot set it
		// off.
		if(hitinfo.attackSource == attackSource)
		{
			return;
		}
		damageInflicted += hitinfo.GetHitDamage();
		// With weaponHealth 50, two hits of 30 make 60 and explode on the second; with
		// weaponHealth 0 the first hit from another source explodes it.
		if(damageInflicted >= weaponHealth)
		{
			Explode("Shot");
		}
	}

	/////////////////////////////////////////////
	public void PoolObject_Start()
	{
		// isVisible is cleared so the next FixedUpdate computes a new launch from the current
		// target.
		Start();
		isVisible = false;
	}

	/////////////////////////////////////////////
	public void PoolObject_OnDestroy()
	{
		// Deactivates the body and removes the marker that Start added when canBeShot is set.
		ResetRigidBody(false);
		if (this.canBeShot)
		{
			Destroy( this.gameObject.GetComponent<TargetMarker>() );
		}
	}
	
	/////////////////////////////////////////////
	protected int shotnum = 0;
	private void FixedUpdate()
	{
      enableCollisionFrameCount++;

      // The |= latches detection on until the next reset; before the fifth step, or while the body
      // is not falling faster than 0.1, it stays off.
      if (enableCollisionFrameCount >= 5)
          objRigidBody.detectCollisions |= objRigidBody.velocity.y < -0.1f;  // Hack to prevent grenades from making sudden movements when enabling collisions

		if (isVisible == false)
		{
			if(objRigidBody)
			{
				startPosition = transform.position;
				Vector3 tp = targetPosition;

				// Gives the facing's angle from the vertical in radians: a level forward gives
				// Atan2(1, 0), about 1.571, and a forward 45 degrees up gives about 0.785.
				float angle = Mathf.Atan2(Mathf.Sqrt(transform.forward.x*transform.forward.x + transform.forward.z*transform.forward.z), Mathf.Abs(transform.forward.y));

				if(blastIndex>0)
				{
					angle = Random.Range(44.9f, 45.1f);

					Vector3 direction = targetPosition - transform.position;
					direction.Normalize();
					// This vector is horizontal and at right angles to the throw direction, so
					// scaling it moves the target to the side.
					Vector3 up = Vector3.Cross(direction, Vector3.up).normalized;

					up *= blastIndex * Random.Range(0.25f, 1.0f);
					// Even indices move left and odd ones right: index 2 moves 0.5 to 2 units one
					// way, index 3 moves 0.75 to 3 units the other way, and each then shifts up to
					// 0.5 along the throw.
					if (blastIndex % 2 == 0)
					{
						tp += up;
					}
					else
					{
						tp -= up;
					}
					tp += (direction*Random.Range(-0.5f, 0.5f));
				}

				objRigidBody.isKinematic = false;
				ResetRigidBody(true);

				// The same gravity is added to throwVelocity below, so the computed arc and the
				// flown arc agree.
				if (useLocalGravity)
					CalculateLaunchSpeed(angle, localGravity.y, startPosition, tp);
				else
					CalculateLaunchSpeed(angle, Physics.gravity.y, startPosition, tp);
				if (attackDamageHandler != null)
				{
					attackDamageHandler.UpdateConditions(shotnum++);
				}
			}
			// Runs this launch block once per spawn, because it sets isVisible true.
			MakeVisisble();
		}

		// Each check can call Explode, which may return the object to the pool; once the object
		// has exploded, the later checks are skipped this frame.
		if (!hasExploded) UpdateCoverPointSelect();
		if (!hasExploded) UpdateTimer();
		if (!hasExploded) UpdateExplodeOnContact();
		if (!hasExploded) UpdateProximity();
        // Runs even after an explosion, so a weapon below the map is always pooled.
        UpdateMapFallOutFailsafe();


      // Velocity is rewritten every step from throwVelocity, so physics collisions do not change
      // the flight path; only gravity alters it.
      objRigidBody.isKinematic = false;

      if (useLocalGravity)
      {
          // Unity's gravity is turned off and applied by hand; inside FixedUpdate, Time.deltaTime
          // returns the fixed step.
          throwVelocity.y += localGravity.y * Time.deltaTime;
          objRigidBody.useGravity = false;
      }
      else
      {
          throwVelocity.y += Physics.gravity.y * Time.deltaTime;
          objRigidBody.useGravity = false;
      }

		objRigidBody.velocity = Vector3.zero;
		objRigidBody.velocity = throwVelocity;

		if (facingType == FacingType.spin)
		{
			// Torque is added on every step until the first contact, so the spin builds up during
			// flight.
			if (objRigidBody && !hasCollided)
			{
				objRigidBody.AddRelativeTorque(spinVector);
			}
		}
		else if (facingType == FacingType.facemovedir)
		{
			transform.LookAt( transform.position + throwVelocity);
		}
	
		if(projectile)
		{
			projectile.speed = 0;
		}
	}

	/////////////////////////////////////////////
	void FixedUpdate2()
	{
	}

	/////////////////////////////////////////////
	private bool UpdateCoverPointSelect()
	{
		// Any cover point selection in progress sets off every thrown weapon still in the air or
		// on the ground.
		if (MonoSingletonAuto<CoverPointManager>.Instance.SelectingNextCoverPoint() )
		{
			Explode("NextCover");
			return true;
		}
		return false;
	}

	/////////////////////////////////////////////
	private bool UpdateTimer()
	{
		// Only Timed and ProximityAndTimed weapons count down; ExplodeOnContact, ProximityOnly and
		// Projectile ignore life.
		if ( (thrownWeaponType == ThrownWeaponType.Timed) || (thrownWeaponType == ThrownWeaponType.ProximityAndTimed) )
		{
			life -= Time.deltaTime;
			if(life <= 0)
			{
				Explode("timer");
				return true;
			}
		}
		return false;
	}

	/////////////////////////////////////////////
	private void UpdateBlink()
	{
		if (highlightObject)
		{
			blinkTimer += Time.deltaTime;
			if (blinkTimer > blinkDelay)
			{
				// With blinkDelay 0.25 the timer runs from 0 to 0.25 with the highlight on, wraps
				// to -0.25, then runs to 0 with it off, for a 0.5 second cycle.
				blinkTimer = -blinkDelay;
			}
			highlightObject.GetComponent<Renderer>().enabled = blinkTimer > 0;
		}
	}

	/////////////////////////////////////////////
	private bool UpdateProximity()
	{
		if ( (thrownWeaponType == ThrownWeaponType.ProximityOnly) || (thrownWeaponType == ThrownWeaponType.ProximityAndTimed) )
		{
			// Proximity weapons only start arming after their first accepted contact.
			if(hasCollided == false)
			{
				return false;
			}

			if(proximityStartUpTimer > 0)
			{
				proximityStartUpTimer -= Time.deltaTime;
				if(proximityStartUpTimer <= 0)
				{
					// Posted once, on the step the timer crosses zero; that step returns without
					// checking distance.
					Fabric.EventManager.Instance.PostEvent("Weapons/HandGrenade_ProximityMineArmed", gameObject);
				}
				return false;
			}
			UpdateBlink();
			// Squared distances avoid a square root: a proximityDistance of 2 compares against 4.
			float prox2 = proximityDistance * proximityDistance;
			Vector3 pos = transform.position;
			var partition = SceneManager.GetPartition(partitionGroup);
			// Any direct child of the partition within range sets it off, and the first one found
			// ends the search.
			foreach(Transform t in partition.transform)
			{
				if ((t.position - pos).sqrMagnitude <= prox2)
				{
					Explode("proximity");
					return true;
				}
			}
		}
		return false;
	}

	/////////////////////////////////////////////
	private bool UpdateExplodeOnContact()
	{
		// ExplodeOnContact and Projectile weapons explode on the first physics step after an
		// accepted contact.
		if ( (thrownWeaponType == ThrownWeaponType.ExplodeOnContact) || (thrownWeaponType == ThrownWeaponType.Projectile) )
		{
			if(hasCollided == true)
			{
				Explode("contact");
				return true;
			}
		}
		return false;
	}

    /////////////////////////////////////////////
    // Failsafe to check if there's some errant grenades that have fallen out of the map
    // (usually due to projectiles getting our of hand after colliding with certain objects)
    bool UpdateMapFallOutFailsafe()
    {
      // Pools the object straight away, with no effect or damage volume.
      if(objRigidBody.position.y < -10)
      {
        SceneManager.ObjectPools.Destroy(this.gameObject);
        return true;
      }
      return false;
    }

	/////////////////////////////////////////////
	private int GetCollisionLayers()
	{
		// Owners other than enemy and player use int.MaxValue, which accepts layers 0 to 30.
		int mask = int.MaxValue;
		switch (ownerType)
		{
			case OwnerType.Enemy:
              mask = 2122300927;
				break;
			case OwnerType.PlayerHuman:
			case OwnerType.PlayerAI:
              mask = 2113912575;
				break;
      default:
				break;
		}
		return mask;
	}

	/////////////////////////////////////////////
	private void OnCollisionEnter(Collision collision)
	{
		// This sound can play on every contact until one passes the filters below, because
		// hasCollided is set only at the end.
		if (hasCollided == false)
		{
			if (audioFirstHitFloor != string.Empty)
			{
				Fabric.EventManager.Instance.PostEvent(audioFirstHitFloor, gameObject);
			}
		}

		if (collision.gameObject != null && gameObject != null)
		{
			// Contacts with objects on the weapon's own layer are ignored entirely.
			if (collision.gameObject.layer == gameObject.layer)
			{
				return;
			}
		}

		int mask = GetCollisionLayers();

		if (collision.gameObject != null)
		{
			// Tests the layer's bit in the mask: layer 8 gives 1 << 8, which is 256.
			if (((1 << collision.gameObject.layer) & mask) != 0)
			{
				collideObject = collision.gameObject;
			}
			else
			{
				return;
			}
		}
		// A collision whose gameObject is null still counts as contact.
		hasCollided = true;
	}

	/////////////////////////////////////////////
	public void ForceExplode()
	{
		Explode("Forced");
	}

	/////////////////////////////////////////////
	private void Explode(string reason="Unknown")
	{
        GameObject explosionEffect = null;
		// The effect starts at the centre of mass, and its height snaps to the collided object's
		// height when there is one.
		Vector3 vfxPosition = objRigidBody.worldCenterOfMass;

		// Set first so the remaining checks in FixedUpdate skip this step.
		hasExploded = true;
		
		if(hitEffectExplosion)	// Hit Effect
		{
			if(collideObject)
			{
				vfxPosition.y = collideObject.transform.position.y;
			}
      explosionEffect = SceneManager.ObjectPools.Instantiate(hitEffectExplosion, vfxPosition, Quaternion.identity, null, false);
		
			// Falls back to the owning weapon's database entry, which supplies the splash radius,
			// lifetime and friendly ID.
			WeaponDatabase.WeaponInstance weaponInstance = WeaponDBInstance;
			if (weaponInstance == null)
			{
				weaponInstance = ownerWeapon.WeaponDBInstance;
			}

			// The damage volume is only spawned when the hit effect was spawned and a database
			// entry was found.
			if (explosionEffect && weaponInstance != null)
			{
				SceneManager.AddToPartition(explosionEffect.transform, PartitionID.VFX);

				var volumeDamagePrefab = MonoSingleton<GameResourceHolder>.Instance.GetVolumeDamagePrefab("VolumeDamage");
				if (volumeDamagePrefab != null)
				{
					var damageVolume = SceneManager.ObjectPools.Instantiate(volumeDamagePrefab, vfxPosition, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX), false);
					if (damageVolume != null)
					{
						var volume = damageVolume.GetComponent<VolumeDamage>();

						// if it's a projectile, the damage is in the Projectile
						if (volume)
						{
							volume.Initialise(
								projectile != null ? projectile.attackDamageHandler : attackDamageHandler,
								weaponInstance.splashRadius,
								weaponInstance.splashLifetime,
								attackSource,
								weaponInstance.friendlyID);
						}
					}
				}
			}
		}

		// With a Projectile component attached, the object is not returned to the pool here.
		if (projectile == null)
		{
			SceneManager.ObjectPools.Destroy(this.gameObject);
		}

		if (audioFlight != string.Empty)
		{
			// The name is cleared after stopping, so this stop event is posted at most once.
			Fabric.EventManager.Instance.PostEvent(audioFlight, Fabric.EventAction.StopSound, gameObject);
			audioFlight = string.Empty;
		}
	}


	/////////////////////////////////////////////
	public void SetThrownTargetPos(Vector3 targetPos)
	{
		// Read by the next launch computation in FixedUpdate, so it has to be set before the first
		// physics step after a spawn.
		targetPosition = targetPos;
	}


	/////////////////////////////////////////////
	// @return bool true if solution was possible/a valid/etc
	// @param gravity is the magnitude of gravity we are fighting against, not
	//      it's direction(back aways this function got screwed up, and wrong number shoved in),
	//      So we do that now. fyi
	private bool CalculateLaunchSpeed(float launchAngle, float gravity,
		Vector3 launchPos, Vector3 targetPos)
	{
		// Solves for the launch speed v0, with launchAngle measured from the vertical, so that the
		// parabola under gravity passes through targetPos. Example: angle 0.785, gravity 9.81, a
		// target 10 units away at the same height gives denominatorTerm 7.07, v0 about 9.90, and
		// horizontal and vertical speeds near 7.0, landing after about 1.43 seconds.
		ResetRigidBody(true);
		startPosition = launchPos;

		float v2;
		var cosA = Mathf.Cos(launchAngle);
		var sinA = Mathf.Sin(launchAngle);

		// A launch angle with no horizontal part has no solution; returning false leaves
		// throwVelocity at its previous value.
		if (sinA <= 0)
		{
			return false;
		}

		// Only the size of gravity matters, so passing Physics.gravity.y (negative) works.
		gravity = Mathf.Abs(gravity);
		var diff = targetPos - launchPos;
		var diffY = diff.y;
		diff.y = 0;
		var dist = diff.magnitude;
		var denominatorTerm = -diffY * sinA + dist * cosA;
		// A target on or above the line of the launch direction cannot be reached, so the throw
		// fails.
		if (denominatorTerm <= 0)
		{
			return false;
		}

	    if (sinA < 0) Debug.Log("Crikey O'Reilly");
        // These steps come from setting drop = dist·cos/sin − g·dist²/(2·v0²·sin²) and solving for
        // v0; a target straight below gives dist 0 and a speed of zero, so it just falls.
        v2 = Mathf.Sqrt(2 * denominatorTerm);
		var v3 = Mathf.Sqrt(gravity) * dist * Mathf.Sqrt(1f / sinA);
		var v0 = Mathf.Abs(v3 / v2);
		var Vy = Mathf.Cos(launchAngle) * v0;
		var Vh = Mathf.Sin(launchAngle) * v0;
		// Only the horizontal direction is kept and scaled to the horizontal speed; the vertical
		// part is set on its own.
		var throwXZ = (targetPos - startPosition);
		throwXZ.y = 0;
		throwXZ.Normalize();
		throwXZ *= Vh;
		throwVelocity.Set(throwXZ.x, Vy, throwXZ.z);
		return true;
	}
}
