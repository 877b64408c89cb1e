using UnityEngine;

/// <summary>
/// Squad firing with aim assist: while the controlled member fires, its aim snaps to the best
/// enemy target marker near the pointer on screen.
/// </summary>
public class AIAction_SquadFire2 : AIAction_SquadFire
{
	/// <summary>
	/// How close to the pointer a marker must be, as 1 less its screen offset over the screen
	/// diagonal.
	/// </summary>
	public float assistAccuracy = 0.8f;

	public override bool UpdateFireAiming(bool controlled)
	{
		bool wantsToFire = base.UpdateFireAiming(controlled);
		if (!controlled || !wantsToFire)
		{
			return wantsToFire;
		}

		SquadAiming aiming = ownerBrain.squadAiming;
		TargetMarker.TargetType enemies = TargetMarker.TargetType.EnemyTroop | TargetMarker.TargetType.EnemyTurret;
		TargetMarker marker = SquadAiming.GetBestTargetMarker(ownerBrain.transform.position, aiming.aimingCurrentScreenPos, enemies | TargetMarker.TargetType.BuildingFocus, enemies, assistAccuracy);
		if (marker != null)
		{
			aiming.enemyTarget = marker;
			aiming.aimingCurrentPos = marker.vWorldPos;
		}

		return true;
	}

	public override string ActionName()
	{
		return "AIAction_SquadFire2";
	}

	public override string ActionTokenName()
	{
		return "squadfire2";
	}
}
