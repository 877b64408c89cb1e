/*
 * Logic mode that walks a cutscene character toward the current section building and, once the
 * building's mine reports a mode of 4 or higher, blows the character into a ragdoll. It then waits
 * for the building to be destroyed plus half a second and switches to logic mode 1. Begin sets the
 * route target and prepares the ragdoll, and Update runs a three-step state machine held in mode.
 * End restores the animator, weapon and shield if the ragdoll is still running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ALM_CutsceneMine : AIActionLogicMode
{
    private int mode;

    private float timer;

    private BuildingController building;

    private MineController mineController;

    private bool ragdollRunning;

    private CharacterExplodeRagdoll characterExplodeRagdoll;

    public ALM_CutsceneMine(AIAction newOwnerAction)
    {
        ownerBrain = newOwnerAction.ownerBrain;
        ownerAction = newOwnerAction;
    }

    public override void Begin(int prevMode)
    {
        building = MonoSingletonAuto<GunSquadGameController>.Instance.GetSectionBuilding(true);
        // If either of these is null, Update returns early every frame and the character stays in
        // place.
        mineController = building != null ? building.GetComponentInChildren<MineController>() : null;
        RouteHandler routeHandler = ownerBrain.GetRouteHandler();
        if (routeHandler != null && building != null)
        {
            routeHandler.SetRouteSectionPositionerTargetFromPos(building.transform.position);
            routeHandler.RunOnActive = false;
        }

        RagdollInit();
        mode = 0;
    }

    public override void Update()
    {
        RouteHandler routeHandler = ownerBrain.GetRouteHandler();
        if (routeHandler == null)
        {
            return;
        }

        if (building == null || mineController == null)
        {
            return;
        }

        switch (mode)
        {
            case 0:
                // These are reapplied every frame in state 0, so the walk continues until the mine
                // condition is met.
                routeHandler.Active = true;
                routeHandler.AnimDrivesRouteStep = true;
                routeHandler.AnimMoveSpeedTarget = 1f;
                if ((int)mineController.GetMode() >= 4)
                {
                    Vector3 explosionPos = building.transform.position;
                    float attackRadius = 10f;
                    float force = UnityEngine.Random.Range(1400f, 1600f);
                    float upMod = 20f;
                    // The blast comes from the building's position with radius 10, a random force
                    // from 1400 to 1600 and an upward modifier of 20.
                    RagdollExplode(explosionPos, attackRadius, force, upMod);
                    mode = 1;
                }

                break;
            case 1:
                if (building.Destroyed)
                {
                    // The half-second delay starts only once the building reports Destroyed.
                    timer = 0.5f;
                    mode = 2;
                }

                break;
            case 2:
                timer -= Time.deltaTime;
                if (timer < 0f)
                {
                    ownerAction.LogicController().SetLogicMode(1);
                }

                break;
        }
    }

    public override void End(int nextMode)
    {
        // Only a ragdoll started by RagdollExplode is stopped, so leaving before the blast does
        // not touch the animator.
        if (ragdollRunning)
        {
            RagdollRelease();
        }

        building = null;
        mineController = null;
    }

    public void RagdollInit()
    {
        // With no ragdoll component, RagdollExplode and RagdollRelease both return at once.
        characterExplodeRagdoll = Helper.GetOrAddComponent<CharacterExplodeRagdoll>(ownerBrain);
        if (characterExplodeRagdoll == null)
        {
            return;
        }

        characterExplodeRagdoll.characterExplodeAnim = ownerBrain.ownerAnim;
        characterExplodeRagdoll.InitRagdoll();
        ragdollRunning = false;
    }

    private void ShowShield(bool _show)
    {
        // Only the first equipment entry with a PropTrackBone child is changed. The return stops
        // the search there, and every renderer under that bone is switched.
        foreach (KeyValuePair<string, GameObject> equipmentEntry in ownerBrain.ownerChar.equipmentMap)
        {
            PropTrackBone propTrackBone = equipmentEntry.Value.GetComponentInChildren<PropTrackBone>();
            if (propTrackBone != null)
            {
                Renderer[] shieldRenderers = propTrackBone.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in shieldRenderers)
                {
                    renderer.enabled = _show;
                }

                return;
            }
        }
    }

    public void RagdollExplode(Vector3 attackPos, float attackRadius, float force, float upMod)
    {
        if (characterExplodeRagdoll == null)
        {
            return;
        }

        // Turning the animator off lets the ragdoll physics move the bones; RagdollRelease turns
        // it back on after stopping the ragdoll.
        characterExplodeRagdoll.characterExplodeAnim.enabled = false;
        characterExplodeRagdoll.explosionRadius = attackRadius;
        characterExplodeRagdoll.ApplyWorldExplosion(attackPos, force, upMod);
        WeaponProjectile weaponProjectile = ownerBrain.ownerChar.GetWeaponProjectile();
        if (weaponProjectile != null)
        {
            weaponProjectile.gameObject.SetActive(false);
        }

        ShowShield(false);
        ragdollRunning = true;
    }

    public void RagdollRelease()
    {
        if (characterExplodeRagdoll == null)
        {
            return;
        }

        characterExplodeRagdoll.StopRagdoll();
        characterExplodeRagdoll.characterExplodeAnim.enabled = true;
        ragdollRunning = false;
        WeaponProjectile weaponProjectile = ownerBrain.ownerChar.GetWeaponProjectile();
        if (weaponProjectile != null)
        {
            weaponProjectile.gameObject.SetActive(true);
        }

        ShowShield(true);
    }
}
