/*
 * Moves an owner object along the level's route sections, which it reads from LevelBuilder. It
 * keeps a source and a target positioner with a blend from 0 to 1 between them. StepRoute advances
 * the blend by speed, GetRouteLocationFromSection interpolates position, look target and yaw from
 * it, and ApplyRouteMovement plus ApplyMovement turn that location into transform motion. Choosing
 * a new target first freezes the current blended point as the source and resets the blend, so the
 * owner keeps moving without a jump. A formation offset taken from the reservation id spreads
 * squad members around the route point.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One attack stop within a section. Its positioner becomes the movement target while the section
/// requires an attack and the attack index points at this entry.
/// </summary>
public class RouteSectionAttack
{
	public int attackIndex;
	public GridLocation buildingLocation;
	public RouteSectionPositioner positioner;
}

public class RouteSection
{
	public List<RouteSectionAttack> attackInfo = new List<RouteSectionAttack>(7);
	public bool attackRequired;
	public GridLocation location = new GridLocation(-1, -1);
	public RouteSectionPositioner positioner;
}

public class RouteHandler
{
	/// <summary>
	/// The numbers matter: PlayerBaseSpawn compares them with SquadSpawnCount + 1 to order spawns,
	/// and GetFormationOffset gives Priority2 to Priority4 their own formation slots.
	/// </summary>
	public enum ReservationId
	{
		None = 0,
		Priority1 = 1,
		Priority2 = 2,
		Priority3 = 3,
		Priority4 = 4
	}

	/// <summary>
	/// Starting values kept apart from the working state, so each InitialiseRoute call restarts
	/// from them.
	/// </summary>
	private GridLocation initialGridLocation = new GridLocation(-1, -1);
	private ReservationId initialReservationId;

	private ReservationId reservationId = ReservationId.None;

	private bool active;

	private bool canMove;

	private bool runOnActive;

	private float animMoveSpeed;

	private float animMoveSpeedTarget;

	private float routeMoveSpeed;

	private float routeMoveSpeedTarget;

	private LookAtHandler lookAtHandler = new LookAtHandler();

	private LookAtHandler lookAtHandler2 = new LookAtHandler();

	private int routeSectionIndex;

	private int routeSectionAttackIndex;

	private LinearPath routeLinearPathCameraPos;

	private LinearPath routeLinearPathCameraTarget;

	/// <summary>
	/// Source, target and blend together define the current point on the route, and most methods
	/// below read or rewrite them.
	/// </summary>
	private RouteSectionPositioner positionerSource = default(RouteSectionPositioner);

	private RouteSectionPositioner positionerTarget = default(RouteSectionPositioner);

	private float positionerBlend;

	/// <summary>
	/// Changes only once a section's target has been fully reached (blend at 1).
	/// </summary>
	private GridLocation gridLocation = new GridLocation(-1, -1);

	/// <summary>
	/// The last location applied. ApplyRouteMovement replaces its position and moveYaw with the
	/// real transform before measuring how far to move.
	/// </summary>
	private RouteLocation currLocation = default(RouteLocation);

	/// <summary>
	/// When true and an Animator is given, the animator's root motion sets the route speed and its
	/// deltas are not added again. When false, the route speed blends toward its target and the
	/// animator deltas are added on top.
	/// </summary>
	private bool animDrivesRouteStep = true;

	private const float squadFormationSpacing = 1.2f;

	private const float animMoveBlendRate = 2f;

	private const float routeMoveBlendRate = 2f;

	public bool Active
	{
		get
		{
			return active;
		}
		set
		{
			active = value;
		}
	}

	public bool CanMove
	{
		get
		{
			return canMove;
		}
		set
		{
			canMove = value;
		}
	}

	public bool RunOnActive
	{
		get
		{
			return runOnActive;
		}
		set
		{
			runOnActive = value;
		}
	}

	public bool AnimDrivesRouteStep
	{
		get
		{
			return animDrivesRouteStep;
		}
		set
		{
			animDrivesRouteStep = value;
		}
	}

	public float AnimMoveSpeed
	{
		get
		{
			return animMoveSpeed;
		}
		set
		{
			animMoveSpeed = value;
		}
	}

	public float AnimMoveSpeedTarget
	{
		get
		{
			return animMoveSpeedTarget;
		}
		set
		{
			animMoveSpeedTarget = value;
		}
	}

	public float RouteMoveSpeed
	{
		get
		{
			return routeMoveSpeed;
		}
		set
		{
			routeMoveSpeed = value;
		}
	}

	public float RouteMoveSpeedTarget
	{
		get
		{
			return routeMoveSpeedTarget;
		}
		set
		{
			routeMoveSpeedTarget = value;
		}
	}

	public LookAtHandler LookAt
	{
		get
		{
			return lookAtHandler;
		}
	}

	public LookAtHandler LookAt2
	{
		get
		{
			return lookAtHandler2;
		}
	}

	public int SectionIndex
	{
		get
		{
			return routeSectionIndex;
		}
	}

	public int SectionAttackIndex
	{
		get
		{
			return routeSectionAttackIndex;
		}
	}

	/// <summary>
	/// The setter clamps to 0–1.
	/// </summary>
	public float SectionBlend
	{
		get
		{
			return positionerBlend;
		}
		set
		{
			positionerBlend = ZALVATIA.Math.Limit(value, 0f, 1f);
		}
	}

	public ReservationId Reservation
	{
		get
		{
			return reservationId;
		}
	}

	public LinearPath RouteLinearPathCameraPos
	{
		get
		{
			return routeLinearPathCameraPos;
		}
		set
		{
			routeLinearPathCameraPos = value;
		}
	}

	public LinearPath RouteLinearPathCameraTarget
	{
		get
		{
			return routeLinearPathCameraTarget;
		}
		set
		{
			routeLinearPathCameraTarget = value;
		}
	}

	/// <summary>
	/// Returns false for a null spawn. Otherwise it takes the spawn's reservation and clears the
	/// grid location to -1,-1.
	/// </summary>
	public bool Initialise(PlayerBaseSpawn playerSpawn, GameObject ownerObj)
	{
		if (playerSpawn == null)
		{
			return false;
		}
		initialReservationId = playerSpawn.initialReservationId;
		initialGridLocation = new GridLocation(-1, -1);
		return InitialiseRoute(ownerObj, true);
	}

	/// <summary>
	/// With no reservation, the formation offset is zero, so the owner sits exactly on the route
	/// point.
	/// </summary>
	public bool Initialise(GridLocation initialGridLocation, GameObject ownerObj)
	{
		initialReservationId = ReservationId.None;
		this.initialGridLocation = initialGridLocation;
		return InitialiseRoute(ownerObj, true);
	}

	/// <summary>
	/// InitRouteSection must run before the location is read so the positioners hold section 0. Yaw
	/// is in radians and is converted to degrees for the rotation. Passing false for initMoveVars
	/// keeps the current speeds and flags. Always returns true.
	/// </summary>
	public bool InitialiseRoute(GameObject ownerObj, bool initMoveVars)
	{
		InitRouteSection();
		reservationId = initialReservationId;
		gridLocation = new GridLocation(initialGridLocation.row, initialGridLocation.column);
		lookAtHandler.Initialise();
		lookAtHandler2.Initialise();
		RouteLocation location;
		if (GetRouteLocationFromSection(out location))
		{
			Vector3 formationOffset = GetFormationOffset(location);
			location.pos += formationOffset;
			if (ownerObj != null)
			{
				ownerObj.transform.position = location.pos;
				ownerObj.transform.rotation = UnityEngine.Quaternion.Euler(0f, location.yaw * 57.29578f, 0f);
			}
			if (location.hasTarget)
			{
				lookAtHandler.LookAtTargetPos = location.target;
				lookAtHandler2.LookAtTargetPos = location.target;
			}
			currLocation = location;
		}
		if (initMoveVars)
		{
			active = false;
			canMove = false;
			runOnActive = false;
			animDrivesRouteStep = true;
			animMoveSpeed = 0f;
			animMoveSpeedTarget = 0f;
			routeMoveSpeed = 0f;
			routeMoveSpeedTarget = 0f;
		}
		return true;
	}

	/// <summary>
	/// Forward is (sin yaw, 0, cos yaw), and right is forward turned a quarter turn. At yaw 0,
	/// forward is (0,0,1) and right is (1,0,0), so Priority2 gives (1.5,0,-1), Priority3 gives
	/// (0,0,-1) and Priority4 gives (-1.5,0,-1). None and Priority1 stay at the route point.
	/// </summary>
	public Vector3 GetFormationOffset(RouteLocation location)
	{
		Vector3 forward = new Vector3(Mathf.Sin(location.yaw), 0f, Mathf.Cos(location.yaw));
		Vector3 right = new Vector3(forward.z, 0f, 0f - forward.x);
		float forwardAmount;
		float sideAmount;
		switch (reservationId)
		{
		default:
			forwardAmount = 0f;
			sideAmount = 0f;
			break;
		case ReservationId.Priority2:
			forwardAmount = -1f;
			sideAmount = 1.5f;
			break;
		case ReservationId.Priority3:
			forwardAmount = -1f;
			sideAmount = 0f;
			break;
		case ReservationId.Priority4:
			forwardAmount = -1f;
			sideAmount = -1.5f;
			break;
		}
		Vector3 result = forward * forwardAmount + right * sideAmount;
		return result;
	}

	/// <summary>
	/// The order matters here: set the speed, advance the blend, turn the new location into
	/// velocities, apply them, then refresh the grid location. A null owner does nothing.
	/// </summary>
	public void UpdateRoute(GameObject ownerObj, Animator ownerAnim)
	{
		if (ownerObj == null)
		{
			return;
		}
		if (ownerAnim != null && animDrivesRouteStep)
		{
			float deltaTime = Time.deltaTime;
			float animDistance = ownerAnim.deltaPosition.magnitude;
			// For example, 0.05 units of root motion over 0.02 s gives 2.5 units/s. Setting the
			// target too stops UpdateMoveSpeed from pulling the speed away later. A zero delta
			// time gives 0 instead of dividing by zero.
			float animSpeed = ((deltaTime > 0f) ? (animDistance / deltaTime) : 0f);
			routeMoveSpeed = animSpeed;
			routeMoveSpeedTarget = animSpeed;
		}
		else
		{
			UpdateRouteMoveSpeed();
		}
		StepRoute();
		Vector3 velPos;
		Vector3 velRot;
		ApplyRouteMovement(ownerObj, out velPos, out velRot);
		ApplyMovement(ownerObj, ownerAnim, velPos, velRot);
		UpdateGridLocation();
	}

	/// <summary>
	/// The same stepping as UpdateRoute but with no transform, writing the interpolated location
	/// back through the ref argument.
	/// </summary>
	public void UpdateRouteForCamera(ref RouteLocation location)
	{
		UpdateRouteMoveSpeed();
		StepRoute();
		GetRouteLocationFromSection(out location);
		if (location.hasTarget)
		{
			lookAtHandler.LookAtTargetPos = location.target;
			lookAtHandler2.LookAtTargetPos = location.target;
		}
		currLocation = location;
		UpdateGridLocation();
	}

	/// <summary>
	/// The blend grows by distance travelled over the straight source-to-target length. At speed 3
	/// and dt 0.1 the step is 0.3, so a 6-unit section adds 0.05. A zero-length section leaves the
	/// blend unchanged, and a negative speed lowers it down to 0.
	/// </summary>
	public void StepRoute()
	{
		if (!(routeMoveSpeed == 0f))
		{
			float stepDistance = routeMoveSpeed * Time.deltaTime;
			Vector3 targetPos = positionerTarget.pos;
			Vector3 sourcePos = positionerSource.pos;
			Vector3 sectionDelta = targetPos - sourcePos;
			float sectionLength = sectionDelta.magnitude;
			if (sectionLength != 0f)
			{
				positionerBlend += stepDistance / sectionLength;
				positionerBlend = ZALVATIA.Math.Limit(positionerBlend, 0f, 1f);
			}
		}
	}

	/// <summary>
	/// Runs only after the target is reached. An out-of-range section index keeps the previous grid
	/// location.
	/// </summary>
	public void UpdateGridLocation()
	{
		if (positionerBlend < 1f)
		{
			return;
		}
		List<RouteSection> routeSections = MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
		if (routeSections == null)
		{
			return;
		}
		if (routeSectionIndex < 0 || routeSectionIndex >= routeSections.Count)
		{
			return;
		}
		RouteSection routeSection = routeSections[routeSectionIndex];
		gridLocation = routeSection.location;
	}

	/// <summary>
	/// Velocities are (desired − actual) / dt, so applying velPos·dt in ApplyMovement lands the
	/// owner on the route point and corrects any drift. A zero dt yields zero velocities. The yaw
	/// difference is taken in radians and returned in degrees per second.
	/// </summary>
	public void ApplyRouteMovement(GameObject ownerObj, out Vector3 velPos, out Vector3 velRot)
	{
		velPos = Vector3.zero;
		velRot = Vector3.zero;
		if (ownerObj == null)
		{
			return;
		}
		RouteLocation location;
		if (!GetRouteLocationFromSection(out location))
		{
			return;
		}
		Vector3 formationOffset = GetFormationOffset(location);
		location.pos += formationOffset;
		// Measuring from the real transform, not the last computed point, is what lets the
		// velocity absorb any offset added elsewhere.
		currLocation.pos = ownerObj.transform.position;
		currLocation.moveYaw = ownerObj.transform.rotation.eulerAngles.y * ((float)System.Math.PI / 180f);
		if (location.hasTarget)
		{
			lookAtHandler.LookAtTargetPos = location.target;
			lookAtHandler2.LookAtTargetPos = location.target;
		}
		float deltaTime = Time.deltaTime;
		float invDeltaTime = ((deltaTime != 0f) ? (1f / deltaTime) : 0f);
		Vector3 targetPos = location.pos;
		Vector3 currentPos = currLocation.pos;
		Vector3 moveDelta = targetPos - currentPos;
		velPos.x = moveDelta.x * invDeltaTime;
		velPos.z = moveDelta.z * invDeltaTime;
		velPos.y = moveDelta.y * invDeltaTime;
		velRot = Vector3.zero;
		velRot.y = ZALVATIA.Math.AngleDiff(currLocation.moveYaw, location.moveYaw) * 57.29578f;
		velRot.y *= invDeltaTime;
		currLocation = location;
	}

	/// <summary>
	/// With the locals fixed as they are here, the position change is velPos·dt in world axes plus
	/// any animator delta. Route rotation is applied before the animator rotation.
	/// </summary>
	protected void ApplyMovement(GameObject ownerObj, Animator ownerAnim, Vector3 velPos, Vector3 velRot)
	{
		if (ownerObj == null)
		{
			return;
		}
		bool velPosIsLocal = false;
		float deltaTime = Time.deltaTime;
		Vector3 extraPosDelta = Vector3.zero;
		float extraYaw = 0f;
		Vector3 animDeltaPos;
		Quaternion animDeltaRot;
		// When the animator drives the step, its motion is already the route speed, so adding its
		// deltas would move the owner twice.
		if (ownerAnim != null && !animDrivesRouteStep)
		{
			animDeltaPos = ownerAnim.deltaPosition;
			animDeltaRot = ownerAnim.deltaRotation;
		}
		else
		{
			animDeltaPos = Vector3.zero;
			animDeltaRot = Quaternion.identity;
		}
		Vector3 euler = velRot * deltaTime;
		euler.y += extraYaw * 57.29578f;
		ownerObj.transform.localRotation *= Quaternion.Euler(euler);
		ownerObj.transform.localRotation *= animDeltaRot;
		Vector3 posDelta = animDeltaPos;
		posDelta = ((!velPosIsLocal) ? (posDelta + velPos * deltaTime) : (posDelta + ownerObj.transform.rotation * velPos * deltaTime));
		posDelta += extraPosDelta;
		ownerObj.transform.localPosition += posDelta;
	}

	public void UpdateAnimMoveSpeed()
	{
		UpdateMoveSpeed(ref animMoveSpeed, ref animMoveSpeedTarget, 2f);
	}

	public void UpdateRouteMoveSpeed()
	{
		UpdateMoveSpeed(ref routeMoveSpeed, ref routeMoveSpeedTarget, 2f);
	}

	/// <summary>
	/// Moves linearly toward the target at blendRate units per second without overshooting. From 0
	/// toward 3 at rate 2 with dt 0.5, it goes 1, then 2, then is clamped to 3.
	/// </summary>
	private void UpdateMoveSpeed(ref float currSpeed, ref float targetSpeed, float blendRate)
	{
		if (currSpeed == targetSpeed)
		{
			return;
		}
		if (currSpeed > targetSpeed)
		{
			currSpeed = currSpeed - blendRate * Time.deltaTime;
			if (currSpeed < targetSpeed)
			{
				currSpeed = targetSpeed;
			}
		}
		else if (currSpeed < targetSpeed)
		{
			currSpeed = currSpeed + blendRate * Time.deltaTime;
			if (currSpeed > targetSpeed)
			{
				currSpeed = targetSpeed;
			}
		}
	}

	/// <summary>
	/// The first handler follows the active building's focal point (radius 4). The second follows
	/// the enemy group, or the focal point if there is no group. An ID of 0 means the point is
	/// absent. Each handler gets its override, then Update, then Disable, on every call.
	/// </summary>
	public void UpdateLookAtTargeting(EnemyTargetGroup targetGroup)
	{
		Vector3 groupPoint = Vector3.zero;
		float groupRadius = 0f;
		int groupID = 0;
		if (targetGroup.groupTargetID != 0)
		{
			groupPoint = targetGroup.groupTargetPos;
			groupRadius = targetGroup.groupTargetRadius;
			groupID = targetGroup.groupTargetID;
		}
		BuildingController activeBuilding = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
		Vector3 focalPoint = Vector3.zero;
		float focalRadius = 0f;
		int focalPointID = 0;
		if (activeBuilding != null)
		{
			GameObject focalPointObject = activeBuilding.FocalPointObject;
			if (focalPointObject != null)
			{
				focalPoint = activeBuilding.FocalPointOriginal;
				focalRadius = 4f;
				focalPointID = focalPointObject.gameObject.GetInstanceID();
			}
		}
		if (activeBuilding != null && activeBuilding.BuildingSubType() == BuildingCardDefinition.buildingSubTypeWall && groupID != 0 && focalPointID != 0)
		{
			// Bounds takes a full size, so a group radius of 2 gives extents of 1. The combined
			// box's extent length becomes the shared radius, and both handlers then aim at the
			// same merged point under an OR-ed ID.
			Bounds bounds = new Bounds(groupPoint, new Vector3(groupRadius, groupRadius, groupRadius));
			Bounds focalBounds = new Bounds(focalPoint, new Vector3(focalRadius, focalRadius, focalRadius));
			bounds.Encapsulate(focalBounds);
			int combinedID = groupID | focalPointID;
			groupPoint = bounds.center;
			groupRadius = bounds.extents.magnitude;
			groupID = combinedID;
			focalPoint = bounds.center;
			focalRadius = bounds.extents.magnitude;
			focalPointID = combinedID;
		}
		if (focalPointID != 0)
		{
			lookAtHandler.UpdateOverride(focalPoint, focalRadius, focalRadius, focalPointID);
		}
		lookAtHandler.Update();
		lookAtHandler.Disable();
		if (groupID != 0)
		{
			lookAtHandler2.UpdateOverride(groupPoint, groupRadius, groupRadius, groupID);
		}
		else if (focalPointID != 0)
		{
			lookAtHandler2.UpdateOverride(focalPoint, focalRadius, focalRadius, focalPointID);
		}
		lookAtHandler2.Update();
		lookAtHandler2.Disable();
	}

	/// <summary>
	/// Resets to section 0. The target is set from that section and then copied into the source, so
	/// at blend 0 the owner sits exactly on section 0's positioner. Null sections leave all state
	/// as it was.
	/// </summary>
	public void InitRouteSection()
	{
		List<RouteSection> routeSections = MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
		if (routeSections == null)
		{
			return;
		}
		routeSectionIndex = 0;
		routeSectionAttackIndex = 0;
		positionerSource.pos = Vector3.zero;
		positionerSource.target = Vector3.zero;
		positionerSource.rot = 0f;
		positionerSource.routeStepIndexPos = -1;
		positionerSource.routeStepIndexTarget = -1;
		positionerTarget.pos = Vector3.zero;
		positionerTarget.target = Vector3.zero;
		positionerTarget.rot = 0f;
		positionerTarget.routeStepIndexPos = -1;
		positionerTarget.routeStepIndexTarget = -1;
		positionerBlend = 0f;
		SetRouteSectionPositionerTarget();
		positionerSource = positionerTarget;
	}

	/// <summary>
	/// Scans forward from the section after the current one. With attackSectionOnly, it skips
	/// sections that need no attack. It returns null and leaves the index unchanged when nothing
	/// remains, and resets the attack index for a new section.
	/// </summary>
	public RouteSection StepRouteSection(bool attackSectionOnly)
	{
		List<RouteSection> routeSections = MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
		if (routeSections == null)
		{
			return null;
		}
		int sectionIndex = routeSectionIndex;
		while (true)
		{
			sectionIndex++;
			if (sectionIndex >= routeSections.Count)
			{
				break;
			}
			RouteSection routeSection = routeSections[sectionIndex];
			if (!attackSectionOnly || routeSection.attackRequired)
			{
				routeSectionIndex = sectionIndex;
				routeSectionAttackIndex = 0;
				SetRouteSectionPositionerTarget();
				return routeSection;
			}
		}
		return null;
	}

	/// <summary>
	/// An index equal to Count is allowed, so with two attacks the calls go 0→1 (second attack),
	/// then 1→2 (the section's own positioner). After that it does nothing.
	/// </summary>
	public void StepRouteSectionAttackIndex()
	{
		List<RouteSection> routeSections = MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
		if (routeSections == null)
		{
			return;
		}
		if (routeSectionIndex < 0 || routeSectionIndex >= routeSections.Count)
		{
			return;
		}
		RouteSection routeSection = routeSections[routeSectionIndex];
		if (routeSectionAttackIndex < 0 || routeSectionAttackIndex >= routeSection.attackInfo.Count)
		{
			return;
		}
		routeSectionAttackIndex++;
		SetRouteSectionPositionerTarget();
	}

	/// <summary>
	/// Freezes the current interpolated point as the new source, carrying the old target's path
	/// step indices. It then picks the attack positioner while one is valid, otherwise the section
	/// positioner, and restarts the blend at 0.
	/// </summary>
	public void SetRouteSectionPositionerTarget()
	{
		List<RouteSection> routeSections = MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
		if (routeSections == null)
		{
			return;
		}
		if (routeSectionIndex < 0 || routeSectionIndex >= routeSections.Count)
		{
			return;
		}
		positionerSource.pos = CalculatePos(positionerSource, positionerTarget, positionerBlend);
		positionerSource.target = CalculateTarget(positionerSource, positionerTarget, positionerBlend);
		positionerSource.rot = ZALVATIA.Math.InterpAngle(positionerSource.rot, positionerTarget.rot, positionerBlend);
		positionerSource.routeStepIndexPos = positionerTarget.routeStepIndexPos;
		positionerSource.routeStepIndexTarget = positionerTarget.routeStepIndexTarget;
		RouteSection routeSection = routeSections[routeSectionIndex];
		bool attackIndexValid = routeSectionAttackIndex >= 0 && routeSectionAttackIndex < routeSection.attackInfo.Count;
		if (routeSection.attackRequired && attackIndexValid)
		{
			positionerTarget = routeSection.attackInfo[routeSectionAttackIndex].positioner;
		}
		else
		{
			positionerTarget = routeSection.positioner;
		}
		positionerBlend = 0f;
	}

	/// <summary>
	/// Projects the camera onto the target heading and places the source on that line. At rot 0, a
	/// camera at target + (3,0,-10) projects to -10, and extraDist -2 puts the source at target +
	/// (0,0,-12). The blend and step indices are left as they are.
	/// </summary>
	public void SetPositionerSourceOffsetFromTarget(Vector3 cameraPos, float extraDist)
	{
		float rot = positionerTarget.rot;
		Vector3 direction = new Vector3(Mathf.Sin(rot), 0f, Mathf.Cos(rot));
		Vector3 cameraOffset = cameraPos - positionerTarget.pos;
		float cameraDist = Vector3.Dot(cameraOffset, direction);
		Vector3 sourceOffset = direction * (cameraDist + extraDist);
		positionerSource.pos = positionerTarget.pos + sourceOffset;
		positionerSource.rot = positionerTarget.rot;
	}

	/// <summary>
	/// The target's step indices of -1 make CalculatePos use a straight lerp to this point. The
	/// heading uses the same sin/cos yaw convention. If the point is directly above or below the
	/// source, the direction is zero and the heading becomes 0.
	/// </summary>
	public void SetRouteSectionPositionerTargetFromPos(Vector3 target)
	{
		positionerSource.pos = CalculatePos(positionerSource, positionerTarget, positionerBlend);
		positionerSource.target = CalculateTarget(positionerSource, positionerTarget, positionerBlend);
		positionerSource.rot = ZALVATIA.Math.InterpAngle(positionerSource.rot, positionerTarget.rot, positionerBlend);
		positionerSource.routeStepIndexPos = positionerTarget.routeStepIndexPos;
		positionerSource.routeStepIndexTarget = positionerTarget.routeStepIndexTarget;
		Vector3 direction = target - positionerSource.pos;
		direction.y = 0f;
		direction.Normalize();
		float heading = Mathf.Atan2(direction.x, direction.z);
		positionerTarget.pos = target;
		positionerTarget.rot = heading;
		positionerTarget.routeStepIndexPos = -1;
		positionerTarget.routeStepIndexTarget = -1;
		positionerTarget.target = CalculateTarget(positionerSource, positionerTarget, 1f);
		positionerBlend = 0f;
	}

	/// <summary>
	/// Always succeeds. Pitch is 0, and moveYaw equals the interpolated yaw.
	/// </summary>
	public bool GetRouteLocationFromSection(out RouteLocation location)
	{
		location.pos = CalculatePos(positionerSource, positionerTarget, positionerBlend);
		location.target = CalculateTarget(positionerSource, positionerTarget, positionerBlend);
		location.yaw = ZALVATIA.Math.InterpAngle(positionerSource.rot, positionerTarget.rot, positionerBlend);
		location.pitch = 0f;
		location.moveYaw = location.yaw;
		location.hasTarget = true;
		return true;
	}

	/// <summary>
	/// A straight-line distance from the current blended position, even when the position follows
	/// the camera path.
	/// </summary>
	public float GetDistanceToTargetPositioner()
	{
		Vector3 currentPos = CalculatePos(positionerSource, positionerTarget, positionerBlend);
		Vector3 targetPos = positionerTarget.pos;
		float distance = (targetPos - currentPos).magnitude;
		return distance;
	}

	/// <summary>
	/// With a camera path and both step indices valid, the length is the difference of their
	/// distances along the path. Otherwise it is the straight distance between the two positioner
	/// positions.
	/// </summary>
	public float GetSectionPathLength()
	{
		int sourceStepIndex = positionerSource.routeStepIndexPos;
		int targetStepIndex = positionerTarget.routeStepIndexPos;
		if (routeLinearPathCameraPos != null && sourceStepIndex >= 0 && targetStepIndex >= 0)
		{
			LinearPath linearPath = routeLinearPathCameraPos;
			float totalLength = linearPath.TotalLength();
			if (sourceStepIndex >= 0 && targetStepIndex >= 0)
			{
				float sourcePathDist = linearPath.LengthToSegment(sourceStepIndex);
				float targetPathDist = linearPath.LengthToSegment(targetStepIndex);
				float sectionLength = targetPathDist - sourcePathDist;
				return sectionLength;
			}
			if (sourceStepIndex >= 0)
			{
				float sourceSegmentDist = linearPath.LengthToSegment(sourceStepIndex);
				float sourceFraction = ((totalLength != 0f) ? (sourceSegmentDist / totalLength) : 0f);
				Vector3 sourcePathPos = linearPath.Position(sourceFraction);
				Vector3 targetPositionerPos = positionerTarget.pos;
				float pathToTargetDist = (targetPositionerPos - sourcePathPos).magnitude;
				return pathToTargetDist;
			}
			float targetSegmentDist = linearPath.LengthToSegment(targetStepIndex);
			float targetFraction = ((totalLength != 0f) ? (targetSegmentDist / totalLength) : 0f);
			Vector3 targetPathPos = linearPath.Position(targetFraction);
			Vector3 sourcePositionerPos = positionerSource.pos;
			float sourceToPathDist = (targetPathPos - sourcePositionerPos).magnitude;
			return sourceToPathDist;
		}
		Vector3 targetPos = positionerTarget.pos;
		Vector3 sourcePos = positionerSource.pos;
		return (targetPos - sourcePos).magnitude;
	}

	/// <summary>
	/// On the path, it blends the two along-path distances by positionerBlend and samples at that
	/// fraction of the total length. For example, 10 and 30 at blend 0.5 give 20, which is fraction
	/// 0.2 of a 100-unit path. Otherwise it lerps the positions by blend.
	/// </summary>
	public Vector3 CalculatePos(RouteSectionPositioner rspSource, RouteSectionPositioner rspTarget, float blend)
	{
		int sourceStepIndex = rspSource.routeStepIndexPos;
		int targetStepIndex = rspTarget.routeStepIndexPos;
		if (routeLinearPathCameraPos != null && sourceStepIndex >= 0 && targetStepIndex >= 0)
		{
			LinearPath linearPath = routeLinearPathCameraPos;
			float totalLength = linearPath.TotalLength();
			if (sourceStepIndex >= 0 && targetStepIndex >= 0)
			{
				float sourcePathDist = linearPath.LengthToSegment(sourceStepIndex);
				float targetPathDist = linearPath.LengthToSegment(targetStepIndex);
				float blendedPathDist = Mathf.Lerp(sourcePathDist, targetPathDist, positionerBlend);
				float blendedFraction = ((totalLength != 0f) ? (blendedPathDist / totalLength) : 0f);
				return linearPath.Position(blendedFraction);
			}
			if (sourceStepIndex >= 0)
			{
				float sourceSegmentDist = linearPath.LengthToSegment(sourceStepIndex);
				float sourceFraction = ((totalLength != 0f) ? (sourceSegmentDist / totalLength) : 0f);
				return Vector3.Lerp(linearPath.Position(sourceFraction), rspTarget.pos, blend);
			}
			float targetSegmentDist = linearPath.LengthToSegment(targetStepIndex);
			float targetFraction = ((totalLength != 0f) ? (targetSegmentDist / totalLength) : 0f);
			return Vector3.Lerp(rspSource.pos, linearPath.Position(targetFraction), blend);
		}
		return Vector3.Lerp(rspSource.pos, rspTarget.pos, blend);
	}

	/// <summary>
	/// The look point is 5 units ahead along the yaw and 6 units up, so yaw 0 at the origin gives
	/// (0,6,5).
	/// </summary>
	public Vector3 CalculateTarget(RouteSectionPositioner rspSource, RouteSectionPositioner rspTarget, float blend)
	{
		Vector3 position = CalculatePos(rspSource, rspTarget, blend);
		float yaw = ZALVATIA.Math.InterpAngle(rspSource.rot, rspTarget.rot, blend);
		Vector3 forward = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
		Vector3 result = position + forward * 5f + Vector3.up * 6f;
		return result;
	}
}
