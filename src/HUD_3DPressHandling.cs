using UnityEngine;

/// <summary>
/// Press handling of the HUD's buttons: tells the camera and aiming code when a press belongs to a
/// HUD button rather than to the level.
/// </summary>
public class HUD_3DPressHandling : MonoBehaviour
{
	/// <summary>
	/// True while a press on a control of an active UI root (the HUD's buttons) is in progress.
	/// </summary>
	public static bool mouseOverButton()
	{
		return MonoSingletonAuto<UIManager>.ValidInstance() && MonoSingletonAuto<UIManager>.Instance.HasInputControl();
	}
}
