/*
 * Removes its owner once the owner leaves the screen after having been seen, or if it never
 * appears on screen within five seconds. BrainAwakeUpdate runs this check every tick, and
 * InitialiseAction resets the seen flag and the timer.
 */
using UnityEngine;

public class AIAction_DeleteOffscreen : AIAction
{
	public AIAction_DeleteOffscreen()
	{
	}

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		this.hasBeenOnScreen = false;
		this.offscreenTimer = 0f;
	}

	public override void LateInit()
	{
	}

	protected override int EvaluateWeight()
	{
		return (int)ActionWeights.BACKGROUND;
	}

	public override void BrainAwakeUpdate()
	{
		if (this.hasBeenOnScreen)
		{
			if (this.ownerBrain.isOffScreen(this.offscreenValue, this.offscreenValue))
			{
				this.ownerBrain.HandleRemoval();
			}
		}
		else if (this.ownerBrain.isOnScreen(this.onscreenValue, this.onscreenValue))
		{
			this.hasBeenOnScreen = true;
		}
		else
		{
			// The timer only runs while the owner has never been seen; once it has been seen,
			// removal depends only on the off-screen test.
			this.offscreenTimer += Time.deltaTime;
			if (this.offscreenTimer > 5f)
			{
				this.ownerBrain.HandleRemoval();
			}
		}
	}

	public override string ActionName()
	{
		return "AIAction_DeleteOffscreen";
	}

	public override string ActionTokenName()
	{
		return "deleteoffscreen";
	}

	public override string ActionStatus()
	{
		return base.ActionStatus() + string.Format(" Norm [{0:0.00} {1:0.00}] been On {2}", this.ownerBrain.vNormalisedScreen.x, this.ownerBrain.vNormalisedScreen.y, this.hasBeenOnScreen.ToString());
	}

	/// <summary>
	/// Margins passed to the brain's screen tests: removal uses offscreenValue, and the seen check
	/// uses onscreenValue.
	/// </summary>
	public float offscreenValue = 0.3f;

	public float onscreenValue = 0.2f;

	private bool hasBeenOnScreen;

	private float offscreenTimer;
}
