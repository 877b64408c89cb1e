/*
 * Logic mode run while an AI character is dead. Begin sends the death notifications, plays the
 * chosen death animation and drops the weapon. Update counts down the fade-out. End sends any
 * delayed death signal and removes the character.
 */
using Fabric;
using UnityEngine;

public class ALM_Death : AIActionLogicMode
{
    private float fadeOutTime;

    private EnemyBaseController enemyController;

    private AIAction_Death ownerActionDeath;

    public ALM_Death(AIAction newOwnerAction)
    {
        ownerBrain = newOwnerAction.ownerBrain;
        ownerAction = newOwnerAction;
        ownerActionDeath = (AIAction_Death)ownerAction;
    }

    public override void Begin(int prevMode)
    {
        if (enemyController == null)
        {
            enemyController = ownerBrain.GetComponent<EnemyBaseController>();
        }

        Helper.SetLayer(ownerBrain.gameObject, 18, true);
        EnemyBaseSpawn enemyBaseSpawn = (object)ownerBrain.ownerChar.spawnNode as EnemyBaseSpawn;
        if (enemyBaseSpawn != null)
        {
            enemyBaseSpawn.OnSpawnedEnemyDestroyed();
        }

        // With delayDeathMessage set, this signal is sent from End instead.
        if (ownerActionDeath.delayDeathMessage == false)
        {
            enemyController.SignalActionSceneOnDeath();
        }

        if (ownerBrain.ownerBuilding != null)
        {
            ownerBrain.ownerBuilding.OnEnemyDeath(enemyController);
        }

        ownerActionDeath.ShowDeathPrompt();
        ownerBrain.okToShoot = false;
        if (ownerActionDeath.forceBossDeath)
        {
            ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animVar_BossDeadTrigger);
        }
        else
        {
            ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animVar_DeadTrigger);
        }

        // GetDeathAnim must run before deathTime is read, because it fills in deathTime when that
        // is still negative.
        float deathAnim = ownerActionDeath.GetDeathAnim();
        ownerBrain.ownerAnim.SetFloat(AIAction_Death.animID_Death, deathAnim);
        ownerActionDeath.DropWeapon();
        fadeOutTime = ownerActionDeath.deathTime;
        if (ownerBrain.enemyType != AIBrain.EnemyType.Female)
        {
            Fabric.EventManager.Instance.PostEvent("NSV/NME_Die", ownerBrain.gameObject);
        }
        else
        {
            Fabric.EventManager.Instance.PostEvent("NSV/NME_Die_Female", ownerBrain.gameObject);
        }
    }

    public override void Update()
    {
        // Non-attackers that go off screen with deleteOffscreen set leave this mode at once and
        // skip the fade.
        if (ownerBrain.enemyLoyalty != EnemyTargetManager.Loyalty.Attacker && ownerBrain.isOffScreen(0.1f, 0.1f) && ownerActionDeath.deleteOffscreen)
        {
            ownerAction.LogicController().SetLogicMode(1);
            return;
        }

        ownerBrain.ownerChar.healthComponent.ClearHealthBar();
        // If fadeOutTime starts at zero or below, the countdown never runs and only the off-screen
        // branch leaves this mode.
        if (fadeOutTime > 0f)
        {
            fadeOutTime -= Time.deltaTime;
            if (fadeOutTime <= 0f)
            {
                ownerAction.LogicController().SetLogicMode(1);
            }
            else if (fadeOutTime < 1f)
            {
                // Flicker in the last second: the character is visible while sin(20/t) exceeds 1 -
                // 2t. At t = 0.5 the threshold is 0 and sin(40) is about 0.75, so it shows. As t
                // nears 0 the threshold nears 1 and the character is mostly hidden.
                ownerBrain.SetRender(Mathf.Sin(20f / fadeOutTime) > 1f - (fadeOutTime * 2f), false);
            }
        }
    }

    public override void End(int nextMode)
    {
        if (ownerActionDeath.delayDeathMessage && enemyController)
        {
            enemyController.SignalActionSceneOnDeath();
        }

        if (enemyController)
        {
            ownerBrain.HandleRemoval();
        }
    }
}
