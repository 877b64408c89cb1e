/*
 * Sweeps a turret's yaw side to side: a phase timer feeds a sine wave scaled to sweepAngle
 * degrees, blended by the pattern's weight and multiplied onto qFaceAdjust. randomUpdateType sets
 * how the phase advances. Both update paths reset the phase to 0 once weight drops below 0.01, so
 * the sweep restarts from centre when the pattern fades back in.
 */
using UnityEngine;

public class AttackPatternSweep : AttackPattern
{
    float timer = 0;

    public float dieOffRate;

    public float sweepAngle = 5;
    public float sweepRate = 10;
    float influence = 1;

	Quaternion qOffsetRot = Quaternion.identity;
	
    protected override void Reset()
    {
        timer = 0;
    }

    public override bool InactiveUpdateAttackPattern( ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust )
	{
        // Applies the sweep even while inactive, so the offset fades out with weight.
        ActiveUpdateAttackPattern( ref qFaceAdjust, ref qPitchAdjust );

		if( weight < 0.01f )
		{
            timer = 0;
		}

		return false;
	}

    public override bool ActiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
    {
        if (randomUpdateType == RandomUpdateType.Constant)
        {
            // Constant mode advances the sine phase every frame; OnShot mode advances it only
            // when a shot is fired.
            timer += Time.deltaTime * sweepRate;
        }
        else if (randomUpdateType == RandomUpdateType.OnShotInterp)
        {
            // Each shot restores influence to 1, and it then decays by dieOffRate per second
            // within 0..1, so the sweep slows between shots; with dieOffRate 0.5 it stops two
            // seconds after a shot.
            influence -= dieOffRate * Time.deltaTime;
            influence = Mathf.Clamp(influence, 0, 1);

            timer += Time.deltaTime * sweepRate * influence;
        }

        float offsetVal = Mathf.Sin(timer);
        offsetVal *= sweepAngle;

		qOffsetRot = Quaternion.Euler( 0, offsetVal , 0 );
		qOffsetRot = Quaternion.Slerp( Quaternion.identity, qOffsetRot, weight );
		qFaceAdjust = qFaceAdjust * qOffsetRot;

		if( weight < 0.01f )
		{
            timer = 0;
		}

		return false;
	}

    public override void OnShotFired( int numberShotsFired )
    {
        if (randomUpdateType == RandomUpdateType.OnShot)
        {
            timer += Time.deltaTime * sweepRate;
        }
        else if (randomUpdateType == RandomUpdateType.OnShotInterp)
        {
            influence = 1;
        }
    }
}
