/*
 * Forces itself active once the game controller reports Complete. The first evaluation in that
 * state crossfades to the celebrate animation.
 */
using UnityEngine;

public class AIAction_Celebrate : AIAction
{
	public static int animVar_CelebrateTrigger = Animator.StringToHash("TriggerCelebrate");

	public static int animID_Celebrate = Animator.StringToHash("Celebrate");

	public static float normalisedStartTime = 0f;

	private bool hasBegunCelebration;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		this.hasBegunCelebration = false;
	}

	protected override int EvaluateWeight()
	{
		if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.Complete)
		{
			if (!this.hasBegunCelebration)
			{
				this.ownerBrain.ownerAnim.CrossFade(AIAction_Celebrate.animID_Celebrate, 0.25f, -1, AIAction_Celebrate.normalisedStartTime);
				// This value is static, so every celebrating instance shares it. Successive starts
				// fall at 0, 0.25, 0.5, 0.75, 1.0, then 1.25 wraps to 0.25.
				AIAction_Celebrate.normalisedStartTime += 0.25f;
				if (AIAction_Celebrate.normalisedStartTime > 1f)
				{
					AIAction_Celebrate.normalisedStartTime -= 1f;
				}
				this.hasBegunCelebration = true;
			}
			return (int)ActionWeights.FORCE_ACTIVE;
		}
		// Weighs 0 until the game is Complete.
		return 0;
	}

	public override string ActionName()
	{
		return "AIAction_Celebrate";
	}

	public override string ActionTokenName()
	{
		return "celebrate";
	}

	public override string ActionStatus()
	{
		return base.ActionStatus();
	}
}
