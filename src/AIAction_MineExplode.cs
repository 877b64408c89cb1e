/*
 * Handles the explosion stage of a mine, using the same building and MineController lookup as the
 * reveal action. It bids 3 while the building is active and something is in explode range. Its
 * first awake update sets off the mine and damages every squad member through a damage handler
 * built from the building's card, then starts a 3-second timer. When the timer passes below zero,
 * the owning building takes damage of ten times its current health.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIAction_MineExplode : AIAction
{
    /// <summary>
    /// Seconds between the explosion and the damage dealt to the owning building.
    /// </summary>
    private const float deathDelayMaxTime = 3f;

    private BuildingController ownerBuilding;
    private MineController mineController;
    private float deathDelayTimer;
    private bool firstTime = true;

    public AIAction_MineExplode()
			: base()
		{
		}

		public override void InitialiseAction()
		{
			base.InitialiseAction();
			
			if (ownerBrain && ownerBrain.spawnNode)
			{
				MineController[] mineControllers;
				mineControllers = ownerBrain.GetComponentsInChildren<MineController>();
				if (mineControllers != null && mineControllers.Length > 0)
					mineController = mineControllers[0];
				EnemyBrainSpawn enemyBrainSpawn = ownerBrain.spawnNode as EnemyBrainSpawn;
				if (enemyBrainSpawn)
					ownerBuilding = enemyBrainSpawn.buildingOwner;
			}

            firstTime = true;
		}

		protected override int EvaluateWeight()
		{
			// mine is attatched to a building that has been deactivated, don't do anything.
			if (ownerBuilding == null || !ownerBuilding.IsActive)
				return 0;

			// mine cannot explode
			if (mineController == null)
				return 0;

			// enemy is not in range
			if (!mineController.InExplodeRange())
				return 0;

			// Ranks above the reveal action's 2.
			return 3;
		}

        #region Update

        public override void BrainAwakeUpdate()
        {
            if (firstTime)
            {
                MineExplode();
                deathDelayTimer = deathDelayMaxTime;

                firstTime = false;
            }

            // The countdown advances only while awake updates keep arriving.
            if (deathDelayTimer > 0f)
            {
                deathDelayTimer -= Time.deltaTime;
                if (deathDelayTimer < 0f)
                {
                    DestroyBuilding();
                }
            }
        }

        public void MineExplode()
        {
            // Any missing piece returns before TriggerExplode, so nothing explodes, but
            // BrainAwakeUpdate still starts the destruction timer.
            if (ownerBuilding == null)
                return;
            BuildingCardDefinition buildingCardDefinition = ownerBuilding.GetBuildingCardDefinition();
            if (buildingCardDefinition == null)
                return;
            if (mineController == null)
                return;

            mineController.TriggerExplode();

            // camera shake when exploding
            CameraManager.SetShake(2f, 5f);

            HitInfo hitInfo = new HitInfo();
            hitInfo.attackDamageHandler = new DamageAttacker();
            hitInfo.attackDamageHandler.SetOwner(DamageHandlerBase.Owner.Enemy);
            hitInfo.attackDamageHandler.activeKeys.Add(buildingCardDefinition.buildingSubType.ToUpper(), true);
            hitInfo.attackDamageHandler.activeKeys.Add(buildingCardDefinition.buildingType.ToUpper(), true);
            // For a subtype A and type B, the string reads "A_ON B_ON" before buffs adjust it.
            string damageString = buildingCardDefinition.buildingSubType + "_ON " + buildingCardDefinition.buildingType + "_ON";

            // Modified string for buffs that have buildng filtering
            damageString = BuffManager.Instance.ModifyDamageString(damageString, "MinefieldAttack", hitInfo.attackDamageHandler, null, false, null, EquippedBuff.SourceType.all);
            // Two buff passes run in order, the minefield filter first and then the
            // building-attack filter, each working on the previous result.
            damageString = BuffManager.Instance.ModifyDamageString(damageString, "BuildingATK", hitInfo.attackDamageHandler, null, false, null, EquippedBuff.SourceType.all);

            // Add stats and keys, parse, then update conditions.
            hitInfo.attackDamageHandler.ParseAttacker(buildingCardDefinition.GetDamageElement(), buildingCardDefinition.attackPoints, damageString, null);
            hitInfo.attackDamageHandler.ParseConditionStrings();
            hitInfo.attackDamageHandler.UpdateConditions();

            float totalDamageDone = 0f;
            List<EnemyBaseController> squad = SquadController.Instance.GetSquad();
            // One HitInfo is reused, and only its receiver is swapped for each squad member.
            for (int i = 0; i < squad.Count; i++)
            {
                hitInfo.receiverDamageHandler = squad[i].damageHandlerRef;
                squad[i].Hit(hitInfo);
                totalDamageDone += hitInfo.GetHitDamage();
            }
        }

        public void DestroyBuilding()
        {
            if (ownerBuilding == null)
                return;
            Health health = ownerBuilding.GetBuildingHealth();
            if (health == null)
                return;

            HitInfo hitInfo = new HitInfo();
            // Example: a building at 200 health receives 2000 damage, applied at the mine's
            // position.
            hitInfo.hitPoint = ownerBrain.ownerObject.transform.position;
            hitInfo.SetDamage(health.GetHealth() * 10f);
            ownerBuilding.DoApplyDamage(hitInfo, false, false);
        }

        #endregion

		public override string ActionName()
		{
			return "AIAction_MineExplode";
		}

		public override string ActionTokenName()
		{
			return "mineexplode";
		}


		public override string ActionStatus()
		{
			return base.ActionStatus();
		}
}
