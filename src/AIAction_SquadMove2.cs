/*
 * A squad-member move action that works only under the Shallow and vehicle camera modes and clamps
 * its move target onto a line segment. The segment is built around a shared marker Transform found
 * in the active building whenever the active squad member gets a new cover point. In Shallow mode
 * the segment's ends are moved to where the screen's left and right edges meet the brain's ground
 * plane.
 */
using UnityEngine;

public class AIAction_SquadMove2 : AIAction_SquadMove
{
	/// <summary>
	/// Static, so every instance of this action clamps against the same marker, and only the active
	/// squad member refreshes it.
	/// </summary>
	private static Transform clampObject = null;
	private float clampDist = 10f;
	private bool clampToScreen = true;
	
	protected override int EvaluateWeight()
	{
		// Below half time scale the action gets weight 0 and never competes.
		if (Time.timeScale < 0.5f)
		{
			return 0;
		}
		// EvaluateWeight sets the clamp settings, so ClampTargetPosition uses whatever the latest
		// evaluation chose.
		switch (GetCameraMode())
		{
			case CameraManager.ShooterCamMode.Shallow:
				clampDist = 10f;
				clampToScreen = true;
				break;
			case CameraManager.ShooterCamMode.VehicleAir:
			case CameraManager.ShooterCamMode.VehicleGround:
				clampDist = 6f;
				clampToScreen = false;
				break;
			default:
				return 0;
		}
		return MoveBaseEvaulation();
	}
	
	private void FindClampObject()
	{
		BuildingController build = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
		clampObject	= Helper.FindInChildren<Transform>(build,"ClampObject_Player");
	}
	
	public override void OnNewCoverPoint(BuildingController buildingController)
	{
		base.OnNewCoverPoint(buildingController);
		if (IsActiveSquadMember())
		{
			FindClampObject();
		}
	}
	
	/// <summary>
	/// When the owner building is destroyed or being destroyed, x is forced to screen centre. If
	/// GetSquadPositionerScreenPos fails, that centred x is kept and only y is zeroed below.
	/// </summary>
	protected override Vector3 GetTouchPosition()
	{
		Vector3 v = AIBrain.PressPosition(0);
		if (ownerBrain && ownerBrain.ownerBuilding)
		{
			if (ownerBrain.ownerBuilding.Destroyed || ownerBrain.ownerBuilding.Destroying)
			{
				v.x = Screen.width / 2;
				if (GetSquadPositionerScreenPos(ref v)) {
					return v;
				}
			}
		}
		v.y = 0;
		return v;
	}
	
	protected override Vector3 ClampTargetPosition(Vector3 vPosition)
	{
		if (clampObject == null) {
			return vPosition;
		}
		// Without screen clamping the segment is 2 × clampDist wide, centred on the marker along
		// its right axis: 12 units in vehicle modes.
		Vector3 vLeft = clampObject.position - clampObject.right * clampDist;
		Vector3 vRight = clampObject.position + clampObject.right * clampDist;
		Debug.DrawLine(clampObject.position - clampObject.right * clampDist,clampObject.position + clampObject.right * clampDist, Color.red);

		if (clampToScreen)
		{
			Camera mainCamera = CameraManager.GetMainCamera();
			if (mainCamera == null) {
				return vPosition;
			}
			Vector3 vScreenPos = mainCamera.WorldToScreenPoint(clampObject.position);
			Plane p = new Plane(Vector3.up,ownerBrain.transform.position);
			float fDist = -1f;
			// Uses the marker's screen height but the left screen edge, so the ray meets the
			// horizontal plane at the owner's height on the visible left limit.
			vScreenPos.x = 0f;
			Ray r = mainCamera.ScreenPointToRay(vScreenPos);
			
			if (p.Raycast(r, out fDist)) {
				vLeft = r.GetPoint(fDist);
			} else {
				return vPosition;
			}
			
			vScreenPos.x = Screen.width;
			r = mainCamera.ScreenPointToRay(vScreenPos);
			if (p.Raycast(r, out fDist)) {
				vRight = r.GetPoint(fDist);
			} else {
				return vPosition;
			}
		}
		
		// Also stores the result in vTargetPosition as well as returning it.
		vTargetPosition = ClosestPointOnLine(vLeft, vRight, vPosition);
		
		Debug.DrawLine(vLeft, vRight, Color.red);
		Debug.DrawLine(vLeft,vLeft + Vector3.up * 5f, Color.yellow);
		Debug.DrawLine(vRight,vRight + Vector3.up * 5f, Color.green);
		return vTargetPosition;
	}
    
    public override string ActionName()
    {
        return "AIAction_SquadMove2";
    }
    
    public override string ActionTokenName()
    {
        return "squadmove2";
    }
    
    public override string ActionStatus()
    {
        return string.Format("{0} dist {1}",base.ActionStatus(),dist2target);
    }
}
