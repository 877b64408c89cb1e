/*
 * Tracks where one squad member is aiming and which enemy target marker it has picked. When the
 * player controls the member, UpdateAiming casts a ray from the camera through the mouse and moves
 * the aim point to the hit. Otherwise it blends from aimingSourcePos to aimingTargetPos by
 * aimingTargetFader, and CheckForEnemyTargetChange sets those two points whenever GetBestTarget
 * picks a new marker. Initialise must run first, because it configures both faders and seeds all
 * three aim positions. The static GetBestTargetMarker uses no instance state: it scores every
 * active marker by screen offset, world distance and type preference.
 */
using UnityEngine;
using ZALVATIA;

public class SquadAiming
{
	/// <summary>
	/// Null when there is no target. Only UpdateEnemyTarget assigns it, and it stores the
	/// GetBestTarget score alongside it.
	/// </summary>
	public TargetMarker enemyTarget;
	public float enemyTargetScore = 0;

	public Vector3 aimingSourcePos;
	public Vector3 aimingTargetPos;
	/// <summary>
	/// The aim point that callers read. When controlled it is the end of the mouse ray or its
	/// accepted hit; otherwise it is the blend of source and target.
	/// </summary>
	public Vector3 aimingCurrentPos;
	public Vector3 aimingCurrentScreenPos;
	/// <summary>
	/// UpdateAiming updates this fader first and then clears its Enabled flag, so
	/// SetAimingFaderActive(true) must be called again before each update to keep it enabled. Its
	/// Fade also decides whether a new target snaps or blends.
	/// </summary>
	public Fader aimingFader = new Fader();
	public Fader aimingTargetFader = new Fader();

	/// <summary>
	/// Layer of the collider that the controlled aim ray last hit. It is -1 when the ray hit
	/// nothing, the member is uncontrolled, or the hit failed the facing test.
	/// </summary>
	private int rcHitLayer = -1;

	public float aimingCurveWeight = 1.0f;

	/// <summary>
	/// Prefers the current enemy target's layer and falls back to the last ray-hit layer.
	/// </summary>
	public int GetTargetLayer()
	{
		if (enemyTarget != null && enemyTarget.gameObject != null)
		{
			return enemyTarget.gameObject.layer;
		}

		return rcHitLayer;
	}

	public void Initialise(GameObject ownerObject)
	{
		enemyTarget = null;
		enemyTargetScore = 0.0f;

		// Takes its ease type and time from the SquadController singleton, so that instance must
		// exist.
		aimingFader.EaseType = MonoSingletonAuto<SquadController>.Instance.crouchToStandBlendType;
		aimingFader.FadeTime = MonoSingletonAuto<SquadController>.Instance.crouchToStandBlendTime;
		aimingFader.Fade = 0.0f;
		aimingFader.Enabled = false;

		aimingTargetFader.EaseType = EasingFunctions.EaseType.ExpoEaseInOut;
		aimingTargetFader.FadeTime = 0.3f;
		aimingTargetFader.Fade = 0.0f;
		aimingTargetFader.Enabled = false;

		if (ownerObject != null)
		{
			// Seeds the aim point 25 units ahead of a DefaultTargetMarker child if one exists,
			// otherwise ahead of the owner itself. Source and target copy it, so the first blend
			// starts at rest.
			DefaultTargetMarker defaultTM = ownerObject.GetComponentInChildren<DefaultTargetMarker>();
			Transform tm = (defaultTM != null) ? defaultTM.transform : ownerObject.transform;
			aimingCurrentPos = tm.position + tm.forward * 25.0f;
		}
		else
		{
			aimingCurrentPos = Vector3.zero;
		}
		aimingSourcePos = aimingCurrentPos;
		aimingTargetPos = aimingCurrentPos;
	}

