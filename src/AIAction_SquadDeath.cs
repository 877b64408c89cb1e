using UnityEngine;

/// <summary>
/// A squad member's death: marks its slot dead in SquadController, stops its weapons, plays the
/// death animation, drops its weapon and, after deathTime, hands control to the next living
/// member (the teleport action then swaps them). With no member left the squad is dead and the
/// raid ends.
/// </summary>
public class AIAction_SquadDeath : AIAction_SquadMember
{
	public float deathTime = 1.0f;

	public float weaponDrop = 1.5f;

	private bool deathHandled;

	private float deathTimer;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		deathHandled = false;
		deathTimer = 0f;
	}

	protected override int EvaluateWeight()
	{
		if (ownerBrain.isDead() && ownerBrain.okToDieReact)
		{
			return (int)ActionWeights.DEATH;
		}

		return 0;
	}

	public override void BrainActiveUpdate()
	{
		if (!deathHandled)
		{
			Die();
			return;
		}

		if (deathTimer > 0f)
		{
			deathTimer -= Time.deltaTime;
			if (deathTimer <= 0f && IsActiveSquadMember())
			{
				MonoSingletonAuto<SquadController>.Instance.GetNextActiveSquadMember();
			}
		}
	}

	private void Die()
	{
		deathHandled = true;
		deathTimer = deathTime;

		if (squadIndex >= 0)
		{
			MonoSingletonAuto<SquadController>.Instance.SetSquadIndexAlive(squadIndex, false);
		}

		StopFiringWeapons();
		StopStrafeAnimations();
		ownerBrain.okToShoot = false;
		ownerBrain.DisableTargetMarkers();

		if (ownerBrain.ownerAnim != null)
		{
			ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animVar_DeadTrigger);
			ownerBrain.ownerAnim.SetFloat(AIAction_Death.animID_Death, Random.Range((int)AIAction_Death.DeathAnims.FallBackA, (int)AIAction_Death.DeathAnims.FallKneesB + 1));
		}

		if (ownerBrain.ownerChar != null)
		{
			ownerBrain.ownerChar.DetachWeapon(weaponDrop);
		}

		HUD_UI2D.UpdateInUse();
	}

	public override string ActionName()
	{
		return "AIAction_SquadDeath";
	}

	public override string ActionTokenName()
	{
		return "squaddeath";
	}
}
