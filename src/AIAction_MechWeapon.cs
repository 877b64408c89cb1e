/*
 * Takes its owner out of play. On the first awake update it deactivates the owner's GameObject and
 * records this, and from then on EvaluateWeight bids FORCE_REMOVE for a living owner instead of
 * BACKGROUND.
 */
using UnityEngine;

public class AIAction_MechWeapon : AIAction {
	
	bool reparentedWeapons = false;

	public AIAction_MechWeapon()
		: base() {
			
	}
	
	public override void InitialiseAction() {
		base.InitialiseAction();
	}
	
	protected override int EvaluateWeight() {
		if (ownerBrain.isDead()) {
			return 0;
		}

		if (reparentedWeapons){
			return (int)ActionWeights.FORCE_REMOVE;
		}
		
		return (int)ActionWeights.BACKGROUND;
	}

	private void ReparentWeapons(){
		// The flag is set before deactivation, so the deactivation happens only once.
		reparentedWeapons = true;
		ownerBrain.gameObject.SetActive(false);
	}
	
	#region Update
	
	public override void BrainAwakeUpdate() {
		if (!reparentedWeapons){
			ReparentWeapons();
		}
	}
	
	#endregion
	
	public override string ActionName() {
		return "AIAction_MechWeapon";
	}
	
	public override string ActionTokenName() {
		return "mechweapon";
	}
	
	
	public override string ActionStatus() {
		return base.ActionStatus();
	}
}
