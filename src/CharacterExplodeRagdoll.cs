using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches a character between its animator and a physics ragdoll of its bone bodies: thrown by
/// an explosion, handed over partway through a death animation, or stopped again. RagdollManager
/// limits how many ragdolls simulate at once.
/// </summary>
public class CharacterExplodeRagdoll : MonoBehaviour
{
	public Animator characterExplodeAnim;
	public float explosionRadius = 2f;

	private List<Rigidbody> bodies = new List<Rigidbody>();
	private bool ragdollActive;

	/// <summary>
	/// Finds the bone bodies and holds them still (kinematic) under the animator.
	/// </summary>
	public void InitRagdoll()
	{
		bodies.Clear();
		bodies.AddRange(GetComponentsInChildren<Rigidbody>(true));
		SetKinematic(true);
		ragdollActive = false;
	}

	/// <summary>
	/// Hands the body to physics and pushes every bone away from the blast: the push falls off
	/// linearly to nothing at the explosion radius, and upMod lifts it.
	/// </summary>
	public void ApplyWorldExplosion(Vector3 position, float force, float upMod)
	{
		StartRagdoll();

		float radius = Mathf.Max(explosionRadius, 0.01f);
		foreach (Rigidbody body in bodies)
		{
			if (body == null)
			{
				continue;
			}

			Vector3 bodyPos = body.transform.position;
			Vector3 away = bodyPos - position;
			float distance = away.magnitude;
			float falloff = Mathf.Clamp01(1f - distance / radius);
			Vector3 direction = distance > 0.0001f ? away / distance : Vector3.up;
			direction = (direction + Vector3.up * upMod).normalized;

			// One physics step of the force, as a change of velocity.
			Vector3 impulse = direction * force * falloff * Time.fixedDeltaTime;
			body.AddForceAtPosition(impulse, bodyPos, ForceMode.VelocityChange);
		}
	}

	/// <summary>
	/// Plays the death animation with the bones still animated; ReleaseRagdoll hands over later.
	/// </summary>
	public void BeginDeathAnim()
	{
		SetKinematic(true);
		ragdollActive = false;
		if (characterExplodeAnim != null)
		{
			characterExplodeAnim.enabled = true;
		}
	}

	public void ReleaseRagdoll()
	{
		StartRagdoll();
	}

	public void StopRagdoll()
	{
		SetKinematic(true);
		ragdollActive = false;
		if (MonoSingletonAuto<RagdollManager>.ValidInstance())
		{
			MonoSingletonAuto<RagdollManager>.Instance.RemoveRagdoll(this);
		}
	}

	private void StartRagdoll()
	{
		if (characterExplodeAnim != null)
		{
			characterExplodeAnim.enabled = false;
		}
		SetKinematic(false);
		ragdollActive = true;
		MonoSingletonAuto<RagdollManager>.Instance.AddRagdoll(this);
	}

	private void SetKinematic(bool kinematic)
	{
		foreach (Rigidbody body in bodies)
		{
			if (body != null)
			{
				body.isKinematic = kinematic;
				body.useGravity = !kinematic;
			}
		}
	}

	private void OnDestroy()
	{
		if (ragdollActive && MonoSingletonAuto<RagdollManager>.ValidInstance())
		{
			MonoSingletonAuto<RagdollManager>.Instance.RemoveRagdoll(this);
		}
	}
}
