using System.Collections.Generic;
using UnityEngine;

public class RouteSectionAttack
{
	public int attackIndex;
	public GridLocation buildingLocation;
	public RouteSectionPositioner positioner;
}

public class RouteSection
{
	/// <summary>
	/// Capacity is only a preallocation hint; the list can hold any number of attacks.
	/// </summary>
	public List<RouteSectionAttack> attackInfo = new List<RouteSectionAttack>(7);
	public bool attackRequired;
	public GridLocation location = new GridLocation(-1, -1);
	public RouteSectionPositioner positioner;
}

/// <summary>
/// Moves one squad member or camera along the level's route sections by blending from a source
/// positioner to a target positioner (0 = source, 1 = target).
/// </summary>
public class RouteHandler
{
	/// <summary>
	/// The numeric values are used both as spawn order (1 spawns first) and as the formation slot.
	/// </summary>
	public enum ReservationId
	{
		None = 0,
		Priority1 = 1,
		Priority2 = 2,
		Priority3 = 3,
		Priority4 = 4
	}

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

	private RouteSectionPositioner positionerSource = default(RouteSectionPositioner);

	private RouteSectionPositioner positionerTarget = default(RouteSectionPositioner);

	private float positionerBlend;

	private GridLocation gridLocation = new GridLocation(-1, -1);

	private RouteLocation currLocation = default(RouteLocation);

	private bool animDrivesRouteStep = true;

	/// <summary>
	/// Declared but not read here; formation offsets are written out in GetFormationOffset.
	/// </summary>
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
	/// Clamped to 0..1, the same range StepRoute keeps positionerBlend in.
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

	public bool Initialise(GridLocation initialGridLocation, GameObject ownerObj)
	{
		initialReservationId = ReservationId.None;
		this.initialGridLocation = initialGridLocation;
		return InitialiseRoute(ownerObj, true);
	}

	/// <summary>
	/// The route section has to be set up before the formation offset is read, because the offset
	/// depends on the current yaw. reservationId also has to be assigned before GetFormationOffset.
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
	/// Returns the offset in world space: forward (sin yaw, 0, cos yaw) times a forward amount,
	/// plus right (fwd.z, 0, -fwd.x) times a side amount. Priority1 and None sit on the route
	/// point. Slots 2 to 4 sit one unit behind: 1.5 to the right, centred, and 1.5 to the left. At
	/// yaw 0, Priority2 gives (1.5, 0, -1).
	/// </summary>
	public Vector3 GetFormationOffset(RouteLocation location)
	{
		Vector3 vector = new Vector3(Mathf.Sin(location.yaw), 0f, Mathf.Cos(location.yaw));
		Vector3 vector2 = new Vector3(vector.z, 0f, 0f - vector.x);
		float num;
		float num2;
		switch (reservationId)
		{
		default:
			num = 0f;
			num2 = 0f;
			break;
		case ReservationId.Priority2:
			num = -1f;
			num2 = 1.5f;
			break;
		case ReservationId.Priority3:
			num = -1f;
			num2 = 0f;
			break;
		case ReservationId.Priority4:
			num = -1f;
			num2 = -1.5f;
			break;
		}
		Vector3 result = vector * num + vector2 * num2;
		return result;
	}

	public void UpdateRoute(GameObject ownerObj, Animator ownerAnim)
	{
		if (ownerObj == null)
		{
			return;
		}
		// With the animator driving, the route advances at the animator's own speed (metres per
		// second from deltaPosition), so feet and path stay in step.
		if (ownerAnim != null && animDrivesRouteStep)
		{
			float deltaTime = Time.deltaTime;
			float magnitude = ownerAnim.deltaPosition.magnitude;
			float num = ((deltaTime > 0f) ? (magnitude / deltaTime) : 0f);
			routeMoveSpeed = num;
			routeMoveSpeedTarget = num;
		}
		else
		{
			UpdateRouteMoveSpeed();
		}
		// Advance the blend first, then move toward the new point, then check whether the section
		// has been reached.
		StepRoute();
		Vector3 velPos;
		Vector3 velRot;
		ApplyRouteMovement(ownerObj, out velPos, out velRot);
		ApplyMovement(ownerObj, ownerAnim, velPos, velRot);
		UpdateGridLocation();
	}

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
	/// Turns speed into a change of blend. For example, 3 m/s for 0.1 s on a 6 m section adds 0.05.
	/// A zero-length section never advances.
	/// </summary>
	public void StepRoute()
	{
		if (!(routeMoveSpeed == 0f))
		{
			float num = routeMoveSpeed * Time.deltaTime;
			Vector3 pos = positionerTarget.pos;
			Vector3 pos2 = positionerSource.pos;
			Vector3 vector = pos - pos2;
			float magnitude = vector.magnitude;
			if (magnitude != 0f)
			{
				positionerBlend += num / magnitude;
				positionerBlend = ZALVATIA.Math.Limit(positionerBlend, 0f, 1f);
			}
		}
	}

