/*
 * Lets a turret brain react to hits without ever being chosen by weight, since EvaluateWeight
 * always returns zero. ActionProcessHit applies the hit to the first TurretController under the
 * brain and flashes the tint white when the attacker is a player.
 */
using UnityEngine;

/// <summary>
/// The action for a Turret reacting to being hit
/// </summary>
public class AIAction_TurretHit : AIAction {
    private TurretController turretSetup;
    private TintChildMaterials hitTint;

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override void InitialiseAction() {
        base.InitialiseAction();
        //Setup the Turret.
        if (ownerBrain)
        {
            TurretController[] tcs = ownerBrain.GetComponentsInChildren<TurretController>();
            if (tcs != null && tcs.Length > 0)
            {
                // Only the first turret found receives hits; any later ones are ignored.
                turretSetup = tcs[0];
            }
        }
        ownerBrain.normaliseCalcFrom = AIBrain.NormalisedCalc.FromFeet;
    }
    public override void LateInit() {
        TintChildMaterials tcm = ownerBrain.GetComponentInChildren<TintChildMaterials>();
        if (tcm)
        {
            tcm.isActiveTarget = true;
        }
        base.LateInit();
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
	public override void PostWeaponAdd()
	{
		base.PostWeaponAdd();
	}
	
	//------ ------ ------ ------ ------ ------ ------ ------ ------ ------
	protected override int EvaluateWeight () {
        return 0;
	}

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionName() {
        return "AIAction_TurretHit";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override string ActionTokenName() {
        return "turrethit";
    }

    //------ ------ ------ ------ ------ ------ ------ ------ ------ ------
    public override bool ActionProcessHit(HitInfo hitInfo) {
        if (turretSetup != null)
        {
            turretSetup.ApplyHit();
        }

        // The tint lookup is cached on the first hit; a brain without a tint searches again on
        // every hit.
        if(hitTint == null)
            hitTint = ownerBrain.GetComponentInChildren<TintChildMaterials>();

        if (hitTint && hitInfo.AttackerIsPlayer())
        {
            hitTint.FlashMe(Color.white);
        }

        // Returns false on every hit, whatever was applied.
        return false;
    }
}
