/*
 * Turns a fired projectile into a stationary target area and drives it with an optional
 * TimelineController. OnFire caches the weapon record and stops the projectile. It then places the
 * projectile at a random screen point, or on the player's screen row, and plays "Announce".
 * Timeline events reach OnFireEvent, which arms a countdown or two proximity radii and may spawn
 * volume damage, deploy a weapon, spawn hit effects or return the object to the pool. Each Update
 * advances the countdown and measures the active squad member's distance against the radii to jump
 * the timeline.
 */
using UnityEngine;
using ZALVATIA;

public class ProjectileTargetArea: Projectile, IPoolRecycleable {
	public enum AreaType {
		ScreenSpace,
		PlayerLine
	};
	public AreaType areaType;

	/// <summary>
	/// Cached in OnFire; OnFireEvent's DelayBulletLife mode reads its bulletLifetime, so that event
	/// must come after OnFire.
	/// </summary>
	WeaponDatabase.WeaponInstance weaponDB;

	void IPoolRecycleable.PoolObject_Warmup() {

	}
	
	public void PoolObject_Start () {
		base.PoolObject_Start ();
		
		// A negative value disables the countdown and both radii, so a pooled object reused for a
		// new shot starts with nothing armed until OnFireEvent sets it.
		waitDelay = -1f;
		proximityA = -1f;
		proximityB = -1f;
	}
	
	public void PoolObject_OnDestroy () {
		base.PoolObject_OnDestroy();
	}
	
	public override void OnFire(WeaponProjectile firedWeapon) {
		base.OnFire (firedWeapon);
		
		weaponDB = WeaponDBInstance;
		speed = 0f;

		// Update sets this again every frame, so the lifetime never runs down from a finite value
		// while the area exists.
		SetLifeTime(float.MaxValue);

		RepositionWithinGameplayArea(areaType == AreaType.PlayerLine);

		timeline = GetComponent<ZALVATIA.TimelineController>();
		if( timeline ) {
			timeline.PlayRange("Announce", true);
		}
	}
	ZALVATIA.TimelineController timeline;
	/// <summary>
	/// Countdown in seconds; only a positive value counts down, and postWaitJumpRange plays once,
	/// in the frame it drops below zero, because the next frame fails the positive check.
	/// </summary>
	float waitDelay = -1f;
	string postWaitJumpRange = "Explode";

	bool proximity2D=true;
	/// <summary>
	/// Trigger radii for the A and B ranges; zero or less turns that radius off.
	/// </summary>
	float proximityA = -1f;
	string proximityAJumpRange = "Explode";
	float proximityB = -1f;
	string proximityBJumpRange = "Explode";

	protected override void Update () {
		SetLifeTime(float.MaxValue);

		if (timeline) {
			UpdateWaitDelay ();

			UpdateProximityCheck ();
		}
	}

	#region Update Helpers
	void UpdateProximityCheck() {
		EnemyBaseController ebc = MonoSingletonAuto<SquadController>.Instance.GetActiveSquadMember ();
		if (ebc != null) {
			ProximityCheckPlayer (ebc.gameObject);
		}
	}

	void ProximityCheckPlayer(GameObject playerObj) {
		if (playerObj == null) {
			return;
		}

		// Comparing squared distances avoids a square root; with proximity2D the height difference
		// is ignored.
		float distanceSq = proximity2D ? Math.sqrMagnitudeXZ (playerObj.transform.position - transform.position) :
										 (playerObj.transform.position - transform.position).sqrMagnitude;

		// Radius A takes priority over B and is ignored while the timeline is in "Disarm". For
		// example, proximityA 3 with the player 2 units away gives 9 >= 4, so the jump happens.
		if ( proximityA > 0f && proximityA*proximityA >= distanceSq && timeline.ActiveRange != null) {
			string disarmRange = "Disarm";
			string disarmSkill = "disarmMine";
			if (timeline.ActiveRange.identifier == disarmRange) {
				return;
			}

			string jumpRange = proximityAJumpRange;
			string consumeSkill = null;
			// Disarm
			if( projectileType == WeaponDatabase.AmmoType.Mine && MonoSingletonAuto<SquadSkillManager>.Instance.IsSkillActive(disarmSkill) ) {
				// A mine with the disarmMine skill active jumps to "Disarm" instead, and the skill
				// is consumed only when the jump actually happens below.
				jumpRange = disarmRange;
				consumeSkill = disarmSkill;
			}

			if (timeline.ActiveRange.identifier != jumpRange) {
				timeline.PlayRange(jumpRange, false);
				if (consumeSkill != null) {
					MonoSingletonAuto<SquadSkillManager>.Instance.ConsumeSkill(consumeSkill);
				}
			}
		}
		
		// Radius B does not interrupt the A range, "Disarm" or itself. With proximityA 3,
		// proximityB 8 and the player 5 units away, 25 exceeds 9 but not 64, so only B plays.
		if ( proximityB > 0f && proximityB*proximityB >= distanceSq && timeline.ActiveRange != null) {
			if (timeline.ActiveRange.identifier != proximityAJumpRange && 
			    timeline.ActiveRange.identifier != "Disarm" &&
			    timeline.ActiveRange.identifier != proximityBJumpRange) {
				timeline.PlayRange(proximityBJumpRange, false);
			}
		}
	}

