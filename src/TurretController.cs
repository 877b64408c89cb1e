/*
 * Aims a turret by yawing one transform and pitching another toward a target point, easing each
 * rotation over a set time. Start finds the yaw, pitch and fire objects by name among the
 * children, collects ammo and weapon-tip transforms, and primes the aim along the pitch object's
 * current forward. Each LateUpdate removes last frame's attack-pattern adjustment, runs the facing
 * and pitch eases in the order aimOrder allows, and writes the rotations. It then reports
 * on-target state to the AttackPatternManager and applies the new adjustment that the manager
 * returns. SetNewTargetPosition and OnNewModeActivate restart both eases; shots, reloads and ammo
 * cycling are forwarded from outside.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurretController : MonoBehaviour {

    /// <summary>
    /// FacingAndPitch runs both eases every frame. FacingThenPitch holds pitch until facing is
    /// within tolerance, and PitchThenFacing holds facing until pitch is. Static still runs both
    /// eases but makes GetOnTarget report on target.
    /// </summary>
    public enum AimOrder { FacingAndPitch, FacingThenPitch, PitchThenFacing, FacingOnly, PitchOnly, Static };

    public string turretName = "A Turret";
    public TurretHitReact turretHitReact;
    public bool animationTurret = true;
    Animator anim;

    /// <summary>
    /// Hashed once per class so Animator lookups don't rehash strings each frame.
    /// </summary>
    public static int animState_Sleep = Animator.StringToHash("Base Layer.Sleep");
    public static int animState_Spawn = Animator.StringToHash("Base Layer.Spawn");
    public static int animVar_TriggerHit = Animator.StringToHash("TriggerHit");
    public static int animVar_TriggerSpawn = Animator.StringToHash("TriggerSpawn");
    public static int animVar_Firing = Animator.StringToHash("Firing");
    public static int animCurve_PitchInfluence = Animator.StringToHash("CurvePitchInfluence");
    public static int animCurve_FiringInfluence = Animator.StringToHash("CurveFiring");

    /// <summary>
    /// One minus the animator's pitch-influence curve: at 1 the computed pitch is applied fully,
    /// and at 0 the pitch object keeps its animated rotation.
    /// </summary>
    float pitchAnimInfluence = 1;
    float fireAnimInfluence = 0;

    public Transform yawObject;
    public string yawObjectName = "root";

    public Transform pitchObject;
    public string pitchObjectName = "head";

    /// <summary>
    /// Attack-pattern offsets. Each LateUpdate undoes last frame's values before aiming and
    /// multiplies the new ones on afterwards, so the eased aim never accumulates them.
    /// </summary>
    public Quaternion qFaceAdjust = Quaternion.identity;
    public Quaternion qPitchAdjust = Quaternion.identity;

    public float aimingAtAngleTolerance = 0.01f;
    /// <summary>
    /// Last measured facing error in degrees, written by the facing ease; -1 until that first runs.
    /// </summary>
    public float aimingAngleOffset = -1;
    public Transform firePointObject;
    public string firepointObjectName = "barrel";

    public string weaponTipName = "weapontip";
    public List<Transform> weaponTipList = new List<Transform>();

    public string ammoName = "ammo";
    public List<Transform> ammoObjects = new List<Transform>();
    /// <summary>
    /// -1 while no ammo objects are known; set to 0 as soon as one is added.
    /// </summary>
    int ammoObjectIndex = -1;

    /// <summary>
    /// Fire point position minus pitch pivot position, captured at Start; the pitch ease rotates it
    /// by the head's rotation to allow for a barrel that sits off the pivot.
    /// </summary>
    Vector3 firepointOffset = Vector3.zero;

    public Vector3 vTargetPosition = Vector3.zero;
    /// <summary>
    /// Added to vTargetPosition only when trackingTarget is null; reload attack patterns write it.
    /// </summary>
    public Vector3 vTargetOffset = Vector3.zero;

    public bool turrentControllerAlive = true;

    public Color debugColor = Color.yellow;

    public string fireObjectName = string.Empty;
    public ZALVATIA.TimelineController fireTimeline;
    public ZALVATIA.TimelineThread fireThread;
    Transform fireObject;
    [System.NonSerialized]
    public AttackPatternManager attackPatternManager;
    public AimOrder aimOrder = AimOrder.FacingThenPitch;

    public float turnTime = 2;
    /// <summary>
    /// Makes the first facing ease start from the yaw object's actual angle instead of 0.
    /// </summary>
    bool firstTurnUpdate = true;
    public float turnEasing = 2;
    Quaternion qFacing = Quaternion.identity;
    Quaternion qPitch = Quaternion.identity;
    public Transform trackingTarget;
    bool debugMe;
    /// <summary>
    /// Set in Start when no AIBrain is among the children; LateUpdate then does nothing.
    /// </summary>
    bool menuItem;
    int myInstanceID;
    public bool doDebug;
    BuildingController parentBuilding;
    bool bAimFacing = false;
    bool bAimPitch = false;
    /// <summary>
    /// Angle the current facing ease runs from; newTurnStartAngle tracks the latest eased angle, so
    /// a reset continues from where the turret points.
    /// </summary>
    float turnAngleStart;

    float newTurnStartAngle;
    float turnTimer;
    bool turnStarted = false;
    public float turnDelay = 0;
    /// <summary>
    /// Counts down from turnDelay after each reset; the facing ease waits until it reaches 0.
    /// </summary>
    float turnDelayTimer = 0;

    public float pitchTime = 2;
    public float pitchEasing = 2;

    float pitchAngleStart;
    float newPitchStartAngle;

    float pitchTimer;
    bool pitchStarted = false;
    public float pitchDelay = 0;
    float pitchDelayTimer = 0;

    public float shotDelayTime = 0.5f;
    float shotTimer;

    public string destroyedVFXPositionName = "FX_Position";
    public GameObject destroyedVFXPrefab;
    public GameObject destroyedRubblePrefab;
    
    void Start()
    {
        // Turrets with no AIBrain child are treated as display items and skip all per-frame work.
        menuItem = GetComponentInChildren<AIBrain>() == null;

        attackPatternManager = this.gameObject.GetComponent<AttackPatternManager>();

        turretHitReact = GetComponent<TurretHitReact>();
        anim = GetComponent<Animator>();

        // Only parts that are unassigned and have a name are searched for, and the loop stops once
        // none is still missing.
        bool getYawObj = yawObject == null && yawObjectName != string.Empty;
        bool getPitchObj = pitchObject == null && pitchObjectName != string.Empty;
        bool getFireObj = fireObject == null && fireObjectName != string.Empty;
        Transform[] gar = GetComponentsInChildren<Transform>(true);
        foreach (Transform t in gar)
        {
            if (!getYawObj && !getPitchObj && !getFireObj) break;

            // Child names are lowercased but the configured names are not, so a configured name
            // must be lowercase to match.
            string tname = t.name.ToLower();
            if (getYawObj && tname == yawObjectName)
            {
                yawObject = t;
                getYawObj = false;
            }
            if (getPitchObj && tname == pitchObjectName)
            {
                pitchObject = t;
                getPitchObj = false;
            }
            if (getFireObj && tname == fireObjectName)
            {
                fireObject = t;
                getFireObj = false;
                // With both a fire timeline and a thread set, the timeline moves to the fire
                // object's old parent and the fire object is reparented under the thread.
                if (fireThread && fireTimeline)
                {
                    fireTimeline.transform.parent = fireObject.parent;
                    fireObject.parent = fireThread.transform;
                }
            }
        }

        // Ammo objects are gathered before weapon tips, so ProcessWeaponTips uses tips as ammo
        // only when no ammo child was found.
        ProcessAmmoObjects();
        
        ProcessWeaponTips();

        ProcessColliders();

        // Taken after ProcessWeaponTips, which may have moved the fire point to the average of the
        // tips.
        if (firePointObject != null && pitchObject != null)
        {
            firepointOffset = firePointObject.position - pitchObject.position;
        }

        // Seeding newTurnStartAngle before the reset makes the first ease begin at the current
        // yaw.
        if (yawObject != null) { newTurnStartAngle = GetCurrentFacingAngle(); }

        ResetFacingParams();

        if (pitchObject != null)
        {
            // A point 100 units along the head's current forward keeps the turret on its present
            // heading while both eases restart.
            Vector3 vTargetPos = pitchObject.position + (pitchObject.forward * 100);

            SetNewTargetPosition(vTargetPos);
        }

        parentBuilding = GetComponentInParent<BuildingController>();
    }

    void ProcessAmmoObjects(bool editorCall = false)
    {
        // Ammo objects are collected only while the weapon tip list is empty; each child whose
        // lowercased name contains ammoName is added.
        bool updateWT = weaponTipList == null || weaponTipList.Count == 0;

        if (ammoName != string.Empty)
        {
            Transform[] gar = GetComponentsInChildren<Transform>(true);
            foreach (Transform t in gar)
            {
                string name = t.name.ToLower();

                if (updateWT && name.Contains(ammoName))
                {
                    ammoObjects.Add(t);
                    ammoObjectIndex = 0;
                }
            }
        }
    }

    public void ProcessWeaponTips(bool editorCall = false)
    {
        // Tips are added only to an empty list, so a repeat call finds a filled list and adds
        // nothing.
        bool updateWT = weaponTipList == null || weaponTipList.Count == 0;

        bool updateAO = ammoObjects.Count == 0;
        bool modList = false;
        bool modFire = false;

        Transform[] gar = GetComponentsInChildren<Transform>(true);
        foreach (Transform t in gar)
        {
            string name = t.name.ToLower();

            // The first child matching firepointObjectName becomes the fire point, but only if
            // none was assigned.
            if (name == firepointObjectName.ToLower() && firePointObject == null)
            {
                firePointObject = t;
                modFire = true;
            }

            if (updateWT && name.Contains(weaponTipName))
            {
                modList = true;

                weaponTipList.Add(t);

                if (updateAO)
                {
                    ammoObjects.Add(t);
                    ammoObjectIndex = 0;
                }
            }
        }

        // With tips and a fire point, the fire point moves to the mean tip position and faces the
        // mean tip direction; tips at x = -1 and x = 1, both facing +Z, put it at x = 0 facing +Z.
        float index = 0;
        Vector3 averagePos = Vector3.zero;
        Vector3 averageDir = Vector3.zero;
        if (weaponTipList != null && weaponTipList.Count > 0 && firePointObject != null)
        {
            foreach (Transform t in weaponTipList)
            {
                index++;
                averagePos += t.position;
                averageDir += t.forward;
            }
            firePointObject.position = (averagePos / index);
            firePointObject.forward = (averageDir / index);
        }
    }

    void ProcessColliders()
    {
        // Every child collider, inactive ones included, gets a HitInfoRedirector aimed at this
        // turret's game object, added if missing.
        Collider[] arrayColliders = GetComponentsInChildren<Collider>(true);
        foreach (Collider c in arrayColliders)
		{
            HitInfoRedirector hir = Helper.GetOrAddComponent<HitInfoRedirector>(c.gameObject);
			if (hir)
			{
				hir.target = this.gameObject;
			}

            Bounds bounds = c.bounds;
		}
    }

	public TurretHitReact GetTurretHitReact()
    {
        TurretHitReact thr = GetComponentInChildren<TurretHitReact>();
        return thr;
    }

    public WeaponSpinner GetWeaponSpinner()
    {
        WeaponSpinner ws = GetComponentInChildren<WeaponSpinner>();
        return ws;
    }
    
    /// <summary>
    /// With resetAiming false the target changes but the eases keep their timers and on-target
    /// flags.
    /// </summary>
    public void SetNewTargetPosition(Vector3 vNewTargetPosition, bool resetAiming = true)
	{
        vTargetPosition = vNewTargetPosition;

        if (resetAiming)
        {
            ResetPitchParams();
            ResetFacingParams();
        }
	}

    public void OnNewModeActivate()
    {
        ResetPitchParams();
        ResetFacingParams();
    }

    /// <summary>
    /// A point 100 units along the fire point's forward; firePointObject must be set.
    /// </summary>
    public Vector3 CurrentAimPos()
    {
        return (firePointObject.position + (firePointObject.forward * 100));
    }

    /// <summary>
    /// A tracking target wins over the stored position, and vTargetOffset is not added to it.
    /// </summary>
    public Vector3 TargetPosition()
    {
        if (trackingTarget != null)
        {
            return trackingTarget.position;
        }

        return vTargetPosition + vTargetOffset;
    }

	/// <summary>
	/// The integer is cast straight to AimOrder: 0 is FacingAndPitch, up to 5 for Static.
	/// </summary>
	public void SetAimMode(int iAimMode)
	{
		aimOrder = (AimOrder)iAimMode;
	}

    /// <summary>
    /// Sends one shot to the attack patterns each time shotDelayTime elapses; at the 0.5 default
    /// that is twice a second.
    /// </summary>
    void TestFire()
    {
        shotTimer += Time.deltaTime;
        if (shotTimer > shotDelayTime)
        {
            shotTimer = 0;
            if (attackPatternManager)
            {
                attackPatternManager.OnShotFired(1);
            }
        }
    }	

    /// <summary>
    /// Attack patterns hear of the shot before the timeline plays its fire range.
    /// </summary>
    public void OnShotFired(int numberShotsFired)
    {
        if (attackPatternManager)
        {
            attackPatternManager.OnShotFired(numberShotsFired);
        }
		if( fireTimeline != null )
		{
			fireTimeline.PlayRange("fire", true);
		}
	}

    public void OnReload()
    {
        if (attackPatternManager)
        {
            attackPatternManager.OnReload(this);
        }
    }

    /// <summary>
    /// Static and any value outside the enum count as on target.
    /// </summary>
    public bool GetOnTarget()
    {
        switch (aimOrder)
        {
            case (AimOrder.FacingAndPitch):
            case (AimOrder.FacingThenPitch):
            case (AimOrder.PitchThenFacing):
                return (bAimFacing && bAimPitch);
            case (AimOrder.FacingOnly):
                return bAimFacing;
            case (AimOrder.PitchOnly):
                return bAimPitch;
            case (AimOrder.Static):
                return true;
            default:
                return true;
        }
    }

    void UpdateCurveValues()
    {
        if (anim && anim.runtimeAnimatorController != null)
        {
            // The curve is inverted, so a curve value of 1 removes the computed pitch and 0
            // applies it fully.
            pitchAnimInfluence = 1 - anim.GetFloat(animCurve_PitchInfluence);
            fireAnimInfluence = anim.GetFloat(animCurve_FiringInfluence);
        }
    }

    void LateUpdate()
    {
        if (menuItem) return;

        DoDebugStuff();

        // Debug input above still runs for a turret that is no longer alive; only aiming stops.
        if (turrentControllerAlive == false) return;

        UpdateCurveValues();

        if (debugMe && firePointObject != null)
        {
            Debug.DrawLine(firePointObject.position, firePointObject.position + (firePointObject.forward * 100), Color.black);
        }
        
        if (animationTurret && attackPatternManager != null && attackPatternManager.enabled)
        {
            if (yawObject != null)
            {
                // Multiplying by the inverse of last frame's adjustment removes it before the new
                // aim is computed.
                yawObject.transform.rotation = yawObject.transform.rotation * Quaternion.Inverse(qFaceAdjust);
            }
            if (pitchObject != null)
            {
                pitchObject.transform.rotation = pitchObject.transform.rotation * Quaternion.Inverse(qPitchAdjust);
            }
        }

        // Non-animation turrets undo the adjustment here instead, so either way it is undone once
        // per frame while the manager is enabled.
        if (animationTurret)
        {
            if (!AnimationTurretIsActive()) return;
        }
        else if (attackPatternManager != null && attackPatternManager.enabled)
        {
            if (yawObject != null) yawObject.transform.rotation = yawObject.transform.rotation * Quaternion.Inverse(qFaceAdjust);
            if (pitchObject != null) pitchObject.transform.rotation = pitchObject.transform.rotation * Quaternion.Inverse(qPitchAdjust);
        }

        bool aimStep2Facing = true;
        // PitchThenFacing holds facing until pitch is on target, and PitchOnly never yaws.
        if (aimOrder == AimOrder.PitchThenFacing && !bAimPitch) aimStep2Facing = false;
        if (aimOrder == AimOrder.PitchOnly) aimStep2Facing = false;

        if (aimStep2Facing && yawObject != null)
        {
            // The ease runs only once the delay has counted down, so it starts on the frame after
            // the timer reaches 0 or below.
            if (turnDelayTimer <= 0)
            {
				bAimFacing = EasedRotationOverTime_Facing(aimingAtAngleTolerance);
			}
            if (turnDelayTimer > 0)
            {
                turnDelayTimer -= Time.deltaTime;
            }
		}

        bool aimStep2Pitch = true;
        // FacingThenPitch pitches only after facing is on target, and FacingOnly never pitches;
        // because facing ran first, a facing lock this frame lets pitch start in the same frame.
        if (aimOrder == AimOrder.FacingThenPitch && !bAimFacing) aimStep2Pitch = false;
        if (aimOrder == AimOrder.FacingOnly) aimStep2Pitch = false;

        if (aimStep2Pitch && pitchObject != null)
        {
            if (pitchDelayTimer <= 0)
            {
                bAimPitch = EasedRotationOverTime_Pitch(aimingAtAngleTolerance);
            }
            else
            {
                pitchDelayTimer -= Time.deltaTime;
            }
        }

        if (yawObject == pitchObject && pitchObject != null)
        {
            // When one transform both yaws and pitches, facing and the absolute eased pitch angle
            // are combined into one rotation, and all of it is blended by pitchAnimInfluence.
            Quaternion qSunTurretSum = qFacing * Quaternion.Euler(newPitchStartAngle, 0, 0);
            pitchObject.transform.rotation = Quaternion.Slerp(Quaternion.identity, qSunTurretSum, pitchAnimInfluence);
        }
        else
        {
            if (yawObject != null)
            {
                // Yaw is set absolutely, while pitch below is a step multiplied onto the head's
                // current rotation and scaled by the animation influence.
                yawObject.transform.rotation = qFacing;
            }
            if (pitchObject != null)
            {
                pitchObject.transform.rotation = pitchObject.transform.rotation * Quaternion.Slerp(Quaternion.identity, qPitch, pitchAnimInfluence);
            }
        }

        if (attackPatternManager != null)
        {
            // SetIsOnTarget receives the aim state for the current aimOrder.
            attackPatternManager.SetIsOnTarget(GetOnTarget());

            if (attackPatternManager.bOnTarget)
                attackPatternManager.bOnTarget = true;
        }

        if (debugMe)
        {
            if (pitchObject != null)
            {
                Debug.DrawLine(pitchObject.transform.position, pitchObject.transform.position + (pitchObject.transform.forward * 100), debugColor);
            }
            if (firePointObject != null)
            {
                Debug.DrawLine(firePointObject.position, firePointObject.position + (firePointObject.forward * 100), debugColor);
            }
        }

        if (attackPatternManager && attackPatternManager.enabled)
        {
            attackPatternManager.turretController = this;
            // The manager writes new adjustments through the refs; they are multiplied on after
            // the aim, so next frame's undo can remove them exactly.
            attackPatternManager.ProcessAttackPatterns(turretName, ref qFaceAdjust, ref qPitchAdjust);
            if (yawObject != null)
            {
                yawObject.transform.rotation = yawObject.transform.rotation * qFaceAdjust;
            }
            if (pitchObject != null)
            {
                pitchObject.transform.rotation = pitchObject.transform.rotation * qPitchAdjust;
            }
        }

        DoDebugStuffLate();
    }

    /// <summary>
    /// Without a manager the turret always reports aiming at the target.
    /// </summary>
    public bool IsAimingAtTarget()
    {
        if (attackPatternManager)
        {
            return attackPatternManager.bOnTarget;
        }

        return true;
    }

    void ResetFacingParams()
    {
        // Each reset rearms the delay, clears the on-target flag and restarts the ease from the
        // last eased angle.
        turnStarted = true;
        turnTimer = 0;
        turnAngleStart = newTurnStartAngle;
        turnDelayTimer = turnDelay;
        bAimFacing = false;
    }

    void ResetPitchParams()
    {
        pitchStarted = true;
        pitchTimer = 0;
        pitchAngleStart = newPitchStartAngle;
        pitchDelayTimer = pitchDelay;
        bAimPitch = false;
    }

    private bool AnimationTurretIsActive()
    {
        return true;
    }

    /// <summary>
    /// Rubble spawns at the turret's transform, parented to the building if one exists or else
    /// added to the VFX partition. The effect spawns at the named child, or at the turret's own
    /// transform if that child is not found. Only the effect object is returned; null when none
    /// spawned.
    /// </summary>
    public GameObject CreateDestroyedVFX(bool leaveDebris = true)
    {
        if (destroyedRubblePrefab && leaveDebris)
        {
            GameObject vfxGO = ZALVATIA.SceneManager.ObjectPools.Instantiate(destroyedRubblePrefab, this.transform.position, this.transform.rotation, null, false);
            if( vfxGO != null )
			{
				if( parentBuilding != null )
					vfxGO.transform.parent = parentBuilding.transform;
				else
					ZALVATIA.SceneManager.AddToPartition(vfxGO.transform, PartitionID.VFX);
			}
        }

        if (destroyedVFXPrefab != null)
        {
            GameObject vfxPos = Helper.FindInChildren(this.gameObject, destroyedVFXPositionName);
            Vector3 pos = vfxPos != null ? vfxPos.transform.position : this.transform.position;
            Quaternion rot = vfxPos != null ? vfxPos.transform.rotation : this.transform.rotation;
            GameObject vfxGO = ZALVATIA.SceneManager.ObjectPools.Instantiate(destroyedVFXPrefab, pos, rot, null, false);

            if (vfxGO != null)
            {
                ZALVATIA.SceneManager.AddToPartition(vfxGO.transform, PartitionID.VFX);
                return vfxGO;
            }
        }

        return null;
    }

    /// <summary>
    /// Steps to the next ammo object. When the index wraps to 0, every ammo object is shown again,
    /// restoring those HideCurrentAmmoItem hid. With one or no ammo object the index stays put.
    /// </summary>
    public void IncrementFirePoint()
    {
        if (ammoObjects.Count > 1)
        {
            ammoObjectIndex++;
            if (ammoObjectIndex >= ammoObjects.Count)
            {
                ammoObjectIndex = 0;

                foreach (Transform t in ammoObjects)
                {
                    t.gameObject.SetActive(true);
                }
            }
        }
    }

    public void HideCurrentAmmoItem()
    {
        // Guards the -1 index used while no ammo objects exist.
        if (ammoObjectIndex < 0 || ammoObjectIndex >= ammoObjects.Count) return;
        
        Transform t = ammoObjects[ammoObjectIndex];
        if (t)
        {
            t.gameObject.SetActive(false);
        }
    }

    public Transform GetFirePosition()
    {
        // Falls back to the fire point when there are no ammo objects.
        if (ammoObjectIndex >= 0 && ammoObjectIndex < ammoObjects.Count)
        {
            return ammoObjects[ammoObjectIndex].transform;
        }
        
        return firePointObject;
    }

    public void Reloaded()
    {
    }

    /// <summary>
    /// Symmetric S-curve x^e / (x^e + (1-x)^e) with x clamped to 0..1; it maps 0, 0.5 and 1 to
    /// themselves. With e = 2 and x = 0.25, f = 0.0625 and g = 0.5625, giving 0.1; e = 1 is linear.
    /// </summary>
    public static float EaseNormalised(float xNorm, float easeFactor = 2)
    {
        xNorm = Mathf.Clamp(xNorm, 0, 1);

        float f = Mathf.Pow(xNorm, easeFactor);
        float g = Mathf.Pow(1 - xNorm, easeFactor);
        return f / (f + g);
    }
	
	bool EasedRotationOverTime_Facing( float facingAngleTolerance )
	{
        if (firstTurnUpdate)
        {
            newTurnStartAngle = GetCurrentFacingAngle();
            firstTurnUpdate = false;
        }

        Vector3 vTestDir = TargetPosition() - yawObject.transform.position;
        // Yaw in degrees from Atan2(x, z): 0 faces world +Z and positive angles turn toward +X.
        float targetAngle = Mathf.Atan2(vTestDir.x, vTestDir.z) * Mathf.Rad2Deg;

		// DeltaAngle takes the short way round: from 350 to 10 gives +20, not -340.
		float deltaAngle = Mathf.DeltaAngle( turnAngleStart, targetAngle );

		// turnTimer advances only while the ease runs, so norm reaches 1 at turnTime; with
		// turnTime 2, turnEasing 2 and 0.5 s elapsed, x is 0.25 and norm 0.1, so the turn is 10%
		// done.
		float norm = EaseNormalised(turnTimer / turnTime, turnEasing);
        float angle = turnAngleStart + (deltaAngle * norm);
        // Wraps the eased angle into -180..180.
        angle = Mathf.DeltaAngle(0, angle);

		float deltaToFinalAngle = Mathf.Abs( Mathf.DeltaAngle(angle, targetAngle) );

		if( debugMe ) Debug.Log( string.Format("start face {0} target {1} delta {2} normal {3} final angle {4} deltaToFinalAngle {5}",
			turnAngleStart, targetAngle, deltaAngle, norm, angle, deltaToFinalAngle) );

        // Stored so a reset restarts the ease from the current angle.
        newTurnStartAngle = angle;

        // The timer stops once turnTime is reached or the error is within tolerance.
        if (turnTimer < turnTime && deltaToFinalAngle > facingAngleTolerance )
        {
			turnTimer += Time.deltaTime;

            qFacing = Quaternion.Euler(0, angle, 0);
		}
		else
		{
            qFacing = Quaternion.Euler(0, angle, 0);
		}

		aimingAngleOffset = deltaToFinalAngle;

        // On target only when the error is strictly below tolerance.
        return deltaToFinalAngle < facingAngleTolerance;
	}

	bool EasedRotationOverTime_Pitch( float pitchAngleTolerance )
    {
        // Aim is checked from the fire point when present, so the barrel rather than the pivot is
        // measured.
        Transform tForAimCheck = pitchObject.transform;
        if (firePointObject != null)
        {
            tForAimCheck = firePointObject;
        }
        if (debugMe)
        {
            Debug.DrawLine(tForAimCheck.position, tForAimCheck.position + tForAimCheck.forward * 100, Color.white);
        }

		{   // Pitch

            // Unlike facing, the pitch start is re-read every call from the head's Euler x, which
            // Unity reports in 0..360; DeltaAngle below handles the wrap.
            pitchAngleStart = GetCurrentPitchAngle();

            Vector3 vRotatedFP_Offset = firepointOffset;
            if (pitchObject != null)
            {
                vRotatedFP_Offset = pitchObject.transform.rotation * vRotatedFP_Offset;
            }

            // Shifting the target back by the rotated offset means pointing the pivot at it lines
            // the off-centre barrel up with the real target.
            Vector3 correctedTarget = TargetPosition() - vRotatedFP_Offset;
            if (debugMe)
            {
                Debug.DrawLine(correctedTarget, correctedTarget + Vector3.up, Color.red);
                Debug.DrawLine(TargetPosition(), correctedTarget, Color.yellow);
            }

            float distCorrected = (correctedTarget - tForAimCheck.position).magnitude;

            Vector3 vTestDir = correctedTarget - pitchObject.transform.position;
            Vector3 adjustedFirePos = tForAimCheck.position + (tForAimCheck.forward * distCorrected);

            if (debugMe)
            {
                Debug.DrawLine(tForAimCheck.position, adjustedFirePos, Color.green);
            }

			// Height is negated because positive Euler x pitches down; a target 10 above and 10
			// away gives -45 degrees.
			float height = -vTestDir.y;
            vTestDir.y = 0;
            float deltaX = vTestDir.magnitude;
            float targetPitchAngle = Mathf.Atan2(height, deltaX) * Mathf.Rad2Deg;

			float deltaAngle = Mathf.DeltaAngle( pitchAngleStart, targetPitchAngle );
			
            // The pitch timer advances on every call and is clamped to pitchTime, so norm holds at
            // 1 once reached.
            pitchTimer += Time.deltaTime;
            pitchTimer = Mathf.Clamp(pitchTimer, 0, pitchTime);

            float norm = EaseNormalised( pitchTimer / pitchTime, turnEasing);
            // qPitch carries only this call's step; since the start angle is re-read each call,
            // the step is relative to where the head points now.
            float deltaStep = deltaAngle * norm;
            float angle = pitchAngleStart + deltaStep;

            angle = Mathf.DeltaAngle(0, angle);

			float deltaToFinalAngle = Mathf.Abs( Mathf.DeltaAngle(angle, targetPitchAngle) );

			if( debugMe ) Debug.Log( string.Format("start pitch {0} target {1} delta {2} normal {3} final angle {4} deltaToFinalAngle {5}",
				pitchAngleStart, targetPitchAngle, deltaAngle, norm, angle, deltaToFinalAngle) );

            newPitchStartAngle = angle;

            if (pitchTimer <= pitchTime && deltaToFinalAngle > pitchAngleTolerance)
            {
                if (animationTurret)
                {
                    qPitch = Quaternion.Euler(deltaStep, 0, 0);
                }else
                {
                    qPitch = Quaternion.Euler(deltaStep, 0, 0);
                }
            }
            else
            {
                if (animationTurret)
                {
                    qPitch = Quaternion.Euler(deltaStep, 0, 0);
                }
                else
                {
                    qPitch = Quaternion.Euler(deltaStep, 0, 0);
                }
            }
            return deltaToFinalAngle < pitchAngleTolerance;
		}
	}
	
	float GetCurrentPitchAngle()
    {
        // Euler x in 0..360; callers compare it through DeltaAngle.
        float angle = pitchObject.rotation.eulerAngles.x;

        return angle;
    }

    float GetCurrentFacingAngle()
    {
        float angle = yawObject.rotation.eulerAngles.y;

        return angle;
    }

    public void ApplyHit()
    {
        if (turretHitReact)
        {
            // Hit direction is a random point on the unit sphere.
            turretHitReact.ApplyHit(Random.onUnitSphere);
        }
    }

    void DoDebugStuff()
    {
        if (debugMe)
        {
            Vector3 vTarget = TargetPosition();

            Debug.DrawLine(vTarget + (Vector3.left * -1), vTarget + (Vector3.left * 1), Color.red);
            Debug.DrawLine(vTarget + (Vector3.up * -1), vTarget + (Vector3.up * 1), Color.red);
            Debug.DrawLine(vTarget + (Vector3.forward * -1), vTarget + (Vector3.forward * 1), Color.red);
        }

        if (turretHitReact)
        {
            // With doDebug set, the W and T keys trigger hit reactions and random targets. The H, F
            // and L keys trigger animation triggers and fire-point lookups while the game runs.
            if (doDebug && Input.GetKey(KeyCode.W))
            {
                turretHitReact.ApplyHit(Random.onUnitSphere);
            }
            turretHitReact.UpdateHitReact();
        }

        if (doDebug && Input.GetKeyDown(KeyCode.T))
        {
            // Picks a random point up to 50 units along each horizontal axis and -15 to 45 units
            // up from the turret, then moves the tracking target there too.
            Vector3 vRandPos = Random.onUnitSphere;
            vRandPos.x *= 50;
            vRandPos.z *= 50;
            vRandPos.y *= 30;
            vRandPos.y += 15;
            vRandPos = this.transform.position + vRandPos;
            SetNewTargetPosition(vRandPos);

            if (trackingTarget != null)
            {
                trackingTarget.transform.position = vRandPos;
            }
        }

		if( anim )
		{
			// H and F respond whenever an Animator is present: H sets the hit trigger and F flips
			// the Firing bool.
			if( Input.GetKeyDown(KeyCode.H) )
			{
				anim.SetTrigger( animVar_TriggerHit );
			}
			if( Input.GetKeyDown(KeyCode.F) )
			{
				anim.SetBool( animVar_Firing, !anim.GetBool(animVar_Firing) );
			}
		}
    }

    void DoDebugStuffLate()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            GetFirePosition();
        }
    }
}
