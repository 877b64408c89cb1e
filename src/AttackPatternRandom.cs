/*
 * Adds random yaw and pitch jitter to the aim, scaled by weight. New angles are drawn on every
 * active update in Constant mode, or only when a shot fires in OnShot mode.
 */
using UnityEngine;

public class AttackPatternRandom : AttackPattern
{
	public float timer = 0.0f;
	public float faceAngleRandom = 10.0f;
	public float pitchAngleRandom = 10.0f;

	Quaternion qRandomFace;
	Quaternion qRandomPitch;

	bool applyRandomMovement;

	protected override void Reset()
	{
	}

	public override bool ActiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		if (randomUpdateType == RandomUpdateType.Constant)
		{
			UpdateRandomAngles();
		}
		
		if(applyRandomMovement)
		{
			qFaceAdjust = qFaceAdjust * qRandomFace;
			qPitchAdjust = qPitchAdjust * qRandomPitch;
		}

		// Clearing the flag means each drawn pair adjusts a single update only.
		applyRandomMovement = false;
		return false;
	}

	void UpdateRandomAngles()
	{
		qRandomFace = Quaternion.Euler(0, Random.Range(-faceAngleRandom, faceAngleRandom), 0);
		qRandomPitch = Quaternion.Euler(Random.Range(-pitchAngleRandom, pitchAngleRandom), 0, 0);
		// Slerp from identity scales the angle, so a 10 degree range at weight 0.5 becomes ±5
		// degrees.
		qRandomFace = Quaternion.Slerp(Quaternion.identity, qRandomFace, weight);
		qRandomPitch = Quaternion.Slerp(Quaternion.identity, qRandomPitch, weight);
		
		applyRandomMovement = true;
	}

	public override void OnShotFired(int numberShotsFired)
	{
		if (randomUpdateType == RandomUpdateType.OnShot)
		{
			UpdateRandomAngles();
		}
	}
}
