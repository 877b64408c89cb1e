/*
 * Handles the priming stage of a mine, using the same building and MineController lookup as the
 * other mine actions. EvaluateWeight makes the owner visible. When the building is active, the
 * mine is below Primed mode and priming range is reached, it calls TriggerPrime itself, so priming
 * happens during weighing. It returns 0 on every path. BrainAwakeUpdate also primes once after
 * each initialisation.
 */
using UnityEngine;

public class AIAction_MineInactive : AIAction
{
		private BuildingController ownerBuilding;
		private MineController mineController;
        private bool firstTime = true;

        public AIAction_MineInactive()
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
			// Rendering is turned on before any check, so the mine shows even when its building is
			// inactive.
			ownerBrain.SetRender(true);
			// mine is attatched to a building that has been deactivated, don't do anything.
			if (ownerBuilding == null || !ownerBuilding.IsActive)
				return 0;

			// mine cannot prime
			if (mineController == null || mineController.GetMode() >= MineController.MineMode.Primed)
				return 0;

			// enemy is not in range
			if (!mineController.InPrimeRange()) {
				return 0;
			}

			// Can repeat on later evaluations until GetMode reports Primed or beyond.
			mineController.TriggerPrime();

			return 0;
		}

        #region Update

        public override void BrainAwakeUpdate()
        {
            if (firstTime)
            {
                MinePrime();

                firstTime = false;
            }
        }

        public void MinePrime()
        {
            if (mineController == null)
                return;

            mineController.TriggerPrime();
        }

        #endregion

        public override string ActionName()
		{
			return "AIAction_MineInactive";
		}

		public override string ActionTokenName()
		{
			return "mineinactive";
		}


		public override string ActionStatus()
		{
			return base.ActionStatus();
		}
}
