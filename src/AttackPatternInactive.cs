/*
 * Every three to five seconds while either hook runs, sends a random point ahead of the AIBrain's
 * spawn node to the turret controller as its new target.
 */
using UnityEngine;

public class AttackPatternInactive : AttackPattern
{
	AIBrain brain;
	private float retargetDelayMin = 3.0f;
	private float retargetDelayMax = 5.0f;
	private float retargetDelay = -99999.9f;

    public override bool InactiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		UpdateInactive();
		return true;
	}
	
	public override bool ActiveUpdateAttackPattern(ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		UpdateInactive();
		return true;
	}

	void UpdateInactive()
	{
		retargetDelay -= Time.deltaTime;
		if (retargetDelay <= 0)
		{
			// The sentinel start value fails this check, so the first expiry only arms the delay;
			// after the brain lookup returns early, the next call retargets.
			if (retargetDelay > -99999f && apManager.turretController != null)
			{
				if (brain == null)
				{
					brain = GetComponent<AIBrain>();
					return;
				}

				Vector3 pos= Random.onUnitSphere;
				pos.x *= 50f;
				pos.z *= 50f; 
				pos.y *= 30f;
				// Offsets span ±50 on world X and Z and -5 to 55 on Y, before the point moves 100
				// units along the spawn node's forward.
				pos.y += 25f;
				pos += brain.spawnNode.transform.forward * 100f;
				pos += brain.spawnNode.transform.position;
				
				apManager.turretController.SetNewTargetPosition(pos, true);
			}
			retargetDelay = Random.Range(retargetDelayMin, retargetDelayMax);
		}
	}
}
