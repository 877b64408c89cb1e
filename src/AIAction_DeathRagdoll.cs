/*
 * Turns a death decision into either a physics ragdoll or a scripted death animation.
 * PostWeaponAdd must run first, because it attaches and initialises the ragdoll component that the
 * weight evaluation later drives. Whenever the base death weight is positive, the owner stops
 * shooting and drops its target markers. The choice between ragdoll and animation is made only
 * once, guarded by a flag. An animation event named "release" then hands the body over to the
 * ragdoll.
 */
using System;
using UnityEngine;

public class AIAction_DeathRagdoll : AIAction_Death
{
	public AIAction_DeathRagdoll()
	{
	}

	public override void InitialiseAction()
	{
		base.InitialiseAction();
	}

	public override void PostWeaponAdd()
	{
		this.characterExplodeRagdoll = Helper.GetOrAddComponent<CharacterExplodeRagdoll>(this.ownerBrain);
		if (this.characterExplodeRagdoll != null)
		{
			this.characterExplodeRagdoll.characterExplodeAnim = this.ownerBrain.ownerAnim;
			this.characterExplodeRagdoll.InitRagdoll();
			this.characterExplodeRagdoll.characterExplodeAnim.enabled = true;
		}
	}

	protected override int EvaluateWeight()
	{
		int weight = base.EvaluateWeight();
		if (weight > 0)
		{
			this.ownerBrain.okToShoot = false;
			this.ownerBrain.DisableTargetMarkers();
			if (!this.ragdollDeathActivated)
			{
				// Defaults to ragdoll, and only a spawn node set to CanRagdoll rolls dice. The
				// integer Random.Range(0, 100) returns 0 to 99, so "< 90" gives a 90 percent
				// ragdoll chance after an explosion hit and "< 50" gives 50 percent otherwise.
				bool useRagdoll = true;
				EnemyBaseSpawn enemyBaseSpawn = this.ownerBrain.ownerChar.spawnNode as EnemyBaseSpawn;
				if (enemyBaseSpawn)
				{
					if (enemyBaseSpawn.ragdollMode == EnemyBaseSpawn.RagdollMode.NoRagdoll)
					{
						useRagdoll = false;
					}
					else if (enemyBaseSpawn.ragdollMode == EnemyBaseSpawn.RagdollMode.CanRagdoll)
					{
						if (this.hitByExplosion)
						{
							useRagdoll = (UnityEngine.Random.Range(0, 100) < 90);
						}
						else
						{
							useRagdoll = (UnityEngine.Random.Range(0, 100) < 50);
						}
					}
				}
				// forceAnimation overrides both the roll and forceRagdoll.
				if ((useRagdoll || this.forceRagdoll) && !this.forceAnimation)
				{
					// The push comes from one unit in front of the owner, or, when an attacker is
					// known, from the attacker's position shifted by the owner's forward vector.
					Vector3 position = this.ownerBrain.transform.position + this.ownerBrain.transform.forward;
					if (this.killedByHitInfo != null && this.killedByHitInfo.attackingObject)
					{
						position = this.killedByHitInfo.attackingObject.transform.position + this.ownerBrain.transform.forward;
					}
					float minForce = 700f;
					float maxForce = 1000f;
					float minUpMod = 0.5f;
					float maxUpMod = 1f;
					// Explosion deaths push harder and lift more: force 900 to 1000 instead of 700
					// to 1000, and upward modifier 1 to 2 instead of 0.5 to 1.
					if (this.hitByExplosion)
					{
						minForce = 900f;
						minUpMod = 1f;
						maxUpMod = 2f;
					}
					this.characterExplodeRagdoll.ApplyWorldExplosion(position, UnityEngine.Random.Range(minForce, maxForce), UnityEngine.Random.Range(minUpMod, maxUpMod));
				}
				else
				{
					this.characterExplodeRagdoll.BeginDeathAnim();
				}
				// Set after either branch, so later evaluations with positive weight do not launch
				// the body or restart the animation.
				this.ragdollDeathActivated = true;
			}
		}
		return weight;
	}

	public override void OnAnimEvent_AIBrainHandler(string s)
	{
		if (s == "release")
		{
			this.characterExplodeRagdoll.ReleaseRagdoll();
		}
	}

	public override string ActionName()
	{
		return "AIAction_DeathRagdoll";
	}

	public override string ActionTokenName()
	{
		return "deathragdoll";
	}

	public override string ActionStatus()
	{
		return base.ActionStatus();
	}

	private CharacterExplodeRagdoll characterExplodeRagdoll;

	private bool ragdollDeathActivated;

	private bool ragdollReleased;

	public bool forceRagdoll;

	public bool forceAnimation;

	public bool allowRagdoll;
}
