using System;
using System.Collections.Generic;
using ZALVATIA;

/// <summary>
/// Per-bone wobble state. Force x drives the Euler x angle and force y drives the Euler z angle, so
/// no yaw is ever added.
/// </summary>
[System.Serializable]
public class WobbleBone
{
	public UnityEngine.Transform wobbleTransform;
	public bool lockZaxis;
	public bool lockXaxis;
	public bool isAnimBone;
	private float timer;
	public float wobbleScale = 1.0f;
	public bool localRotation = true;
	private UnityEngine.Quaternion baseRot = UnityEngine.Quaternion.identity;
	private UnityEngine.Quaternion wobbleRot = UnityEngine.Quaternion.identity;
	private UnityEngine.Vector2 rotationForce = UnityEngine.Vector2.zero;

	public WobbleBone(UnityEngine.Transform _wobbleTransform)
	{
		wobbleTransform = _wobbleTransform;
	}

	/// <summary>
	/// Captures the rest pose that wobble is layered on. Call it again whenever an animation moves
	/// the bone, or the old pose is restored over it.
	/// </summary>
	public void SetInitialRot()
	{
		if (wobbleTransform)
		{
			if (localRotation)
				baseRot = wobbleTransform.localRotation;
			else
				baseRot = wobbleTransform.rotation;
		}
	}

	public void UpdateWobble(UnityEngine.Vector2 vRotationForces)
	{
		// only rotating on x and z for the moment.	Could expand to y
		if (lockXaxis)
		{
			vRotationForces.x = 0.0f;
		}
		
		// The force's y component feeds the z rotation, so locking the Z axis clears y, not x.
		if (lockZaxis)
		{
			vRotationForces.y = 0.0f;
		}
		
		// Both components are scaled by wobbleScale; with force (2, -1) and scale 0.5 the offset
		// is Euler(1, 0, -0.5) degrees.
		wobbleRot = UnityEngine.Quaternion.Euler(
			vRotationForces.x*wobbleScale,
			0.0f,
			vRotationForces.y*wobbleScale);
		
		// A missing transform makes the whole update a no-op; the offset is still computed.
		if (wobbleTransform)
		{
			if (localRotation)
				wobbleTransform.localRotation = baseRot * wobbleRot;
			else
				wobbleTransform.rotation = baseRot * wobbleRot;
		}
	}
}

/// <summary>
/// Spring-damped hit reaction. ApplyHit pushes rotationForce, UpdateHitReact integrates it back
/// toward rest and drives every wobble bone.
/// </summary>
public class TurretHitReact : UnityEngine.MonoBehaviour
{
	private float runningTime;
	private UnityEngine.Vector2 initialRot;
	private UnityEngine.Vector2 currentRot;

	public string wobbleBoneName = "wobble";
	public List<WobbleBone> wobbleBones = new List<WobbleBone>();

	// These should be the same for all wobble, so just save them here instead of each time
	public float dampeningForce = 1.2f;
	public float reboundForce = 12.0f;

	// unique per react
	public float hitForce = 0.5f;
	public float wobble = 0.1f;
	private UnityEngine.Vector2 rotationForce = UnityEngine.Vector2.zero;

	// Use this for initialization
	void Start()
	{
		initialRot.Set(transform.localRotation.eulerAngles.x, transform.localRotation.eulerAngles.z);
		currentRot = initialRot;
		rotationForce.Set(0.0f, 0.0f);

		// A value below 1 would grow the force on each step instead of damping it, so it is
		// clamped to at least 1.
		dampeningForce = UnityEngine.Mathf.Max(dampeningForce, 1.0f);

		// Preprocess wobble list
		ProcessWobbleList(false);

		foreach (WobbleBone wobbleBone in wobbleBones)
		{
			wobbleBone.SetInitialRot();
		}
	}

	/// <summary>
	/// Scans children, inactive ones included, only when no bones were assigned in the inspector.
	/// Names are lowercased first, so wobbleBoneName must itself be lowercase to match.
	/// </summary>
	public void ProcessWobbleList(bool bFromEditor = false)
	{
		if (wobbleBones.Count == 0)
		{
			UnityEngine.Transform[] transforms = GetComponentsInChildren<UnityEngine.Transform>(true);
			foreach (UnityEngine.Transform t in transforms)
			{
				if (t.name.ToLower().Contains(wobbleBoneName))
				{
					wobbleBones.Add(new WobbleBone(t.transform));
				}
			}
		}
	}

	public void UpdateHitReact()
	{
		// Update forces
		UpdateForces();
		
		// Update all bones
		foreach (WobbleBone wobbleBone in wobbleBones)
		{
			// Animated bones get a new base pose every frame, so the wobble adds to the animation
			// instead of freezing it.
			if (wobbleBone.isAnimBone)
			{
				// This is a bone we control
				wobbleBone.SetInitialRot();
			}
			
			wobbleBone.UpdateWobble(rotationForce);
		}
	}

	/// <summary>
	/// Steps the spring in fixed 1/60 s ticks whatever the frame rate. The loop runs while the time
	/// is above zero, so it can run one tick ahead and carry a small negative remainder into the
	/// next frame.
	/// </summary>
	private void UpdateForces()
	{
		runningTime += UnityEngine.Time.deltaTime;
		while (runningTime > 0f)
		{
			runningTime -= 0.016666668f;
			float fixedDeltaTime = 0.016666668f;
			float deltaTime = 1.0f;
			// Spring Force
			currentRot += (rotationForce * deltaTime);

			// Restoring force grows with the drift from rest. With reboundForce 12 and drift 1 it
			// removes 0.2 per tick, before the damping divide.
			UnityEngine.Vector2 eventualForce = reboundForce * (currentRot - initialRot);
			rotationForce -= (eventualForce * fixedDeltaTime);
			rotationForce /= (dampeningForce * deltaTime);
		}
	}

	/// <summary>
	/// Turns a world-space hit direction into a 2D push relative to the turret's yaw. Only x and z
	/// of the direction are used.
	/// </summary>
	public void ApplyHit(UnityEngine.Vector3 vHitDirection)
	{
		// rotate the hit vector to be in local-space, and remove y
		float deviate = UnityEngine.Random.Range(wobble,-wobble);
		
		// Add a random amount of deflection so it looks a little authentic
		float rads = 0.017453292f*transform.rotation.eulerAngles.y;
		float rot = UnityEngine.Mathf.Atan2(vHitDirection.x + deviate, vHitDirection.z + deviate);
		// The turret's yaw is taken off the hit angle, and the 90 degree offset lines up the
		// sin/cos split with the bone's x and z axes.
		float relativeRot = rot - rads + (float)(System.Math.PI/2.0); 
		
		UnityEngine.Vector2 hitVec;
		hitVec.x = hitForce * UnityEngine.Mathf.Sin(relativeRot);
		hitVec.y = hitForce * UnityEngine.Mathf.Cos(relativeRot);
		
		rotationForce += hitVec;
	}
}
