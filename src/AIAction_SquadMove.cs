using UnityEngine;

/// <summary>
/// Moves the controlled squad member sideways at its cover point: while the screen is held, the
/// touch is cast onto the member's ground plane, clamped, and the member strafes there at
/// moveSpeed, keeping its facing.
/// </summary>
public class AIAction_SquadMove : AIAction_SquadMember
{
	public float moveSpeed = 6f;

	/// <summary>
	/// Within this distance (XZ) the member counts as arrived.
	/// </summary>
	public float arriveDistance = 0.2f;

	protected Vector3 vTargetPosition = Vector3.zero;

	protected float dist2target;

	private bool hasTarget;

	protected override int EvaluateWeight()
	{
		return MoveBaseEvaulation();
	}

	/// <summary>
	/// MOVETO while the controlled member, alive and standing at a cover point in section play,
	/// is away from its target; 0 otherwise. A held touch sets a new target each evaluation.
	/// </summary>
	protected int MoveBaseEvaulation()
	{
		if (!IsActiveSquadMember() || !ownerBrain.iAmActive || ownerBrain.isDead())
		{
			hasTarget = false;
			return 0;
		}

		if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() != GunSquadGameController.GameMode.SectionPlay)
		{
			hasTarget = false;
			return 0;
		}

		RouteHandler routeHandler = ownerBrain.GetRouteHandler();
		if (routeHandler != null && routeHandler.RunOnActive)
		{
			hasTarget = false;
			return 0;
		}

		if (AIBrain.Press(0) && !HUD_3DPressHandling.mouseOverButton())
		{
			Vector3 vPosition;
			if (ScreenToGround(GetTouchPosition(), out vPosition))
			{
				vTargetPosition = ClampTargetPosition(vPosition);
				hasTarget = true;
			}
		}

		if (!hasTarget)
		{
			dist2target = 0f;
			return 0;
		}

		Vector3 offset = vTargetPosition - ownerBrain.transform.position;
		offset.y = 0f;
		dist2target = offset.magnitude;

		if (dist2target <= arriveDistance)
		{
			hasTarget = false;
			StopStrafeAnimations();
			return 0;
		}

		return (int)ActionWeights.MOVETO;
	}

	protected CameraManager.ShooterCamMode GetCameraMode()
	{
		return MonoSingletonAuto<CameraManager>.Instance.ShooterCameraMode;
	}

	protected virtual Vector3 GetTouchPosition()
	{
		return AIBrain.PressPosition(0);
	}

	protected virtual Vector3 ClampTargetPosition(Vector3 vPosition)
	{
		return vPosition;
	}

	/// <summary>
	/// Casts a screen point onto the horizontal plane through the member's feet.
	/// </summary>
	private bool ScreenToGround(Vector3 screenPos, out Vector3 vPosition)
	{
		vPosition = ownerBrain.transform.position;
		Camera mainCamera = CameraManager.GetMainCamera();
		if (mainCamera == null)
		{
			return false;
		}

		Ray ray = mainCamera.ScreenPointToRay(screenPos);
		Plane ground = new Plane(Vector3.up, ownerBrain.transform.position);
		float distance;
		if (!ground.Raycast(ray, out distance))
		{
			return false;
		}

		vPosition = ray.GetPoint(distance);
		return true;
	}

	/// <summary>
	/// Point of the segment from a to b nearest p.
	/// </summary>
	protected Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 p)
	{
		Vector3 ab = b - a;
		float lengthSquared = ab.sqrMagnitude;
		if (lengthSquared <= 0f)
		{
			return a;
		}

		float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSquared);
		return a + ab * t;
	}

	/// <summary>
	/// Strafes towards the target without turning; DirLR and DirFB give the step in the member's
	/// own axes.
	/// </summary>
	public override void BrainActiveUpdate()
	{
		Transform ownerTransform = ownerBrain.transform;
		Vector3 offset = vTargetPosition - ownerTransform.position;
		offset.y = 0f;
		float distance = offset.magnitude;
		if (distance <= 0f)
		{
			return;
		}

		float step = Mathf.Min(moveSpeed * Time.deltaTime, distance);
		Vector3 direction = offset / distance;
		ownerTransform.position += direction * step;

		if (ownerBrain.ownerAnim != null)
		{
			Vector3 localDirection = ownerTransform.InverseTransformDirection(direction);
			ownerBrain.ownerAnim.SetFloat(animVAR_DirLR, localDirection.x);
			ownerBrain.ownerAnim.SetFloat(animVAR_DirFB, localDirection.z);
			ownerBrain.ownerAnim.SetFloat(animVAR_StrafeDir, Mathf.Sign(localDirection.x));
		}
	}

	/// <summary>
	/// A new cover point drops any target left from the last one.
	/// </summary>
	public override void OnNewCoverPoint(BuildingController buildingController)
	{
		base.OnNewCoverPoint(buildingController);
		hasTarget = false;
		dist2target = 0f;
		vTargetPosition = ownerBrain.transform.position;
	}

	public override string ActionName()
	{
		return "AIAction_SquadMove";
	}

	public override string ActionTokenName()
	{
		return "squadmove";
	}
}
