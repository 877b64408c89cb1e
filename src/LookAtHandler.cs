/*
 * Blends a look-at point and framing radii using two Faders. The override fader mixes an override
 * source toward an override target, and the look-at fader mixes the base point toward that result.
 * UpdateOverride takes the current focus data and either starts a fresh override, follows the same
 * target ID, or cross-fades from the current blend to a new ID. Update advances both faders each
 * frame, and BlendTargets and BlendRadii then read the mix.
 */
using UnityEngine;

public class LookAtHandler {

	private Vector3 lookAtTargetPos;
	private Vector3 overrideSourcePos;
	private Vector3 overrideTargetPos;
	private float overrideSourceRadius;
	private float overrideTargetRadius;
	private float overrideSourceRadiusVertical;
	private float overrideTargetRadiusVertical;

	private int targetID;
	private Fader lookAtFader = new Fader();
	private Fader overrideFader = new Fader();

	private bool fadeThisFrame;
	private bool overrideThisFrame;

	public LookAtHandler()
	{
		Initialise();
	}

	public void Initialise()
	{
		lookAtFader.EaseType = ZALVATIA.EasingFunctions.EaseType.ExpoEaseInOut;
		lookAtFader.FadeTime = 1f;
		lookAtFader.Fade = 0f;
		lookAtFader.Enabled = false;
		
		overrideFader.EaseType = ZALVATIA.EasingFunctions.EaseType.ExpoEaseInOut;
		overrideFader.FadeTime = 1f;
		overrideFader.Fade = 0f;
		overrideFader.Enabled = false;

		fadeThisFrame = false;
		overrideThisFrame = false;
	}

	public Vector3 LookAtTargetPos
	{
		get
		{
			return lookAtTargetPos;
		}
		set
		{
			lookAtTargetPos = value;
		}
	}

	public Fader LookAt
	{
		get
		{
			return lookAtFader;
		}
	}

	public Fader OverrideLookAt
	{
		get
		{
			return overrideFader;
		}
	}

	public bool FadeThisFrame
	{
		get
		{
			return fadeThisFrame;
		}
	}

	public bool OverrideThisFrame
	{
		get
		{
			return overrideThisFrame;
		}
	}

	/// <summary>
	/// Disables only lookAtFader, so the point fades back to lookAtTargetPos over its fade time
	/// while the override state is kept.
	/// </summary>
	public void Disable()
	{
		lookAtFader.Enabled = false;
	}

	public void Update()
	{
		lookAtFader.Update();
		overrideFader.Update();
		// These flags record whether each fader was enabled at this update, even if callers change
		// the faders later in the frame.
		fadeThisFrame = lookAtFader.Enabled;
		overrideThisFrame = overrideFader.Enabled;
	}

	public void BlendTargets(out Vector3 target)
	{
		Vector3 overriddenTarget = Vector3.Lerp(overrideSourcePos, overrideTargetPos, overrideFader.Fade);
		// For example, with lookAtFader at 0.5 the result lies halfway between lookAtTargetPos and
		// the current override point.
		target = Vector3.Lerp(lookAtTargetPos, overriddenTarget, lookAtFader.Fade);
	}

	public void BlendRadii(out float radius, out float radiusVertical)
	{
		// The radii use only the override blend, because no base radius exists to fade back to.
		radius = Mathf.Lerp(overrideSourceRadius, overrideTargetRadius, overrideFader.Fade);
		radiusVertical = Mathf.Lerp(overrideSourceRadiusVertical, overrideTargetRadiusVertical, overrideFader.Fade);
	}

	public void UpdateOverride(Vector3 pos, float radius, float radiusVertical, int targetID)
	{
		// When the look-at has fully faded out, the override snaps straight to the new data at
		// full fade, so nothing stale is blended from.
		if (!lookAtFader.Enabled && lookAtFader.Fade <= 0f)
		{
			overrideSourcePos = pos;
			overrideTargetPos = pos;
			overrideSourceRadius = radius;
			overrideTargetRadius = radius;
			overrideSourceRadiusVertical = radiusVertical;
			overrideTargetRadiusVertical = radiusVertical;
			this.targetID = targetID;
			overrideFader.Enabled = true;
			overrideFader.Fade = 1f;
			lookAtFader.Enabled = true;
		}
		else if (targetID == this.targetID)
		{
			// For the same target only the destination moves, and the current blend progress is
			// kept.
			overrideTargetPos = pos;
			overrideTargetRadius = radius;
			overrideTargetRadiusVertical = radiusVertical;
			lookAtFader.Enabled = true;
		}
		else
		{
			// For a new target, the current blended position and radii become the new source and
			// overrideFader restarts from 0. The view therefore glides from where it is instead of
			// jumping.
			overrideSourcePos = Vector3.Lerp(overrideSourcePos, overrideTargetPos, overrideFader.Fade);
			overrideTargetPos = pos;
			overrideSourceRadius = Mathf.Lerp(overrideSourceRadius, overrideTargetRadius, overrideFader.Fade);
			overrideTargetRadius = radius;
			overrideSourceRadiusVertical = Mathf.Lerp(overrideSourceRadiusVertical, overrideTargetRadiusVertical, overrideFader.Fade);
			overrideTargetRadiusVertical = radiusVertical;
			this.targetID = targetID;
			overrideFader.Enabled = true;
			overrideFader.Fade = 0f;
			lookAtFader.Enabled = true;
		}
	}
}
