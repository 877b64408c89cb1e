using UnityEngine;

/// <summary>
/// Places a 3D HUD object on the HUD camera at a point of the screen: its anchor (a fraction of the
/// screen's width and height) plus screenPosAdjust in pixels, depth in front of the camera. The
/// anchor's pixels are worked out on Start, and again on a ForcedUpdate with
/// forcedUpdate_UpdateAnchors. The object follows each frame unless manualUpdate is set, when only
/// ForcedUpdate moves it.
/// </summary>
public class HUD_3DHUDPositioner : MonoBehaviour
{
	public Vector2 screenAnchor = new Vector2(0.5f, 0.5f);
	public Vector3 screenPosAdjust = Vector3.zero;
	public float depth = 5.0f;

	public bool manualUpdate = false;
	public bool forcedUpdate_InitialiseLayout = true;
	public bool forcedUpdate_UpdateAnchors = true;

	private Vector3 anchorScreenPos;

	protected virtual void Start()
	{
		UpdateAnchors();
	}

	protected virtual void LateUpdate()
	{
		if (!manualUpdate)
		{
			UpdatePosition();
		}
	}

	/// <summary>
	/// Where the object shows on the screen, in pixels.
	/// </summary>
	public virtual Vector3 ScreenPos()
	{
		return anchorScreenPos + screenPosAdjust;
	}

	/// <summary>
	/// Moves the object now; lays out its UI first with forcedUpdate_InitialiseLayout.
	/// </summary>
	public void ForcedUpdate()
	{
		if (forcedUpdate_UpdateAnchors)
		{
			UpdateAnchors();
		}
		if (forcedUpdate_InitialiseLayout)
		{
			foreach (UIRoot root in GetComponentsInChildren<UIRoot>(true))
			{
				root.ForceUpdate();
			}
		}
		UpdatePosition();
	}

	protected void UpdatePosition()
	{
		Camera hudCamera = HUDManager.ValidInstance() ? HUDManager.instance.HUDCamera : null;
		if (hudCamera != null)
		{
			transform.position = hudCamera.ScreenPointToRay(ScreenPos()).GetPoint(depth);
		}
	}

	private void UpdateAnchors()
	{
		anchorScreenPos = new Vector3(screenAnchor.x * Screen.width, screenAnchor.y * Screen.height, 0.0f);
	}
}
