/*
 * Base aiming modifier that registers itself with an AttackPatternManager on the same GameObject
 * and exposes a per-frame weight for subclasses to scale their effect by. SetActivation starts a
 * fade, and Update eases that fade toward full or zero. Update then multiplies the fade by a
 * weight read from an animator float, which can be inverted. Subclasses override the update hooks
 * to adjust face and pitch rotations passed by ref, and IsActive combines the conditions that
 * decide whether the pattern counts as active.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackPattern : MonoBehaviour 
{
	public enum RandomUpdateType
	{
		Constant,
		OnShot,
		OnShotInterp,
	};

	public enum ActivationState
	{
		None,
		Activating,
		DeActivating,
		Active,
		Inactive,
	}

	public bool enableMe = true;
	[System.NonSerialized]
	public bool isOnTarget = false;
	[System.NonSerialized]
	public AttackPatternManager apManager;
	public string activeOnAnimParameterString = string.Empty;
	protected int activeOnAnimParameterID = 0;
	public string weightAnimVariableString = "CurveAttackPatternWeight";
	private int weightAnimVariableID = 0;
	public bool weightInvert = true;
	public float weight = 0;
	public RandomUpdateType randomUpdateType;

	public List<string> patternName = new List<string>();
	public List<string> appliesTo = new List<string>();
	private ActivationState activationState;
	private float activationWeight;

	void Awake()
	{
		// Both hashes are only computed when a manager exists, so without one both IDs stay 0 and
		// Update and IsActive never read apManager.
		apManager = gameObject.GetComponent<AttackPatternManager>();
		if (apManager != null)
		{
			apManager.RegisterAttackPattern(this);
			 
			if (activeOnAnimParameterString != string.Empty)
			{
				activeOnAnimParameterID = Animator.StringToHash(activeOnAnimParameterString);
			}
			if (weightAnimVariableString != string.Empty)
			{
				weightAnimVariableID = Animator.StringToHash(weightAnimVariableString);
			}
		}
	}

	void Update()
	{
		float activationSpeed = 0.3f;
		switch (activationState)
		{
			case ActivationState.None:
				{
					break;
				}
			case ActivationState.Activating:
				{
					// The lerp factor applies once per frame, so from 0 the fade goes 0.3, 0.51,
					// 0.657 and passes 0.99 on the 13th frame, when the state snaps to Active.
					activationWeight = Mathf.Lerp(activationWeight, 1.0f, activationSpeed);
					enableMe = true;

					if (activationWeight > 0.99f)
					{
						activationState = ActivationState.Active;
					}
					break;
				}
			case ActivationState.DeActivating:
				{
					activationWeight = Mathf.Lerp(activationWeight, 0.0f, activationSpeed);
					if (activationWeight < 0.01f)
					{
						// None keeps the last value below 0.01 rather than zeroing it; the state
						// starts as None with activationWeight 0, so weight stays 0 until
						// SetActivation(true) is called.
						activationState = ActivationState.None;
					}
					enableMe = false;
					break;
				}
			case ActivationState.Active:
				{
					activationWeight = 1.0f;
					break;
				}
			case ActivationState.Inactive:
				{
					activationWeight = 0.0f;
					enableMe = false;
					break;
				}
		}
		
		if (weightAnimVariableID != 0 && apManager.anim != null)
		{
			weight = apManager.anim.GetFloat(weightAnimVariableID);
		}
		else
		{
			weight = 1.0f;
		}

		if (weightInvert)
		{
			weight = 1.0f - weight;
		}

		// Example: an animator float of 0.25 is inverted to 0.75, and times a fade of 0.51 it
		// gives 0.3825.
		weight = weight * activationWeight;
	}

	protected virtual void Reset()
	{

	}

	public virtual void SetOnTarget(bool _isOnTarget)
	{
		isOnTarget = _isOnTarget;
	}

	public virtual bool ActiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		return false;
	}

	public virtual bool AlwaysActiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		return false;
	}

	public virtual bool InactiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		return false;
	}

	public virtual bool IsActive()
	{
		bool isActive = isOnTarget;

		if (activeOnAnimParameterID != 0 && apManager.anim != null)
		{
			isActive = isActive && apManager.anim.GetBool(activeOnAnimParameterID);
		}

		isActive = isActive && enableMe;

		return isActive;
	}

	public virtual void OnShotFired(int numberShotsFired)
	{

	}

	public virtual void OnReload(TurretController tc)
	{

	}

	public void SetActivation(bool bActivating)
	{
		enableMe = true;
		activationState = bActivating ? ActivationState.Activating : ActivationState.DeActivating;
	}

}
