/*
 * Death behaviour for an AI character. Once the brain is dead and allowed to react, it scores the
 * DEATH weight and hands control to the ALM_Death logic mode registered under slot 8.
 * ActionProcessHit records the killing hit. GetDeathAnim later uses that hit to choose an
 * explosion death and turn toward the attacker. ALM_Death calls GetDeathAnim, ShowDeathPrompt and
 * DropWeapon when it begins.
 */
using Fabric;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AIAction_Death : AIAction
{
    public static int animID_Death = Animator.StringToHash("Death");

    public static int animVar_DeadTrigger = Animator.StringToHash("DeadTrigger");

    public static int animVar_BossDeadTrigger = Animator.StringToHash("BossDeadTrigger");

    /// <summary>
    /// Static, so every instance shares one counter and the death animations rotate across all
    /// characters.
    /// </summary>
    private static int deathAnim;

    public bool rotateToTrigger;

    public bool forceBossDeath;

    public bool deleteOffscreen;

    public float forceDeath = -1f;

    public int extraDeath = -1;

    public string deathPrompt = string.Empty;

    public float deathTime = -1f;

    public List<int> deathAnims = new List<int>();

    public float weaponDrop = 1.5f;

    protected bool hitByExplosion;

    protected HitInfo killedByHitInfo;

    public bool delayDeathMessage;

    public override void InitialiseAction()
    {
        base.InitialiseAction();
        logicController.RegisterLogicMode(8, new ALM_Death(this));
        SetPrimaryLogicMode(AIBrainManager.ActionModes.Death);
    }

    protected override int EvaluateWeight()
    {
        if (ownerBrain.isDead() && ownerBrain.okToDieReact)
        {
            return (int)ActionWeights.DEATH;
        }

        return 0;
    }

    public override string ActionName()
    {
        return "AIAction_Death";
    }

    public override string ActionTokenName()
    {
        return "death";
    }

    public override bool ActionProcessHit(HitInfo hitInfo)
    {
        // Cleared on every hit, so only the last hit decides whether the death counts as an
        // explosion.
        hitByExplosion = false;
        if (ownerBrain.isDead())
        {
            ownerBrain.ownerAnim.InterruptMatchTarget(false);
            killedByHitInfo = hitInfo;
            // A hit of exactly 99999 damage never counts as an explosion, even with the explosion
            // damage type.
            if (hitInfo.GetHitDamage() != 99999f)
            {
                hitByExplosion = hitInfo.damageType == HitInfo.DamageType.Explosion && ownerBrain.okToShoot;
            }
        }

        return false;
    }

    public void ShowDeathPrompt()
    {
        if (MonoSingletonAuto<CoverPointManager>.Instance.coverpointTextDictionary.ContainsKey(deathPrompt))
        {
            string promptText = TextManager.Msg(MonoSingletonAuto<CoverPointManager>.Instance.coverpointTextDictionary[
                deathPrompt]);
            HUDManager.Show("HUD_TextPrompt_CoverPoint", true, true);
            GameObject promptObject = HUDManager.GetHUDElementObject("HUD_TextPrompt_CoverPoint");
            if (promptObject)
            {
                HUD_3DTextBase hud3dText = promptObject.GetComponent<HUD_3DTextBase>();
                if (hud3dText)
                {
                    hud3dText.SetText(promptText, true);
                }
            }
        }
    }

    public int GetDeathAnim()
    {
        // The list is filled once, from hitByExplosion at the first call, and is kept for later
        // calls on this instance.
        if (deathAnims.Count == 0)
        {
            if (hitByExplosion)
            {
                deathAnims.Add(5);
            }
            else
            {
                deathAnims.Add(1);
                deathAnims.Add(2);
                deathAnims.Add(3);
                deathAnims.Add(4);
            }
        }

        // Round-robin pick. With the default four entries and the shared counter at 6, index is 2,
        // animation 3 is chosen and the counter becomes 7.
        int index = deathAnim % deathAnims.Count;
        deathAnim++;
        int selectedDeathAnim = deathAnims[index];
        // A non-negative deathTime set beforehand is kept. Otherwise every case gives 3 seconds,
        // which ALM_Death uses as the fade-out time.
        if (deathTime < 0f)
        {
            switch ((DeathAnims)selectedDeathAnim)
            {
                case DeathAnims.Explosion:
                    deathTime = 3f;
                    RotateToHitPoint();
                    ownerBrain.normaliseCalcFrom = AIBrain.NormalisedCalc.FromFeet;
                    break;
                case DeathAnims.FallLedge:
                    RotateToTrigger();
                    deathTime = 3f;
                    break;
                default:
                    deathTime = 3f;
                    break;
            }
        }

        return selectedDeathAnim;
    }

    private void RotateToHitPoint()
    {
        Vector3 toAttacker =
            killedByHitInfo.attackingObject.transform.position - ownerBrain.ownerChar.transform.position;
        // Flattening to the ground plane leaves only a yaw turn. Atan2 returns radians, and the
        // multiplier converts them to degrees.
        toAttacker.y = 0f;
        toAttacker.Normalize();
        ownerBrain.ownerChar.transform.rotation = Quaternion.Euler(0f,
            Mathf.Atan2(toAttacker.x, toAttacker.z) * 57.29578f, 0f);
    }

    private void RotateToTrigger()
    {
        ownerBrain.ownerChar.transform.rotation = ownerBrain.spawnNode.transform.rotation;
    }

    public void DropWeapon()
    {
        ownerBrain.ownerChar.DetachWeapon(weaponDrop);
    }

    public enum DeathAnims
    {
        FallBackA = 1,

        FallBackB,

        FallKneesA,

        FallKneesB,

        Explosion,

        FallLedge
    }
}
