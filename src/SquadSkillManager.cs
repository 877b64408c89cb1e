/*
 * Holds the skill definitions loaded from SquadSkills.JSON and the skills equipped for the current
 * level, and runs their timers. On the OnLevelReady event, each selected squad card with a known
 * skill becomes an EquippedSkill in the next HUD slot. A skill starts from a HUD button, a new
 * cover point or low squad health. ActivateSkill spawns the effect prefab at the building,
 * consumes a use, starts the duration and cooldown, and applies extra effects that change squad
 * health or other skills. Update counts the duration down first and the cooldown only after it,
 * then checks health triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALVATIA;

public class SquadSkillManager : MonoSingletonAuto<SquadSkillManager> 
{
    public class ListSquadSkillDefinition
    {
        public List<SquadSkillDefinition> data;
    }

    /// <summary>
    /// Null until LoadData's callback runs. GetSkillDef, and so every EquippedSkill constructor,
    /// needs it loaded.
    /// </summary>
    private List<SquadSkillDefinition> squadSkillDefs;
    /// <summary>
    /// The order of this list decides which skill wins in the lookups below. hudSlot values run
    /// consecutively from 0 over the skills that have a definition.
    /// </summary>
    private List<EquippedSkill> equippedSkills = new List<EquippedSkill>();

    public SquadSkillDefinition GetSkillDef(string fid)
    {
        for (int i = 0; i < squadSkillDefs.Count; ++i)
        {
            if (squadSkillDefs[i].friendlyID == fid)
                return squadSkillDefs[i];
        }
        return null;
    }

    GameObject activeSpecialAttack;
    UITextBlockCustom topText, bottomText;
    GameObject hudCharacter;
    public int skillsUsedCount = 0; // counter used to award squad xp at end of level
    public bool manualReloadRequested;
    /// <summary>
    /// Start
    /// </summary>
    public void Start()
    {
    }

    /// <summary>
    /// Awake
    /// </summary>
    public void Awake()
    {
        RegisterEventListeners();

        manualReloadRequested = false;
    }

    /// <summary>
    /// Only skills still running lose their effects and timers. A skill already in cooldown keeps
    /// its cooldown.
    /// </summary>
    public void ClearAllSkills()
    {
        foreach (var s in equippedSkills)
        {
            if (s.durationTimer > 0)
            {
                KillEffects(s);
                s.durationTimer = 0.0f;
                s.cooldownTimer = 0.0f;
            }
        }
    }

    /// <summary>
    /// Objects with a TimelineController are left to play their Fadeout range instead of being
    /// destroyed. The list is cleared either way, so the skill stops tracking them. The shared
    /// hudCharacter is destroyed no matter which skill is passed.
    /// </summary>
    public void KillEffects(EquippedSkill skill)
    {
        if (hudCharacter != null)
        {
            Destroy(hudCharacter);
            hudCharacter = null;
        }

        foreach (GameObject go in skill.individualEffects)
        {
            if (go != null)
            {
                TimelineController timeline = go.GetComponent<TimelineController>();
                if (timeline != null)
                {
                    // play the fadeout
                    timeline.PlayRange("Fadeout", false);
                }
                else
                    Destroy(go);
            }
        }
        skill.individualEffects.Clear();
    }

    public void OnNewCoverPoint()
    {
        // trigger any skills set to work on "OnCoverPoint"
        foreach (var s in equippedSkills)
        {
            // A cover-point skill fires only when it is idle and off cooldown; its use count is
            // not checked here.
            if (s.durationTimer <= 0.0f &&
                s.cooldownTimer <= 0.0f &&
                s.triggerCondition == EquippedSkill.TriggerCondition.OnCoverPoint)
            {
                ActivateSkill(s);
            }
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    public void Update()
    {
        // Check status of tracked powers
        foreach (var s in equippedSkills)
        {
            // Each skill is in one phase per frame: running, cooling down, or idle. The cooldown
            // does not tick until the duration has run out, so a 5 s skill with a 10 s cooldown is
            // ready again 15 s after it starts.
            if (s.durationTimer > 0.0f)
            {
                s.durationTimer -= Time.deltaTime;
                if (s.durationTimer <= 0.0f)
                {
                    // when an effect is completed, kill the effects automatically
                    KillEffects(s);
                }
                else if (hudCharacter != null && s.triggerAnim)
                {
                    Animator[] arr = hudCharacter.GetComponentsInChildren<Animator>();
                    foreach (var a in arr)
                    {
                        a.SetFloat(CharacterViewer.animID_Weapon, s.wepAnimType);
                        a.SetFloat(CharacterViewer.animID_Random, 0); // inactive
                    }
                    s.triggerAnim = false;
                }
            }
            else if (s.cooldownTimer > 0.0f)
                s.cooldownTimer -= Time.deltaTime;
            else if (s.triggerCondition == EquippedSkill.TriggerCondition.OnSquadHealth)
            {
                // Fires when the health percent falls below the parsed threshold while uses
                // remain, with a uses value of 0 meaning unlimited. At 40 of 100 health against
                // OnSquadHealth<50, 40 < 50 triggers it.
                if (MonoSingletonAuto<SquadController>.Instance.GetSquadHealthPercent() * 100.0f < s.triggerConditionValue &&
                    (s.usedCount < s.def.uses || s.def.uses == 0))
                {
                    ActivateSkill(s);
                }
            }
        }
    }

    /// <summary>
    /// EnumerateData
    /// </summary>
    /// <returns></returns>
    public int EnumerateData()
    {
        // A constant count of 1; LoadData makes a single file request.
        return 1;
    }

    /// <summary>
    /// LoadData
    /// </summary>
    public void LoadData()
    {
        // The request is asynchronous: the definitions replace the list when the callback runs.
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("SquadSkills.JSON", (string data) =>
        {
            squadSkillDefs = ZALVATIAJson.ToObject<List<SquadSkillDefinition>, ListSquadSkillDefinition>(data, ZALVATIAJson.JsonLib.UnityJson);
        }
            );
    }

    /// <summary>
    /// RegisterEventListeners
    /// </summary>
    private void RegisterEventListeners()
    {
        ZALVATIA.EventSet.EventDelegate OnLevelReadyCB = new ZALVATIA.EventSet.EventDelegate((UnityEngine.MonoBehaviour obj, EventArgs args) => {
            OnLevelReady();
        });
        EventManager.AddListener("OnLevelReady", OnLevelReadyCB);
    }
    
    private void OnLevelReady()
    {
        // Re-equips from the mission's selected squad cards each time a level becomes ready.
        EquipSquadSkills(MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards.ToArray());
    }

    /// <summary>
    /// Clears the previous skills. Cards with no skill or an unknown skill get no slot, so slots
    /// stay consecutive: for cards A (skill), B (none) and C (skill), A gets slot 0 and C slot 1.
    /// Also resets skillsUsedCount.
    /// </summary>
    public void EquipSquadSkills(MetaCard[] squadCards)
    {
        equippedSkills.Clear();
        int hudSlot = 0;
        for (int i = 0; i < squadCards.Length; ++i)
        {
            MetaCard card = squadCards[i];
            string skill = card.Skill;
            if (!string.IsNullOrEmpty(skill))
            {
                EquippedSkill eqSkill = new EquippedSkill(skill, SquadCardDefinition.GetATK(card), null, card.IID);
                if (eqSkill.def != null)
                {
                    eqSkill.hudSlot = hudSlot++;
                    equippedSkills.Add(eqSkill);
                }
            }
        }
        skillsUsedCount = 0;
    }

    /// <summary>
    /// Looks up by hudSlot, not by list index, and returns the first match or null.
    /// </summary>
    public EquippedSkill GetEquippedSkill(int i)
    {
        if (equippedSkills != null)
        {
            foreach (var n in equippedSkills)
            {
                if (n.hudSlot == i)
                    return n;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches a skill's timeline object or any direct child of it.
    /// </summary>
    public EquippedSkill TimelineToSkill(GameObject go)
    {
        foreach (var n in equippedSkills)
        {
            if (n.timeline == go ||
                n.timeline == go.transform.parent.gameObject)
                return n;
        }

        return null;
    }

    public bool ActivateSkillButton(int idx)
    {
        EquippedSkill skill = GetEquippedSkill(idx);

        // OnClick shares the value of None, so the button can start any skill without a parsed
        // trigger condition. The skill must be off cooldown with uses left, where uses 0 means
        // unlimited; the duration timer is not checked.
        if (skill != null && 
            skill.cooldownTimer <= 0.0f &&
            (skill.usedCount < skill.def.uses || skill.def.uses == 0) &&
            skill.triggerCondition == EquippedSkill.TriggerCondition.OnClick)
        {
            ActivateSkill(skill);
            return true;
        }
        return false;
    }

    private void ActivateSkill(EquippedSkill skill)
    {
        // Registered and counted before the effect spawns, so both still happen when the early
        // return below skips the rest.
        MonoSingletonAuto<MissionManager>.Instance.RegisterAbilityUsed(skill.friendlyID);

        skillsUsedCount++;
        // instantiate and position effect timelines
        String effName = skill.def.effectName;
        if (!string.IsNullOrEmpty(effName))
        {
            GameObject res = MonoSingleton<GameResourceHolder>.Instance.GetReferencedSpecialAttackPrefab(effName);
            if (res != null)
            {
                BuildingController building = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
                // Falls back to the section building when there is no active building. With a
                // prefab but no building at all, activation ends without consuming a use or
                // starting timers.
                if (building == null)
                {
                    building = MonoSingletonAuto<GunSquadGameController>.Instance.GetSectionBuilding(true);
                }
                if (building)
                {
                    Vector3 euler = building.transform.rotation.eulerAngles;
                    euler.y += 90.0f; // the prefabs are modeled with X as forward
                    // Spawns at the building's special attack positioner when it has one.
                    Vector3 pos = building.transform.position;
                    if (building.specialAttackPositioner != null)
                    {
                        pos = building.specialAttackPositioner.transform.position;
                    }
                    this.activeSpecialAttack = SceneManager.ObjectPools.Instantiate(
                        res, pos, Quaternion.Euler(euler), null, false);

                    if (this.activeSpecialAttack != null)
                    {
                        Vector3 cameraPosition = CameraManager.GetMainCamera().transform.position;
                        // Flattening the camera position to the spawn height keeps LookAt to a
                        // turn about the vertical axis.
                        cameraPosition.y = pos.y;

                        activeSpecialAttack.transform.LookAt(
                            cameraPosition);

                        // recolor stuff by element
                        MaterialColorTintMessage tint = this.activeSpecialAttack.GetComponentInChildren<MaterialColorTintMessage>();
                        if (tint != null && skill != null && skill.def != null)
                        {
                            tint.SetElement(skill.def.damageElement);
                        }

                        ApplyIndividualEffect[] arr = activeSpecialAttack.GetComponentsInChildren<ApplyIndividualEffect>(true); // include innactive
                        foreach (var a in arr)
                        {
                            a.SetColour(skill.def.damageElement);
                        }
                    }

                    // Recorded even if the pool returned null, so TimelineToSkill can map the
                    // effect back to this skill.
                    skill.timeline = this.activeSpecialAttack;
                }
                else
                    return;
            }
        }

        // With no effect prefab or no effect name, a skill still consumes a use and starts its
        // timers.
        skill.usedCount++;

        // pick and set a timer
        skill.durationTimer = skill.def.duration;
        // The cooldown is set now but only starts ticking after the duration ends.
        skill.cooldownTimer = skill.def.cooldown;

        if (skill.extraEffect != null)
        {
            for (int i = 0; i < skill.extraEffect.Length; ++i)
            {
                switch (skill.extraEffect[i])
                {
                    case EquippedSkill.ExtraEffect.SquadHealth:
                        // The value is a percentage of max squad health, for example 50 from
                        // SquadHealth<50%.
                        MonoSingletonAuto<SquadController>.Instance.ModifyHealthPercent(skill.extraEffectValue[i]);
                        break;
                    case EquippedSkill.ExtraEffect.DisableSkills:
                        foreach (EquippedSkill skills in equippedSkills)
                        {
                            // Applies to every equipped skill, this one included, which blocks all
                            // automatic and button activations for that long.
                            skills.cooldownTimer = 100000000.0f;
                        }
                        break;
                    case EquippedSkill.ExtraEffect.ResetSkills:
                        // Selection sampling over the other skills: each is reset with probability
                        // (remaining chance) / (remaining skills). With four skills and chance 1,
                        // the first other skill has 1/3, then 1/2, then 1/1, so exactly one is
                        // reset. A chance of 2 resets exactly two.
                        float left = equippedSkills.Count-1;
                        float chance = skill.extraEffectValue[i];
                        foreach (EquippedSkill skills in equippedSkills)
                        {
                            if (skills != skill)
                            {
                                if (UnityEngine.Random.RandomRange(0, 1.0f) < chance / left)
                                {
                                    --chance;
                                    skills.usedCount = 0;
                                    skills.cooldownTimer = 0;
                                }
                                --left;
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The first skill whose friendlyID equals skillID decides the result by whether its duration
    /// is running, and the search ends there. Before that point, a passiveThis skill reports true
    /// when its owner is the active squad member, one of its buffs modifies a stat containing
    /// skillID, and uses remain.
    /// </summary>
    public bool IsSkillActive(String skillID)
    {
        foreach (var s in equippedSkills)
        {
            if (s.friendlyID == skillID)
                return s.durationTimer > 0.0f;

            if (s.def.tense == "passiveThis")
            {
                if (s.def.buffs != null)
                {
                    for (int i = 0; i < s.def.buffs.Length; ++i)
                    {
                        if (MonoSingletonAuto<SquadController>.Instance.IsSquadActive(s.ownerID))
                        {
                            BuffDefinition def = MonoSingletonAuto<BuffManager>.Instance.GetGeneralBuff(s.def.buffs[i]);
                            if (def != null)
                            {
                                if (def.modifyStat.Contains(skillID))
                                {
                                    if (s.def.uses == 0 || s.usedCount < s.def.uses)
                                        return true;
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Mirrors the passive check in IsSkillActive and spends one use from the first match. It
    /// returns after that match even when no uses were left to spend.
    /// </summary>
    public void ConsumeSkill(String skillID)
    {
        foreach (var s in equippedSkills)
        {
            if (s.def.tense == "passiveThis")
            {
                if (s.def.buffs != null)
                {
                    for (int i = 0; i < s.def.buffs.Length; ++i)
                    {
                        if (MonoSingletonAuto<SquadController>.Instance.IsSquadActive(s.ownerID))
                        {
                            BuffDefinition def = MonoSingletonAuto<BuffManager>.Instance.GetGeneralBuff(s.def.buffs[i]);
                            if (def != null)
                            {
                                if (def.modifyStat.Contains(skillID))
                                {
                                    if (s.def.uses == 0 || s.usedCount < s.def.uses)
                                        s.usedCount++;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes the owner from mainPlayer's card, or -1 when there is none, and checks only skills
    /// owned by that member. The first skill with a matching ID reports whether its duration is
    /// running.
    /// </summary>
    public bool IsSkillActive(String skillID, GameObject mainPlayer)
    {
        // weird hack to get enemy metacard... is there a better way?
        MetaID owner = -1;
        if (mainPlayer != null)
        {
            EnemyBaseController ebc = mainPlayer.GetComponent<EnemyBaseController>();
            if (ebc != null)
            {
                MetaCard card = ebc.MetaCard();
                if (card != null)
                    owner = card.IID;
            }
        }
        
        foreach (var s in equippedSkills)
        {
            if (s.ownerID == owner)
            {
                if (s.friendlyID == skillID)
                    return s.durationTimer > 0.0f;
            }
        }
        return false;
    }
}