	void UpdateWaitDelay() {
		if (waitDelay > 0) {
			waitDelay -= Time.deltaTime;
			if(waitDelay < 0) {
				timeline.PlayRange(postWaitJumpRange, false);
			}
		}
	}
	#endregion

	#region Game Logic
	void RepositionWithinGameplayArea(bool onLine = false) {
		float normalizedDist = 0.025f;

		// X spans the screen width less a small margin; Y covers the lower half, as Unity's screen
		// y starts at the bottom.
		float XRange = Random.Range(0f + normalizedDist, Screen.width - normalizedDist);
		float YRange = Random.Range(0f + normalizedDist, Screen.height/2);

		Camera cam = CameraManager.GetMainCamera ();
		if (cam == null) {
			return;
		}

		if (onLine && AIBrainManager.mainPlayer != null) {
			YRange = cam.WorldToScreenPoint(AIBrainManager.mainPlayer.transform.position).y;
		}


		Vector3 orgPos = transform.position;
		Vector3 pos = new Vector3 (XRange, YRange, 0f);
		Ray ray = cam.ScreenPointToRay (pos);

		BuildingController bc = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding (false);
		if (bc != null) {
			Plane targetPlane = new Plane(Vector3.up, bc.transform.position);
			float enter;
			// The ray meets a horizontal plane through the active building; with no building, or a
			// ray that misses the plane, the position stays unchanged.
			if(targetPlane.Raycast(ray, out enter)) {
				transform.position =ray.GetPoint(enter);
				transform.rotation = Quaternion.identity;
				// Flattening the old position to the new height keeps LookAt a pure yaw; the 180
				// degree turn then faces the area away from where it was fired.
				orgPos.y = transform.position.y;
				transform.LookAt(orgPos);
				transform.Rotate (0f, 180f, 0f);

				Debug.DrawLine(orgPos, transform.position, Color.white);

				if (weaponDB != null) {
					float randomAngle = UnityEngine.Random.Range (-weaponDB.spread, weaponDB.spread);
				}			
				
			}
			
		}
	}
	#endregion
			
	void Start () {
	}
	
	void OnFireEvent(SendFireData cbData) {
		// Any earlier countdown is cancelled first, so only this event's mode can arm a new one.
		waitDelay = -1;

		switch (cbData.waitMode) {
		case SendFireData.WaitMode.RandomDelay:
			waitDelay = Random.Range(cbData.delayMin, cbData.delayMax);
			postWaitJumpRange = cbData.postWaitJumpRange;
			break;
		case SendFireData.WaitMode.DelayBulletLife:
			waitDelay = weaponDB.bulletLifetime;
			postWaitJumpRange = cbData.postWaitJumpRange;
			break;
		case SendFireData.WaitMode.Proximity:
			proximity2D = cbData.proximity2D;
			proximityA = cbData.proximityA;
			proximityAJumpRange = cbData.proximityAJumpRange;
			proximityB = cbData.proximityB;
			proximityBJumpRange = cbData.proximityBJumpRange;
			break;
		}

		// Spawn Prefab
		if (cbData.generateVolumeDamage) {
			GameObject obj = MonoSingleton<GameResourceHolder>.Instance.GetVolumeDamagePrefab("VolumeDamage");
			if (obj != null) {
				GameObject iobj = SceneManager.ObjectPools.Instantiate (obj, transform.position, Quaternion.identity, SceneManager.GetPartition(PartitionID.VFX), false);
				if (iobj != null) {
					VolumeDamage vd = iobj.GetComponent<VolumeDamage>();
					if(vd) {
						vd.Initialise(attackDamageHandler, WeaponDBInstance.splashRadius, WeaponDBInstance.splashLifetime, attackSource, WeaponDBInstance.friendlyID);
					}
				}
			}
		}

		if (cbData.deployWeapon != string.Empty) {
			WeaponDatabase.WeaponInstance wInst = WeaponDatabase.CreateWeaponInstance(cbData.deployWeapon);
			if(wInst != null) {
				GameObject gobj = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(wInst, ownerType, 0);
				if(gobj != null) {
					// The deployed weapon starts 1.5 units above the area and fires with this
					// projectile's damage handler.
					gobj.transform.position = transform.position + Vector3.up * 1.5f;
					GameObject gparent = SceneManager.GetPartition(PartitionID.Enemy);
					if(gparent != null) {
						gobj.transform.parent = gparent.transform;
					}
					else {
						gobj.transform.parent = transform;
					}
					WeaponProjectile wp = gobj.GetComponent<WeaponProjectile>();
					if (wp != null) {
						wp.attackDamageHandler = attackDamageHandler;
						wp.InitialiseBulletPatternFromWeaponDB();
						wp.EnableBulletPatternFiring (true);
					}
				}
			}
		}

		if (cbData.killme) {
			SceneManager.ObjectPools.Destroy(gameObject);
		}

		if (cbData.generateHitFX) {
			GameObject hitObj = SceneManager.ObjectPools.Instantiate (hitEffectEnvironment, transform.position, transform.rotation);

			if(hitObj) {
				SceneManager.AddToPartition (hitObj.transform, PartitionID.VFX);
			}
		}
	}
}
