/*
 * Collects the target markers of one side and turns them into camera framing data.
 * EvaluateEnemyTargets refills targetObjs from TargetMarkerManager by loyalty. It then merges
 * per-object boxes into one group box whose centre, half-diagonal and summed ID describe the group
 * target. The per-object boxes are built around each AIBrain's camera focus position and sized by
 * enemy type, either in world space or in the space of a given transform. Further helpers pick the
 * on-screen nearest or highest-weighted enemy, score targets by distance, test target validity and
 * convert a target radius at a distance into a field-of-view angle in degrees.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class EnemyTargetGroup
{
	public const float minTargetScoreEnemyTech = 10000f;
	public const float minTargetScoreEnemyChar = 20000f;
	public const float minTargetScoreBuilding = 30000f;
	private const float maxTargetAngle = 1.0471976f;
	private const float vFovMinAngle = 15f;
	private const float vFovMaxAngle = 75f;
	private const float hFovMinAngle = 8.5f;
	private const float hFovMaxAngle = 47f;
	private const float fovIdeal = 60f;
	private const float fovDegreesPerSecond = 60f;
	private const int allBoundsMax = 32;

	public EnemyTargetManager.Loyalty	loyalty = EnemyTargetManager.Loyalty.None;
	public List<TargetMarker> targetObjs;

	public Vector3 groupTargetPos = Vector3.zero;
	public float groupTargetRadius = 0f;
	public float groupTargetRadiusVertical = 0f;
	/// <summary>
	/// Zero marks an invalid group; otherwise this is the sum of the member target IDs.
	/// </summary>
	public int groupTargetID = 0;
	public Bounds groupTargetBounds = new Bounds();

	/// <summary>
	/// Holds the first allBoundsMax boxes found by FindEnemyGroupBoundsTransform, with
	/// allBoundsCount as the number of filled slots. Any further boxes only widen the merged
	/// bounds.
	/// </summary>
	public Bounds[] allBounds = new Bounds[allBoundsMax];
	public int allBoundsCount = 0;

	public EnemyTargetGroup(EnemyTargetManager.Loyalty loyalty)
	{
		this.loyalty = loyalty;
		targetObjs = new List<TargetMarker>(8);
		groupTargetID = 0;
	}

	/// <summary>
	/// Does nothing unless the active building is the home base and a scene camera exists. The
	/// enemy whose box centre is closest on screen to testPos gets its AIBrain camera targeting
	/// weight raised, and GetBestEnemyBounds later reads that weight.
	/// </summary>
	public void UpdateNearestEnemyToScreenPos(Vector3 testPos)
	{
		BuildingController activeBuilding = GunSquadGameController.Instance.GetActiveBuilding(true);
		if (activeBuilding == null || activeBuilding.BuildingSubType() != BuildingCardDefinition.buildingSubTypeHomeBase)
		{
			return;
		}
		Camera sceneCamera = CameraManager.GetSceneCamera();
		if (sceneCamera == null)
		{
			return;
		}
		Bounds objBounds = new Bounds();
		int objTargetID = 0;
		GameObject nearestEnemy = null;
		float nearestScreenDistanceSq = float.MaxValue;
		for (int i = 0; i < targetObjs.Count; ++i)
		{
			// The marker's owner object is preferred when set, so the AIBrain and bounds come from
			// the owner rather than the marker's own object.
			GameObject obj = targetObjs[i].ownerObj != null ? targetObjs[i].ownerObj : targetObjs[i].gameObject;
			if (!FindSingleObjectBoundsTransform(obj, null, ref objBounds, ref objTargetID))
			{
				continue;
			}
			Vector3 targetScreenPos = sceneCamera.WorldToScreenPoint(objBounds.center);
			Vector3 deltaScreenPos = targetScreenPos - testPos;
			// WorldToScreenPoint puts depth in z; zeroing it compares only pixel distance.
			deltaScreenPos.z = 0f;
			float screenDistanceSq = deltaScreenPos.sqrMagnitude;
			if (screenDistanceSq < nearestScreenDistanceSq)
			{
				nearestEnemy = obj;
				nearestScreenDistanceSq = screenDistanceSq;
			}
		}
		if (nearestEnemy != null)
		{
			AIBrain ai = nearestEnemy.GetComponent<AIBrain>();
			if (ai != null)
			{
				ai.IncreaseCameraTargetingWeight();
			}
		}
	}

	/// <summary>
	/// Returns true only when some enemy has a weight above zero and its box can be built; no
	/// transform is passed, so the box is in world space. The comparison is strict, so on a tie the
	/// earlier enemy in the list is kept.
	/// </summary>
	public bool GetBestEnemyBounds(out Bounds objBounds, out int objTargetID, out float objWeight)
	{
		objBounds = new Bounds();
		objTargetID = 0;
		objWeight = 0f;

		GameObject bestEnemy = null;
		float highestEnemyWeight = 0f;
		for (int i = 0; i < targetObjs.Count; ++i)
		{
			GameObject obj = targetObjs[i].ownerObj != null ? targetObjs[i].ownerObj : targetObjs[i].gameObject;
			AIBrain ai = obj.GetComponent<AIBrain>();
			if (ai != null)
			{
				float aiWeight = ai.GetCameraTargetingWeight();
				if (aiWeight > highestEnemyWeight)
				{
					bestEnemy = obj;
					highestEnemyWeight = ai.cameraTargetingWeight;
				}
			}
		}

		if (bestEnemy != null && highestEnemyWeight > 0f && FindSingleObjectBoundsTransform(bestEnemy, null, ref objBounds, ref objTargetID))
		{
			objWeight = highestEnemyWeight;
			return true;
		}

		return false;
	}

	public void EvaluateEnemyTargets()
	{
		// Build the enemy target lists
		FindEnemiesByLoyalty();

		// Find the central point
		groupTargetID = 0;
		Bounds bounds;
		int targetID;
		FindEnemyGroupBounds(out bounds, out targetID);
		// A zero ID means no member produced a box, and the previous group position and radii are
		// left as they were.
		if (targetID != 0)
		{
			groupTargetBounds = bounds;
			groupTargetPos = bounds.center;
			// The radius is the length of the half-diagonal; for example, extents of (3,1,4) give
			// about 5.1.
			groupTargetRadius = bounds.extents.magnitude;
			groupTargetRadiusVertical = bounds.extents.magnitude;
			groupTargetID = targetID;
		}
		else
		{
			groupTargetID = 0;	// Invalid group
		}
	}

	public void FindEnemiesByLoyalty()
	{
		targetObjs.Clear();

		// Defenders query PlayerTargettable markers; every other loyalty, None included, queries
		// EnemyTargettable.
		TargetMarker.TargetType queryType = loyalty == EnemyTargetManager.Loyalty.Defender ? TargetMarker.TargetType.PlayerTargettable : TargetMarker.TargetType.EnemyTargettable;
		HashSet<TargetMarker> markerList = TargetMarkerManager.GetTargetMarkerList(queryType);
		foreach (TargetMarker t in markerList)
		{
			if (t.gameObject != null)
				targetObjs.Add(t);
		}
	}

	/// <summary>
	/// Uses the markers' own GameObjects rather than their owners, and world-space boxes. The first
	/// valid box seeds the result, so the default zero box at the origin is never merged in. With
	/// no valid members the bounds stay empty and targetID stays 0.
	/// </summary>
	public void FindEnemyGroupBounds(out Bounds bounds, out int targetID)
	{
		bounds = new Bounds();
		targetID = 0;

		Bounds testBounds = new Bounds();
		int testID = 0;
		bool initialBounds = false;
		for (int i = 0; i < targetObjs.Count; ++i)
		{
			if (!FindSingleObjectBounds(targetObjs[i].gameObject, ref testBounds, ref testID))
			{
				continue;
			}
			if (!initialBounds)
			{
				bounds = testBounds;
				initialBounds = true;
			}
			else
			{
				bounds.Encapsulate(testBounds);
			}
			targetID += testID;
		}
	}

	/// <summary>
	/// Returns false with a zero box for a null object, a missing AIBrain, an AI whose okToShoot is
	/// false, and the Mine or Unknown types. Other types get a 1.5 by 1.5 footprint that is 1.75
	/// high. Turrets and vehicles get 4 by 4 that is 2 high. Every box rises from the focus
	/// position.
	/// </summary>
	public static bool FindSingleObjectBounds(GameObject obj, ref Bounds bounds, ref int targetID)
	{
		bounds.min = Vector3.zero;
		bounds.max = Vector3.zero;
		targetID = 0;

		if (obj == null)
		{
			return false;
		}

		bool okToShoot = false;
		AIBrain ai = obj.GetComponent<AIBrain>();
		if (ai != null)
		{
			if (!ai.okToShoot)
			{
				return false;
			}
			Vector3 targetCentre = ai.GetCameraFocusPosition();
			switch (ai.enemyType)
			{
			default:
				bounds.min = targetCentre - 0.75f * Vector3.right - 0.75f * Vector3.forward;
				bounds.max = targetCentre + 0.75f * Vector3.right + 0.75f * Vector3.forward + 1.75f * Vector3.up;
				okToShoot = true;
				break;
			case AIBrain.EnemyType.Turret:
			case AIBrain.EnemyType.Vehicle:
				bounds.min = targetCentre - 2f * Vector3.right - 2f * Vector3.forward;
				bounds.max = targetCentre + 2f * Vector3.right + 2f * Vector3.forward + 2f * Vector3.up;
				okToShoot = true;
				break;
			case AIBrain.EnemyType.Mine:
			case AIBrain.EnemyType.Unknown:
				break;
			}
		}
		if (okToShoot)
		{
			// The object's instance ID, XOR-ed with its spawn node's ID when there is one, is
			// added to targetID, which was reset to 0 above.
			int instanceID = obj.GetInstanceID();
			if (ai != null && ai.spawnNode != null)
			{
				instanceID ^= ai.spawnNode.GetInstanceID();
			}
			targetID += instanceID;
		}
		return okToShoot;
	}

	/// <summary>
	/// Works like FindEnemyGroupBounds, but it uses owner objects and boxes in the space of t
	/// (world space when t is null). It also resets allBoundsCount and records each box into
	/// allBounds.
	/// </summary>
	public void FindEnemyGroupBoundsTransform(Transform t, out Bounds bounds, out int targetID)
	{
		bounds = new Bounds();
		targetID = 0;

		Bounds testBounds = new Bounds();
		int testID = 0;
		allBoundsCount = 0;
		bool initialBounds = false;
		for (int i = 0; i < targetObjs.Count; ++i)
		{
			GameObject obj = targetObjs[i].ownerObj != null ? targetObjs[i].ownerObj : targetObjs[i].gameObject;
			if (!FindSingleObjectBoundsTransform(obj, t, ref testBounds, ref testID))
			{
				continue;
			}
			if (allBoundsCount < allBoundsMax)
			{
				allBounds[allBoundsCount++] = testBounds;
			}
			if (!initialBounds)
			{
				bounds = testBounds;
				initialBounds = true;
			}
			else
			{
				bounds.Encapsulate(testBounds);
			}
			targetID += testID;
		}
	}

	// Each corner point is converted into the space of t (when given) before it is added to the bounds.
	public static bool FindSingleObjectBoundsTransform(GameObject obj, Transform t, ref Bounds bounds, ref int targetID)
	{
		// a is the half-width for turrets and vehicles and b is their height; without a transform
		// a becomes 3, widening those boxes to 6 by 6.
		float a = 2f;
		float b = 2f;
		 
		if (t == null)
		{
			a *= 1.5f;
		}
		bounds.min = Vector3.zero;
		bounds.max = Vector3.zero;
		targetID = 0;
		if (obj == null)
		{
			return false;
		}
		bool okToShoot = false;
		AIBrain ai = obj.GetComponent<AIBrain>();
		if (ai != null)
		{
			if (!ai.okToShoot)
			{
				return false;
			}
			Vector3 targetCentre = ai.GetCameraFocusPosition();
			Vector3 testP;
			Vector3 testX;
			Vector3 testY;
			Vector3 testZ;
			if (t != null)
			{
				testP = t.InverseTransformPoint(targetCentre);
				testX = t.InverseTransformDirection(Vector3.right);
				testY = t.InverseTransformDirection(Vector3.up);
				testZ = t.InverseTransformDirection(Vector3.forward);
			}
			else
			{
				testP = targetCentre;
				testX = Vector3.right;
				testY = Vector3.up;
				testZ = Vector3.forward;
			}
			// The box is seeded with one corner and then grown over the other seven. In a rotated
			// space the result is the axis-aligned box around the rotated footprint, which can be
			// larger than the world-space box.
			switch (ai.enemyType)
			{
			default:
				Vector3 max = testP - 0.75f * testX - 0.75f * testZ;
				bounds.max = max;
				bounds.min = max;
				bounds.Encapsulate(testP + 0.75f * testX + 0.75f * testZ);
				bounds.Encapsulate(testP + 0.75f * testX - 0.75f * testZ);
				bounds.Encapsulate(testP - 0.75f * testX + 0.75f * testZ);
				bounds.Encapsulate(testP - 0.75f * testX - 0.75f * testZ + 1.75f * testY);
				bounds.Encapsulate(testP + 0.75f * testX + 0.75f * testZ + 1.75f * testY);
				bounds.Encapsulate(testP + 0.75f * testX - 0.75f * testZ + 1.75f * testY);
				bounds.Encapsulate(testP - 0.75f * testX + 0.75f * testZ + 1.75f * testY);
				okToShoot = true;
				break;
			case AIBrain.EnemyType.Turret:
			case AIBrain.EnemyType.Vehicle:
				Vector3 min = testP - a * testX - a * testZ;
				bounds.max = min;
				bounds.min = min;
				bounds.Encapsulate(testP + a * testX + a * testZ);
				bounds.Encapsulate(testP + a * testX - a * testZ);
				bounds.Encapsulate(testP - a * testX + a * testZ);
				bounds.Encapsulate(testP - a * testX - a * testZ + b * testY);
				bounds.Encapsulate(testP + a * testX + a * testZ + b * testY);
				bounds.Encapsulate(testP + a * testX - a * testZ + b * testY);
				bounds.Encapsulate(testP - a * testX + a * testZ + b * testY);
				okToShoot = true;
				break;
			case AIBrain.EnemyType.Mine:
			case AIBrain.EnemyType.Unknown:
				break;
			}
		}
		if (okToShoot)
		{
			int instanceID = obj.GetInstanceID();
			if (ai != null && ai.spawnNode != null)
			{
				instanceID ^= ai.spawnNode.GetInstanceID();
			}
			targetID += instanceID;
		}
		return okToShoot;
	}

	// Search through the targets to find the closest one, with a little randomisation.
	public void GetBestTarget(GameObject sourceObj, ref TargetMarker newTarget, ref float newTargetScore)
	{
		BuildingController buildingController = GunSquadGameController.Instance.GetActiveBuilding(true);
		Vector3 sPos = sourceObj.transform.position;
		// newTarget and newTargetScore are both input and output. The incoming score is the bar to
		// beat, and only a strictly lower score replaces the target.
		for (int i = 0; i < targetObjs.Count; ++i)
		{
			if (targetObjs[i].targetType == TargetMarker.TargetType.ViewMod)
				continue; // view mod markers are not valid targets

			GameObject targetObj = targetObjs[i].gameObject;
			if (targetObj == null)
			{
				continue;
			}
			if (!FacingTargetObject(sourceObj, targetObj))
			{
				continue;
			}
			// The score is the squared distance times a random factor from 0.75 to 1. A target at
			// 10 units (100) drawing 0.75 scores 75, which beats one at 9 units (81) drawing 1.
			float tsf = (targetObj.transform.position - sPos).sqrMagnitude;
			float tsc = tsf;
			tsc *= UnityEngine.Random.Range(0.75f, 1f);	// Small amount of randomisation to target selection.
			AIBrain ai = targetObj.GetComponent<AIBrain>();
			if (ai != null && !ai.okToShoot)
			{
				// float.MaxValue can never be strictly below newTargetScore, so AIs whose
				// okToShoot is false are never picked.
				tsc = float.MaxValue;
			}
			if (tsc < newTargetScore)
			{
				newTarget = targetObjs[i];
				newTargetScore = tsc;
			}
		}
	}

	public static bool FacingTargetObject(GameObject sourceObj, GameObject targetObj)
	{
		return true;
	}

	/// <summary>
	/// Rejects null, inactive and dead objects, mines, and characters whose AI is in the Inactive,
	/// Attack_Wall or FrontEnd state. Objects without a CharController are checked as buildings. A
	/// destructible group among the children decides on its own; otherwise a parent
	/// BuildingController that is destroying or destroyed rejects the object.
	/// </summary>
	public static bool IsTargetValid(GameObject obj)
	{
		if (obj == null)
		{
			return false;
		}
		if (!obj.activeInHierarchy)
		{
			return false;
		}
		Health healthComponent = obj.GetComponent<Health>();
		if (healthComponent != null && healthComponent.IsDead())
		{
			return false;
		}
		CharController charComponent = obj.GetComponent<CharController>();
		if (charComponent)
		{
			AIBrain aiBrain = charComponent.aiBrain;
			if (aiBrain)
			{
				switch (aiBrain.enemyType)
				{
				case AIBrain.EnemyType.Mine:
					return false;
				default:
					switch (aiBrain.aliveState)
					{
					case GunSquadGameController.AliveState.Inactive:
					case GunSquadGameController.AliveState.Attack_Wall:
					case GunSquadGameController.AliveState.FrontEnd:
						return false;
					default:
						break;
					}
					break;
				}
			}
		}
		if (!charComponent)
		{
			BuildingDestructibleGroup group = obj.GetComponentInChildren<BuildingDestructibleGroup>();
			if (group != null)
			{
				if (group.IsDestroyed())
				{
					return false;
				}
			}
			else
			{
				BuildingController buildingController = obj.GetComponentInParent<BuildingController>();
				if (buildingController != null)
				{
					if (buildingController.Destroying || buildingController.Destroyed)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Tries each fallback in turn: a character's head position, a child DefaultTargetMarker, the
	/// object's collider centre, a child collider centre, and finally the transform position. A
	/// null object yields Vector3.zero.
	/// </summary>
	public static Vector3 GetTargetPos(GameObject obj)
	{
		if (obj == null)
		{
			return Vector3.zero;
		}
		AIBrain aiBrain = obj.GetComponent<AIBrain>();
		if (aiBrain != null)
		{
			switch (aiBrain.enemyType)
			{
			case AIBrain.EnemyType.Turret:
			case AIBrain.EnemyType.Mine:
			case AIBrain.EnemyType.Vehicle:
			case AIBrain.EnemyType.Unknown:
				break;
			default:
				if (aiBrain.ownerChar != null)
				{
					return aiBrain.ownerChar.GetHeadPos();
				}
				break;
			}
		}
		DefaultTargetMarker marker = obj.GetComponentInChildren<DefaultTargetMarker>();
		if (marker != null)
		{
			return marker.transform.position;
		}
		Collider collider = obj.GetComponent<Collider>();
		if (collider != null)
		{
			return collider.bounds.center;
		}
		Collider childCollider = obj.GetComponentInChildren<Collider>();
		if (childCollider != null)
		{
			return childCollider.bounds.center;
		}
		return obj.transform.position;
	}

	/// <summary>
	/// Reads the group values stored by the last EvaluateEnemyTargets.
	/// </summary>
	public float GetRequiredZoomFOV(Vector3 cameraPos)
	{
		Vector3 targetCentre = this.groupTargetPos;
		float targetRadius = this.groupTargetRadius;
		return GetRequiredZoomFOV(cameraPos, targetCentre, targetRadius);
	}

	/// <summary>
	/// The radius is treated as half the horizontal span. The horizontal FOV is 2*atan(r/d),
	/// clamped to 8.5 to 47 degrees and then converted to a vertical FOV for the current screen
	/// aspect. For example, r=5 and d=10 give about 53.1 degrees, clamped to 47, which becomes
	/// about 27.5 degrees vertical at 1920x1080.
	/// </summary>
	public static float GetRequiredZoomFOV(Vector3 cameraPos, Vector3 targetCentre, float targetRadius)
	{
		float distance = (targetCentre - cameraPos).magnitude;
		float hFovRadians;
		if (distance != 0f)
		{
			hFovRadians = 2f * Mathf.Atan(targetRadius / distance);
		}
		else
		{
			// A camera exactly at the target centre falls back to 45 degrees.
			hFovRadians = Mathf.PI/4f;
		}
		float hFovDegrees = hFovRadians * Mathf.Rad2Deg;
		hFovDegrees = ZALVATIA.Math.Limit(hFovDegrees, hFovMinAngle, hFovMaxAngle);
		hFovRadians = hFovDegrees * Mathf.Deg2Rad;

		float screenAspectRatio = Screen.height / (float)Screen.width;
		float vFovRadians = 2f * Mathf.Atan(Mathf.Tan(hFovRadians * 0.5f) * screenAspectRatio);
		float vFovDegrees = vFovRadians * Mathf.Rad2Deg;
		return vFovDegrees;
	}

	/// <summary>
	/// Applies the same angle formula, clamped to 15 to 75 degrees, with no aspect conversion.
	/// </summary>
	public static float GetRequiredZoomFOVVertical(Vector3 cameraPos, Vector3 targetCentre, float targetRadius)
	{
		float distance = (targetCentre - cameraPos).magnitude;
		float vFovRadians;
		if (distance != 0f)
		{
			vFovRadians = 2f * Mathf.Atan(targetRadius / distance);
		}
		else
		{
			vFovRadians = Mathf.PI/4f;
		}
		float vFovDegrees = vFovRadians * Mathf.Rad2Deg;
		vFovDegrees = ZALVATIA.Math.Limit(vFovDegrees, vFovMinAngle, vFovMaxAngle);
		return vFovDegrees;
	}
}