	/// <summary>
	/// A lighter version of the controlled path in UpdateAiming that uses a fixed 50-unit ray and
	/// does not touch rcHitLayer. It returns true only when checkForDirectHit is set and the
	/// accepted hit is on layer 9.
	/// </summary>
	public bool UpdateAimingRaycast(GameObject ownerObj, bool checkForDirectHit = false)
	{
		// No aiming happens while the pointer is over a HUD button, and the aim point is left
		// unchanged.
		if (HUD_3DPressHandling.mouseOverButton())
		{
			return false;
		}

		Camera mainCamera = CameraManager.GetMainCamera();
		if (mainCamera != null)
		{
			Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
			float rayLength = 50.0f;

			aimingCurrentPos = ray.origin + (ray.direction * rayLength);
			aimingCurrentScreenPos = Input.mousePosition;
			RaycastHit rcHit;

			// ~4 clears bit 2, so the raycast skips colliders on layer 2.
			int targetingMask = ~4;
			Debug.DrawLine(ray.origin, ray.origin + ray.direction * rayLength, Color.white);
			if (Physics.Raycast(ray.origin, ray.direction, out rcHit, rayLength, targetingMask))
			{
				Vector3 dirToEnemy = rcHit.point - ownerObj.transform.position;
				// forward has unit length, so the dot is the hit's distance ahead of the owner
				// along its facing. A hit 3 units ahead gives 3 and is accepted. A hit beside or
				// behind the owner (dot 1 or less) is ignored, and the aim stays at the ray end.
				float dot = Vector3.Dot(dirToEnemy, ownerObj.transform.forward);
				if (dot > 1.0f)
				{
					aimingCurrentPos = rcHit.point;

					if (checkForDirectHit)
					{
						if (rcHit.collider.gameObject != null)
						{
							if (rcHit.collider.gameObject.layer == 9)
							{
								return true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	public void UpdateAiming(GameObject ownerObj, EnemyTargetManager.Loyalty loyalty, bool controlled)
	{
		aimingFader.Update();

		aimingFader.Enabled = false;

		if (controlled)
		{
			if (HUD_3DPressHandling.mouseOverButton())
			{
				return;
			}

			Camera mainCamera = CameraManager.GetMainCamera();
			if (mainCamera != null)
			{
				Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
				// The ray reaches five times the camera-to-building distance, or 125 units when
				// there is no active building. A building 40 units away gives 200.
				float rayLength = 25.0f;
				BuildingController building = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
				if (building)
				{
					rayLength = (building.transform.position - mainCamera.transform.position).magnitude;
				}
				rayLength *= 5.0f;

				aimingCurrentPos = ray.origin + (ray.direction * rayLength);
				aimingCurrentScreenPos = Input.mousePosition;
				// Cleared before the cast so that a miss or a rejected hit reports -1.
				rcHitLayer = -1;
				RaycastHit rcHit;

				int targetingMask = ~4;
				Debug.DrawLine(ray.origin, ray.origin + ray.direction * rayLength, Color.white);
				if (Physics.Raycast(ray.origin, ray.direction, out rcHit, rayLength, targetingMask))
				{
					Vector3 dirToEnemy = rcHit.point - ownerObj.transform.position;
					float dot = Vector3.Dot(dirToEnemy, ownerObj.transform.forward);
					if (dot > 1.0f)
					{
						aimingCurrentPos = rcHit.point;
						if (rcHit.collider && rcHit.collider.gameObject)
						{
							rcHitLayer = rcHit.collider.gameObject.layer;
						}
					}
				}
			}
		}
		else
		{
			rcHitLayer = -1;
			// Uncontrolled members interpolate: Fade 0 aims at the source and Fade 1 at the
			// target.
			aimingCurrentPos = Vector3.Lerp(aimingSourcePos, aimingTargetPos, aimingTargetFader.Fade);
			Debug.DrawLine(ownerObj.transform.position, aimingCurrentPos, Color.red);

			Debug.DrawLine(aimingSourcePos, aimingTargetPos, Color.green);
		}

		// The target fader advances after the blend is read, so this frame uses the previous Fade.
		aimingTargetFader.Update();
	}

	public void SetAimingFaderActive(bool active)
	{
		aimingFader.Enabled = active;
	}

	/// <summary>
	/// True only once the aiming fade has reached 0.9 and CheckForEnemyTargetChange has started a
	/// target blend.
	/// </summary>
	public bool NearAimingTarget()
	{
		if (aimingFader.Fade < 0.9f)
		{
			return false;
		}

		if (!aimingTargetFader.Enabled)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Looks up the group of the opposite loyalty and lets it fill in the target and score. The
	/// target starts as null and the score as float.MaxValue.
	/// </summary>
	public static void GetBestTarget(GameObject ownerObj, EnemyTargetManager.Loyalty loyalty, out TargetMarker bestTarget, out float bestTargetScore)
	{
		bestTarget = null;
		bestTargetScore = float.MaxValue;

		EnemyTargetManager.Loyalty oppLoyalty = MonoSingletonAuto<EnemyTargetManager>.Instance.GetOppositeLoyalty(loyalty);
		EnemyTargetGroup enemyTargetGroup = MonoSingletonAuto<EnemyTargetManager>.Instance.GetEnemyTargetGroup(oppLoyalty);
		if (enemyTargetGroup != null)
		{
			enemyTargetGroup.GetBestTarget(ownerObj, ref bestTarget, ref bestTargetScore);
			// Falls back to a building target only when the opposing group is Defender and yields
			// nothing. An Attacker group leaves the result null.
			if (bestTarget == null)
			{
				switch (enemyTargetGroup.loyalty)
				{
					case EnemyTargetManager.Loyalty.Attacker:
						break;

					case EnemyTargetManager.Loyalty.Defender:
						MonoSingletonAuto<GunSquadGameController>.Instance.GetBestBuildingTarget(ownerObj, ref bestTarget, ref bestTargetScore);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Each marker of an allowed type gets a screen weight of 1 - offset/screen diagonal and is
	/// rejected below screenOffsetAccuracy. That weight is multiplied by a distance factor that
	/// runs from 2 at 0.5 units down to 1 at 30 units or more, by 1.2 if the type is preferred, and
	/// by the marker's weightMultiplier. The highest positive weight wins, and a tie keeps the
	/// earlier marker. On 1920x1080 (diagonal about 2203), a marker 220 px off and 15.25 units away
	/// scores 0.9 * 1.5 = 1.35.
	/// </summary>
	public static TargetMarker GetBestTargetMarker(Vector3 vWorldPos, Vector3 vScreenPos, TargetMarker.TargetType targetTypesAllowed, TargetMarker.TargetType preferredTargetTypes, float screenOffsetAccuracy = 0.8f)
	{
		float distanceWeight = 0.0f;
		float screenDiagLen = Mathf.Sqrt((Screen.width * Screen.width) + (Screen.height * Screen.height));
		float distMin = 0.5f;
		float distMax = 30.0f;
		float distDiff = distMax - distMin;

		float weightFactor = 1.0f;
		float accumWeightFactor = 0.0f;
		float bestWeightFactor = -1.0f;
		TargetMarker bestTargetMarker = null;

		foreach (TargetMarker tm in MonoSingletonAuto<TargetMarkerManager>.Instance.listActiveTM)
		{
			if ((tm.targetType & targetTypesAllowed) == 0)
			{
				continue;
			}

			float weightScreen = (tm.vScreenPos - vScreenPos).magnitude;
			weightScreen = Mathf.Abs(1.0f - (weightScreen / screenDiagLen));
			if (weightScreen < screenOffsetAccuracy)
			{
				continue;
			}
			weightFactor = weightScreen;

			Vector3 targetVec = tm.vWorldPos - vWorldPos;
			float mag = targetVec.magnitude;
			mag -= distMin;
			mag /= distDiff;
			mag = Mathf.Clamp(mag, 0.0f, 1.0f);
			mag = 1.0f + (1.0f - mag);

			weightFactor *= mag;

			if ((int)(tm.targetType & preferredTargetTypes) > 0)
			{
				weightFactor *= 1.2f;
			}

			weightFactor *= tm.weightMultiplier;

			// accumWeightFactor stays 0, so this is a plain greater-than against the best weight
			// so far.
			if (weightFactor > bestWeightFactor - accumWeightFactor)
			{
				if (weightFactor > 0.0f)
				{
					bestWeightFactor = weightFactor;
					bestTargetMarker = tm;
				}
			}
		}

		// Draws a randomly coloured 3D cross at the winning marker, visible only in the scene
		// view.
		if (bestTargetMarker != null)
		{
			float scale = 2.0f;
			Color col = new Color(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f));
			Debug.DrawLine(bestTargetMarker.vWorldPos + (Vector3.up * scale), bestTargetMarker.vWorldPos - (Vector3.up * scale), col);
			Debug.DrawLine(bestTargetMarker.vWorldPos + (Vector3.left * scale), bestTargetMarker.vWorldPos - (Vector3.left * scale), col);
			Debug.DrawLine(bestTargetMarker.vWorldPos + (Vector3.forward * scale), bestTargetMarker.vWorldPos - (Vector3.forward * scale), col);
		}

		return bestTargetMarker;
	}

	/// <summary>
	/// Returns true only when the chosen marker is a different reference. The stored score is
	/// refreshed only on a change.
	/// </summary>
	public bool UpdateEnemyTarget(GameObject ownerObj, EnemyTargetManager.Loyalty loyalty)
	{
		TargetMarker newEnemyTarget = null;
		float newEnemyTargetScore;
		GetBestTarget(ownerObj, loyalty, out newEnemyTarget, out newEnemyTargetScore);

		if (newEnemyTarget == enemyTarget)
		{
			return false;
		}

		enemyTarget = newEnemyTarget;
		enemyTargetScore = newEnemyTargetScore;

		return true;
	}

	/// <summary>
	/// Every call keeps aimingTargetPos tracking the current target. On a change, if aiming has not
	/// faded in at all (Fade exactly 0), it snaps by setting source to target and the target fade
	/// to 1. Otherwise it starts a fresh blend from the current aim point with fade 0. A null new
	/// target leaves the positions as they were.
	/// </summary>
	public void CheckForEnemyTargetChange(GameObject ownerObj, EnemyTargetManager.Loyalty loyalty)
	{
		bool changed = false;

		changed = UpdateEnemyTarget(ownerObj, loyalty);

		if (!changed)
		{
			if (enemyTarget != null)
			{
				aimingTargetPos = enemyTarget.GetPosition();
			}

			return;
		}

		if (enemyTarget != null)
		{
			aimingTargetPos = enemyTarget.GetPosition();

			if (aimingFader.Fade == 0.0f)
			{
				aimingSourcePos = aimingTargetPos;
				aimingTargetFader.Enabled = true;
				aimingTargetFader.Fade = 1.0f;
			}
			else
			{
				aimingSourcePos = aimingCurrentPos;
				aimingTargetFader.Enabled = true;
				aimingTargetFader.Fade = 0.0f;
			}
		}
	}

	/// <summary>
	/// Player-controlled members and a missing target always count as valid. Otherwise the target
	/// must pass the group's validity and facing checks.
	/// </summary>
	public bool IsEnemyTargetValid(GameObject ownerObject, bool controlled)
	{
		if (controlled)
		{
			return true;
		}

		if (enemyTarget != null && enemyTarget.gameObject != null)
		{
			if (!EnemyTargetGroup.IsTargetValid(enemyTarget.gameObject))
			{
				return false;
			}

			if (!EnemyTargetGroup.FacingTargetObject(ownerObject, enemyTarget.gameObject))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Reads enemyTarget without a null check, so callers need a current target.
	/// </summary>
	public Vector3 GetEnemyTargetPos()
	{
		return EnemyTargetGroup.GetTargetPos(enemyTarget.gameObject);
	}
}
