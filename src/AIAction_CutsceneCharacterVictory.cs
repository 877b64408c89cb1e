/*
 * Cutscene character shown once the game mode is Complete and the squad is alive. ActivateMe waits
 * out a delay before activating. For index 0, SetAnim and UpdateAnim use the base behaviour. Other
 * indices swap the animator to a squad UI controller chosen from the character's skin, reattach
 * the weapon and start idle at a random point.
 */
using Fabric;
using UnityEngine;

public class AIAction_CutsceneCharacterVictory : AIAction_CutsceneCharacter
{
    public AIAction_CutsceneCharacterVictory()
    {
    }

    public override string ActionName()
    {
        return "AIAction_CutsceneCharacterVictory";
    }

    public override string ActionTokenName()
    {
        return "cutscenecharactervictory";
    }

    protected override bool ActivateMe()
    {
        // && binds tighter than ||, so debugActive alone passes. The timer only grows while the
        // condition holds and is not reset here when it fails.
        if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.Complete &&
            !MonoSingletonAuto<SquadController>.Instance.IsSquadDead(false) || debugActive)
        {
            activateTimer += Time.deltaTime;
            return activateTimer >= activateDelay;
        }
        return false;
    }

    protected override void SetAnim()
    {
        if (index == 0)
        {
            base.SetAnim();
            return;
        }

        if (ownerBrain == null || ownerBrain.ownerAnim == null)
        {
            return;
        }

        EnemyBaseController ownerEnemyController = ownerBrain.ownerEnemyController;
        if (ownerEnemyController == null)
        {
            return;
        }

        SquadCardDefinition squadRecord = ownerEnemyController.SquadCardDefinition();
        if (squadRecord == null)
        {
            return;
        }

        SquadCardDefinition squadDef =
            MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadRecord.baseID);
        if (squadDef == null)
        {
            return;
        }

        // The squad record's own skin wins; the base card definition's skin is used when the
        // record's skin is null or empty.
        string skinID = string.IsNullOrEmpty(squadRecord.skinID) ? squadDef.skinID : squadRecord.skinID;
        CharacterSkinDefinition characterSkinDefinition =
            MonoSingletonAuto<CharacterManager>.Instance.SkinDefinition(skinID);
        string animControllerName = "SQUADUI_HEVY";
        if (characterSkinDefinition != null)
        {
            // Takes four characters starting at position 9 of the archetype ID, so the ID needs at
            // least 13 characters or Substring throws. With no skin definition, the HEVY
            // controller name is kept.
            animControllerName = "SQUADUI_" + characterSkinDefinition.archetypeID.Substring(9, 4);
        }

        RuntimeAnimatorController runtimeAnimatorController =
            MonoSingletonAuto<GameAssetManager>.Instance.AnimController(animControllerName);
        if (runtimeAnimatorController == null)
        {
            return;
        }

        Animator ownerAnim = ownerBrain.ownerAnim;
        ownerAnim.runtimeAnimatorController = runtimeAnimatorController;
        float weaponAnimIndex = 0f;
        WeaponProjectile weaponProjectile = ownerEnemyController.GetWeaponProjectile();
        if (weaponProjectile != null && weaponProjectile.WeaponDBInstance != null)
        {
            weaponAnimIndex = weaponProjectile.WeaponDBInstance.GetWeaponAnimIndex();
        }

        // index cannot be 0 here after the early return above, so the weapon is always reattached
        // on this path.
        if (index != 0)
        {
            ownerBrain.ownerChar.ReattachWeapon();
        }

        ownerAnim.SetFloat(CharacterViewer.animID_Weapon, weaponAnimIndex);
        ownerAnim.SetFloat(CharacterViewer.animID_Random, 0f);
        // The random normalised time offset starts idle at a different point in the cycle on each
        // character.
        ownerAnim.CrossFade(AIAction_CutsceneCharacter.animID_Idle, 1E-45f, -1,
            ZALVATIA.Rand.RandomFloat());
        ownerAnim.speed = 1f;
    }

    protected override void UpdateAnim()
    {
        if (index == 0)
        {
            base.UpdateAnim();
            return;
        }
    }
}