	/// <summary>
	/// The grid cell only changes once the target positioner is fully reached (blend 1).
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
		// Velocity is measured from the transform's real pose rather than the last computed point,
		// so any drift is corrected in a single frame.
		currLocation.pos = ownerObj.transform.position;
		currLocation.moveYaw = ownerObj.transform.rotation.eulerAngles.y * ((float)System.Math.PI / 180f);
		if (location.hasTarget)
		{
			lookAtHandler.LookAtTargetPos = location.target;
			lookAtHandler2.LookAtTargetPos = location.target;
		}
		float deltaTime = Time.deltaTime;
		// A zero deltaTime gives zero velocity instead of dividing by zero.
		float num = ((deltaTime != 0f) ? (1f / deltaTime) : 0f);
		Vector3 pos = location.pos;
		Vector3 pos2 = currLocation.pos;
		Vector3 vector = pos - pos2;
		velPos.x = vector.x * num;
		velPos.z = vector.z * num;
		velPos.y = vector.y * num;
		velRot = Vector3.zero;
		// Yaw difference converted from radians to degrees per second, because Quaternion.Euler
		// takes degrees.
		velRot.y = ZALVATIA.Math.AngleDiff(currLocation.moveYaw, location.moveYaw) * 57.29578f;
		velRot.y *= num;
		currLocation = location;
	}

	protected void ApplyMovement(GameObject ownerObj, Animator ownerAnim, Vector3 velPos, Vector3 velRot)
	{
		if (ownerObj == null)
		{
			return;
		}
		bool flag = false;
		float deltaTime = Time.deltaTime;
		Vector3 vector = Vector3.zero;
		float num = 0f;
		Vector3 vector2;
		Quaternion quaternion;
		// Animator deltas are added only when the route step is not driven by the animator;
		// otherwise the same motion would be applied twice.
		if (ownerAnim != null && !animDrivesRouteStep)
		{
			vector2 = ownerAnim.deltaPosition;
			quaternion = ownerAnim.deltaRotation;
		}
		else
		{
			vector2 = Vector3.zero;
			quaternion = Quaternion.identity;
		}
		Vector3 euler = velRot * deltaTime;
		euler.y += num * 57.29578f;
		ownerObj.transform.localRotation *= Quaternion.Euler(euler);
		ownerObj.transform.localRotation *= quaternion;
		Vector3 vector3 = vector2;
		vector3 = ((!flag) ? (vector3 + velPos * deltaTime) : (vector3 + ownerObj.transform.rotation * velPos * deltaTime));
		vector3 += vector;
		ownerObj.transform.localPosition += vector3;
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
	/// Moves currSpeed toward targetSpeed by blendRate units per second and never overshoots. At
	/// rate 2, going from 0 to 5 takes 2.5 s.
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
	/// The first handler looks at the active building's focal point. The second looks at the enemy
	/// group, or at the building if there is no group.
	/// </summary>
	public void UpdateLookAtTargeting(EnemyTargetGroup targetGroup)
	{
		Vector3 point = Vector3.zero;
		float radius = 0f;
		int num = 0;
		if (targetGroup.groupTargetID != 0)
		{
			point = targetGroup.groupTargetPos;
			radius = targetGroup.groupTargetRadius;
			num = targetGroup.groupTargetID;
		}
		BuildingController activeBuilding = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
		Vector3 point2 = Vector3.zero;
		float radius2 = 0f;
		int num2 = 0;
		if (activeBuilding != null)
		{
			GameObject focalPointObject = activeBuilding.FocalPointObject;
			if (focalPointObject != null)
			{
				point2 = activeBuilding.FocalPointOriginal;
				radius2 = 4f;
				num2 = focalPointObject.gameObject.GetInstanceID();
			}
		}
		// For a wall with both targets present, both handlers share one bounding volume that
		// covers both. Its id is the OR of the two ids, so it stays nonzero.
		if (activeBuilding != null && activeBuilding.BuildingSubType() == BuildingCardDefinition.buildingSubTypeWall && num != 0 && num2 != 0)
		{
			Bounds bounds = new Bounds(point, new Vector3(radius, radius, radius));
			Bounds b = new Bounds(point2, new Vector3(radius2, radius2, radius2));
			bounds.Encapsulate(b);
			int num3 = num | num2;
			point = bounds.center;
			radius = bounds.extents.magnitude;
			num = num3;
			point2 = bounds.center;
			radius2 = bounds.extents.magnitude;
			num2 = num3;
		}
		if (num2 != 0)
		{
			lookAtHandler.UpdateOverride(point2, radius2, radius2, num2);
		}
		lookAtHandler.Update();
		lookAtHandler.Disable();
		if (num != 0)
		{
			lookAtHandler2.UpdateOverride(point, radius, radius, num);
		}
		else if (num2 != 0)
		{
			lookAtHandler2.UpdateOverride(point2, radius2, radius2, num2);
		}
		lookAtHandler2.Update();
		lookAtHandler2.Disable();
	}

	/// <summary>
	/// Source is set equal to target, so the route starts at the first section with nothing to
	/// blend.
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
	/// Advances to the next section, or to the next one that needs an attack if asked. Returns null
	/// at the end and leaves the index unchanged.
	/// </summary>
	public RouteSection StepRouteSection(bool attackSectionOnly)
	{
		List<RouteSection> routeSections = MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
		if (routeSections == null)
		{
			return null;
		}
		int num = routeSectionIndex;
		while (true)
		{
			num++;
			if (num >= routeSections.Count)
			{
				break;
			}
			RouteSection routeSection = routeSections[num];
			if (!attackSectionOnly || routeSection.attackRequired)
			{
				routeSectionIndex = num;
				routeSectionAttackIndex = 0;
				SetRouteSectionPositionerTarget();
				return routeSection;
			}
		}
		return null;
	}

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
		// The index may reach attackInfo.Count. SetRouteSectionPositionerTarget then falls back to
		// the section's own positioner.
		routeSectionAttackIndex++;
		SetRouteSectionPositionerTarget();
	}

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
		// The current blended pose becomes the new source, so changing target mid-blend doesn't
		// snap.
		positionerSource.pos = CalculatePos(positionerSource, positionerTarget, positionerBlend);
		positionerSource.target = CalculateTarget(positionerSource, positionerTarget, positionerBlend);
		positionerSource.rot = ZALVATIA.Math.InterpAngle(positionerSource.rot, positionerTarget.rot, positionerBlend);
		positionerSource.routeStepIndexPos = positionerTarget.routeStepIndexPos;
		positionerSource.routeStepIndexTarget = positionerTarget.routeStepIndexTarget;
		RouteSection routeSection = routeSections[routeSectionIndex];
		bool flag = routeSectionAttackIndex >= 0 && routeSectionAttackIndex < routeSection.attackInfo.Count;
		if (routeSection.attackRequired && flag)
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
	/// Puts the source on the target's heading line at the camera's projected distance plus
	/// extraDist, facing the same way as the target.
	/// </summary>
	public void SetPositionerSourceOffsetFromTarget(Vector3 cameraPos, float extraDist)
	{
		float rot = positionerTarget.rot;
		Vector3 direction = new Vector3(Mathf.Sin(rot), 0f, Mathf.Cos(rot));
		Vector3 lhs = cameraPos - positionerTarget.pos;
		float num = Vector3.Dot(lhs, direction);
		Vector3 vector = direction * (num + extraDist);
		positionerSource.pos = positionerTarget.pos + vector;
		positionerSource.rot = positionerTarget.rot;
	}

	public void SetRouteSectionPositionerTargetFromPos(Vector3 target)
	{
		positionerSource.pos = CalculatePos(positionerSource, positionerTarget, positionerBlend);
		positionerSource.target = CalculateTarget(positionerSource, positionerTarget, positionerBlend);
		positionerSource.rot = ZALVATIA.Math.InterpAngle(positionerSource.rot, positionerTarget.rot, positionerBlend);
		positionerSource.routeStepIndexPos = positionerTarget.routeStepIndexPos;
		positionerSource.routeStepIndexTarget = positionerTarget.routeStepIndexTarget;
		Vector3 vector = target - positionerSource.pos;
		vector.y = 0f;
		vector.Normalize();
		// Heading uses the convention yaw = atan2(x, z), matching the sin/cos forward vectors used
		// elsewhere.
		float num = Mathf.Atan2(vector.x, vector.z);
		positionerTarget.pos = target;
		positionerTarget.rot = num;
		// With index -1 the blend is a straight line rather than following the linear path.
		positionerTarget.routeStepIndexPos = -1;
		positionerTarget.routeStepIndexTarget = -1;
		positionerTarget.target = CalculateTarget(positionerSource, positionerTarget, 1f);
		positionerBlend = 0f;
	}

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

	public float GetDistanceToTargetPositioner()
	{
		Vector3 a = CalculatePos(positionerSource, positionerTarget, positionerBlend);
		Vector3 pos = positionerTarget.pos;
		float magnitude = (pos - a).magnitude;
		return magnitude;
	}

	public float GetSectionPathLength()
	{
		int routeStepIndexPos = positionerSource.routeStepIndexPos;
		int routeStepIndexPos2 = positionerTarget.routeStepIndexPos;
		if (routeLinearPathCameraPos != null && routeStepIndexPos >= 0 && routeStepIndexPos2 >= 0)
		{
			LinearPath linearPath = routeLinearPathCameraPos;
			float num = linearPath.TotalLength();
			if (routeStepIndexPos >= 0 && routeStepIndexPos2 >= 0)
			{
				float num2 = linearPath.LengthToSegment(routeStepIndexPos);
				float num3 = linearPath.LengthToSegment(routeStepIndexPos2);
				float num4 = num3 - num2;
				return num4;
			}
			if (routeStepIndexPos >= 0)
			{
				float num5 = linearPath.LengthToSegment(routeStepIndexPos);
				float s = ((num != 0f) ? (num5 / num) : 0f);
				Vector3 vector = linearPath.Position(s);
				Vector3 pos = positionerTarget.pos;
				float magnitude = (pos - vector).magnitude;
				return magnitude;
			}
			float num6 = linearPath.LengthToSegment(routeStepIndexPos2);
			float s2 = ((num != 0f) ? (num6 / num) : 0f);
			Vector3 vector2 = linearPath.Position(s2);
			Vector3 pos2 = positionerSource.pos;
			float magnitude2 = (vector2 - pos2).magnitude;
			return magnitude2;
		}
		Vector3 pos3 = positionerTarget.pos;
		Vector3 pos4 = positionerSource.pos;
		return (pos3 - pos4).magnitude;
	}

	public Vector3 CalculatePos(RouteSectionPositioner rspSource, RouteSectionPositioner rspTarget, float blend)
	{
		int routeStepIndexPos = rspSource.routeStepIndexPos;
		int routeStepIndexPos2 = rspTarget.routeStepIndexPos;
		// Both positioners must be on the path to follow it. The later branches handle mixed cases
		// and apply only if that condition is relaxed.
		if (routeLinearPathCameraPos != null && routeStepIndexPos >= 0 && routeStepIndexPos2 >= 0)
		{
			LinearPath linearPath = routeLinearPathCameraPos;
			float num = linearPath.TotalLength();
			if (routeStepIndexPos >= 0 && routeStepIndexPos2 >= 0)
			{
				float num2 = linearPath.LengthToSegment(routeStepIndexPos);
				float num3 = linearPath.LengthToSegment(routeStepIndexPos2);
				// This uses the positionerBlend field, not the blend parameter, so on this branch
				// the blend argument is ignored.
				float num4 = Mathf.Lerp(num2, num3, positionerBlend);
				float s = ((num != 0f) ? (num4 / num) : 0f);
				return linearPath.Position(s);
			}
			if (routeStepIndexPos >= 0)
			{
				float num5 = linearPath.LengthToSegment(routeStepIndexPos);
				float s2 = ((num != 0f) ? (num5 / num) : 0f);
				return Vector3.Lerp(linearPath.Position(s2), rspTarget.pos, blend);
			}
			float num6 = linearPath.LengthToSegment(routeStepIndexPos2);
			float s3 = ((num != 0f) ? (num6 / num) : 0f);
			return Vector3.Lerp(rspSource.pos, linearPath.Position(s3), blend);
		}
		return Vector3.Lerp(rspSource.pos, rspTarget.pos, blend);
	}

	public Vector3 CalculateTarget(RouteSectionPositioner rspSource, RouteSectionPositioner rspTarget, float blend)
	{
		Vector3 a = CalculatePos(rspSource, rspTarget, blend);
		float f = ZALVATIA.Math.InterpAngle(rspSource.rot, rspTarget.rot, blend);
		Vector3 vector = new Vector3(Mathf.Sin(f), 0f, Mathf.Cos(f));
		// The look target is 5 units ahead along the heading and 6 units up.
		Vector3 result = a + vector * 5f + Vector3.up * 6f;
		return result;
	}
}
