/*
 * Pitch modifier that rotates the pitch adjustment about the X axis by aimHighAngle scaled by
 * weight, and it does so from each of the three update hooks.
 */
using UnityEngine;

public class AttackPatternAimHigh : AttackPattern
{
	public float aimHighAngle = 45.0f;

	Quaternion qAimHighPitch;

	protected override void Reset()
	{
	}

	/// <summary>
	/// Unlike the base version, this does not require isOnTarget.
	/// </summary>
	public override bool IsActive()
	{
		bool isActive = true;
		if (activeOnAnimParameterID != 0 && apManager.anim != null)
		{
			isActive = isActive && apManager.anim.GetBool(activeOnAnimParameterID);
		}

		isActive = isActive && enableMe;

		return isActive;
	}

	public override bool ActiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		UpdateAimHigh(ref qPitchAdjust);
		return true;
	}

    public override bool InactiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		UpdateAimHigh(ref qPitchAdjust);
		return true;
	}

	public override bool AlwaysActiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		UpdateAimHigh(ref qPitchAdjust);
		return true;
	}

	void UpdateAimHigh(ref Quaternion qPitchAdjust)
	{
		// With aimHighAngle 45 and weight 0.5, this is a 22.5 degree rotation.
		qAimHighPitch = Quaternion.Euler(aimHighAngle * weight, 0, 0);

		qPitchAdjust = qPitchAdjust * qAimHighPitch;
	}
}
