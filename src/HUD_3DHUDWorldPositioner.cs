using UnityEngine;

/// <summary>
/// Places a 3D HUD object over a point of the level (worldTargetPosition plus worldTargetAdjust, as
/// the main camera sees it), moved by screenPosAdjust in pixels. A normalisedScale above zero sets
/// the object's scale.
/// </summary>
public class HUD_3DHUDWorldPositioner : HUD_3DHUDPositioner
{
	public Vector3 worldTargetPosition = Vector3.zero;
	public Vector3 worldTargetAdjust = Vector3.zero;
	public float normalisedScale = 0.0f;

	protected override void LateUpdate()
	{
		if (normalisedScale > 0.0f)
		{
			transform.localScale = Vector3.one * normalisedScale;
		}
		base.LateUpdate();
	}

	public override Vector3 ScreenPos()
	{
		Camera mainCamera = CameraManager.GetMainCamera();
		if (mainCamera == null)
		{
			return base.ScreenPos();
		}
		Vector3 screen = mainCamera.WorldToScreenPoint(worldTargetPosition + worldTargetAdjust);
		screen.z = 0.0f;
		return screen + screenPosAdjust;
	}

	/// <summary>
	/// Sets the point to follow; with snap the object moves to it now, else on its next update.
	/// </summary>
	public void SetWorldTargetPositionAndUpdate(Vector3 position, bool snap)
	{
		worldTargetPosition = position;
		if (snap)
		{
			UpdatePosition();
		}
	}
}
