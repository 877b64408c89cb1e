/*
 * Turns a rising percentage value into step-wise damage against the enemies and destructible parts
 * of the game controller's active building. Writing PercentageDamageToApply goes through
 * SetDamage, which holds off until the value has climbed more than 5 points above the last applied
 * value, or has risen and reached 100. It then passes only the increase to ApplyDamage. On its
 * first use, ApplyDamage finds the skill, the total damage and the attacker, and keeps them in
 * fields for later calls.
 */
using ZALVATIA;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ApplyBuildingDamage : MonoBehaviour
{
    public float totalDamageToApply = 500f;
    [System.NonSerialized]
    private float percentageDamageToApply;
    /// <summary>
    /// The last percentage that was turned into damage; each hit is measured against this value.
    /// </summary>
    private float previousPercentageDamageToApply;
    public EquippedSkill skill;
    public DamageAttacker attacker;

    public float PercentageDamageToApply
    {
        get { return percentageDamageToApply; }
        set { SetDamage(value); }
    }

    private void Start()
    {
    }

    public void SetupDamageAttacker(DamageHandlerBase.DamageElement element, float attack)
    {
        string attackString = string.Empty;
        attacker = new DamageAttacker();
        attacker.SetOwner(DamageHandlerBase.Owner.Player);
        attackString = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString(attackString, "SquadAttack", attacker, null, false, null);
        attackString = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString(attackString, "SkillAttack", attacker, null, false, null);
        // The condition and effect arrays may differ in length, so the loop runs to the longer
        // one. An effect with no condition, or an empty one, is always appended.
        int length = Mathf.Max(skill.conditionSub.Length, skill.effectSub.Length);
        for (int i = 0; i < length; i++)
        {
            bool conditionMet = true;
            if (i < skill.conditionSub.Length && !string.IsNullOrEmpty(skill.conditionSub[i]))
            {
                conditionMet = MonoSingletonAuto<BuffManager>.Instance.CheckConditionalEffect(skill.conditionSub[i], skill.effectSub[i], attacker, null, skill.def.friendlyID);
            }
            if (conditionMet)
            {
                attackString += " " + skill.effectSub[i];
            }
        }
        attacker.ParseAttacker(element, attack, attackString);
        attacker.ParseConditionStrings();
    }

    private void SetDamage(float value)
    {
        percentageDamageToApply = value;
        // Example: with previous at 0, a value of 4 does nothing, and 6 applies 6 and moves
        // previous to 6. Later, going from 98 to 100 applies 2 because 100 is reached.
        if (percentageDamageToApply > (previousPercentageDamageToApply + 5.0f) ||
            (percentageDamageToApply > previousPercentageDamageToApply && percentageDamageToApply >= 100.0f))
        {
            float damageDiff = percentageDamageToApply - previousPercentageDamageToApply;
            previousPercentageDamageToApply = percentageDamageToApply;
            ApplyDamage(damageDiff);

            // The shake scales with the step, so a 6-point step gives a strength of 0.6.
            CameraManager.SetShake(1.5f, 0.1f * damageDiff);
        }
        else if (value <= 0.0f)
        { 
            // A value of zero or below resets the baseline, so the next rise is counted from
            // scratch.
            previousPercentageDamageToApply = percentageDamageToApply = value;
        }
    }

    public void ApplyDamage(float percentDamage)
    {
        // The skill is looked up from this object's timeline first, then from its parent's.
        if (skill == null)
        {
            skill = MonoSingletonAuto<SquadSkillManager>.Instance.TimelineToSkill((gameObject));

            if (skill == null)
            {
                skill = MonoSingletonAuto<SquadSkillManager>.Instance.TimelineToSkill((transform.parent.gameObject));
                if (skill == null)
                {
                    return;
                }
            }
            if (skill.def.repeatDamageCount > 0)
            {
                // Skills with a repeat damage count are not handled here. The field is cleared, so
                // the lookup runs again on the next call and still applies no damage.
                skill = null;
                return;
            }

            // The base damage is the squad attack, multiplied by the skill definition's attack
            // scale when the skill asks for it.
            totalDamageToApply = skill.squadAttack;

            if (skill.includeSkillDefScale)
            {
                totalDamageToApply *= skill.def.attackScale;
            }

            if (attacker == null)
            {
                // The element name is parsed into the enum. Enum.Parse throws if the name matches
                // no member.
                SetupDamageAttacker(((DamageHandlerBase.DamageElement)System.Enum.Parse(typeof(DamageHandlerBase.DamageElement), skill.def.damageElement)), totalDamageToApply);
            }
        }

        // Damage is applied only when there is an active building. Otherwise the call does
        // nothing.
        BuildingController targetBuilding = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);

        HitInfo hitInfo = new HitInfo();
        // One HitInfo is shared by every target, and its receiver and hit point are overwritten
        // before each hit.
        hitInfo.attackDamageHandler = attacker;
        hitInfo.attackingObject = this;

        bool hitABuilding = false;
        if (targetBuilding != null)
        {
            // Targets are the building's child controllers plus the enemy partition's children,
            // with duplicates skipped by Contains.
            List<EnemyBaseController> enemyTowers = new List<EnemyBaseController>();
            enemyTowers.AddRange(targetBuilding.gameObject.GetComponentsInChildren<EnemyBaseController>());

            GameObject enemyPartition = SceneManager.GetPartition(PartitionID.Enemy);
            if (enemyPartition)
            {
                foreach (Transform child in enemyPartition.transform)
                {
                    EnemyBaseController enemyBase = child.GetComponent<EnemyBaseController>();
                    if (enemyBase && !enemyTowers.Contains(enemyBase))
                    {
                        enemyTowers.Add(enemyBase);
                    }
                }
            }

            foreach (EnemyBaseController enemyController in enemyTowers)
            {
                if (enemyController && enemyController.IsActive() && !enemyController.IsDead() && !enemyController.IsFlaggedForRemoval() && !enemyController.isFriendly && enemyController.damageHandlerRef != null)
                {
                    string targetType = string.Empty;
                    // A controller whose AI counts towards the enemy count is an "enemy" and any
                    // other is a "building". It is hit only if the skill's targets list that type.
                    if (enemyController.aiBrain != null && enemyController.aiBrain.countTowardsEnemyCount)
                    {
                        targetType = "enemy";
                    }
                    else
                    {
                        targetType = "building";
                    }

                    if (skill.def.targets.FindIndex(0, (x) => { return x == targetType; }) >= 0)
                    {
                        hitInfo.receiverDamageHandler = enemyController.damageHandlerRef;
                        hitInfo.hitPoint = enemyController.transform.position;
                        enemyController.ApplyHitDamage(hitInfo, percentDamage);
                        if (hitInfo.GetHitDamage() > 0f && targetType == "building")
                        {
                            hitABuilding = true;
                        }
                    }
                }
            }
            // The destructible groups are hit only when no building-type controller took positive
            // damage.
            if (!hitABuilding)
            {
                BuildingDestructibleGroup[] buildingDestructibles = targetBuilding.gameObject.GetComponentsInChildren<BuildingDestructibleGroup>();
                foreach (BuildingDestructibleGroup destructible in buildingDestructibles)
                {
                    if (destructible && !destructible.IsDestroyed() && destructible.isActiveAndEnabled && destructible.ReceiverDamageHandler != null)
                    {
                        if (skill.def.targets.FindIndex(0, (x) => { return x == "building"; }) >= 0)
                        {
                            hitInfo.receiverDamageHandler = destructible.ReceiverDamageHandler;
                            hitInfo.hitPoint = destructible.transform.position;
                            destructible.HitPercent(hitInfo, percentDamage);
                        }
                    }
                }
            }
        }
    }
}
