using UnityEngine;

/// <summary>
/// An assault helicopter's guns: the bursts of AIAction_Fire2, fired only while the helicopter is
/// on screen, with each weapon swung towards the target.
/// </summary>
public class AIAction_HeliAssaultAttack : AIAction_Fire2
{
	/// <summary>
	/// Share of the remaining turn each weapon makes per frame.
	/// </summary>
	public float aimRate = 0.25f;

	protected override int EvaluateWeight()
	{
		int weight = base.EvaluateWeight();
		if (weight > 0)
		{
			EnableFiring(ownerBrain.isOnScreen(0f, 0f));
		}
		return weight;
	}

	protected override void AdjustAim()
	{
		foreach (WeaponProjectile weapon in ownerBrain.ownerChar.weaponProjectileList)
		{
			if (weapon == null)
			{
				continue;
			}

			Vector3 toTarget = ownerBrain.vFireAtPos - weapon.transform.position;
			if (toTarget.sqrMagnitude > 0f)
			{
				weapon.transform.rotation = Quaternion.Slerp(weapon.transform.rotation, Quaternion.LookRotation(toTarget, Vector3.up), aimRate);
			}
		}
	}

	public override string ActionName()
	{
		return "AIAction_HeliAssaultAttack";
	}

	public override string ActionTokenName()
	{
		return "heliattack";
	}
}
