/*
 * Handles the reveal stage of a mine tied to a building. InitialiseAction finds the first
 * MineController under the owner and the building that owns its spawn node. EvaluateWeight bids 2
 * only while that building is active, the mine is below Explode mode and the reveal range check
 * passes. The first awake update after each initialisation calls TriggerReveal once.
 */
using UnityEngine;

public class AIAction_MineActive : AIAction
{
		private BuildingController ownerBuilding;
		private MineController mineController;
        private bool firstTime = true;

        public AIAction_MineActive()
			: base()
		{
		}

		public override void InitialiseAction()
		{
			base.InitialiseAction();
			
			// If the owner or spawn node is missing, both references stay unset and EvaluateWeight
			// returns 0.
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

            // Re-armed on every initialisation, so each one permits one more reveal.
            firstTime = true;
		}

		protected override int EvaluateWeight()
		{
			// mine is attatched to a building that has been deactivated, don't do anything.
			if (ownerBuilding == null || !ownerBuilding.IsActive)
				return 0;

			// mine cannot detonate
			if (mineController == null || mineController.GetMode() >= MineController.MineMode.Explode)
				return 0;

			// enemy is not in range
			if (!mineController.InRevealRange())
				return 0;

			// Ranks below the 3 bid by AIAction_MineExplode.
			return 2;
		}

        #region Update

        public override void BrainAwakeUpdate()
        {
            if (firstTime)
            {
                MineReveal();

                firstTime = false;
            }
        }

        public void MineReveal()
        {
            if (mineController == null)
                return;

            mineController.TriggerReveal();
        }

        #endregion

        public override string ActionName()
		{
			return "AIAction_MineActive";
		}

		public override string ActionTokenName()
		{
			return "mineactive";
		}


		public override string ActionStatus()
		{
			return base.ActionStatus();
		}
}
