using UnityEngine;

/// <summary>
/// Intro of an assault helicopter: it rises from where it spawned by takeOffHeight over
/// takeOffTime, unhittable, holding the brain at INTRO weight; then it leaves the brain.
/// </summary>
public class AIAction_HeliAssaultTakeOff : AIAction
{
	public float takeOffHeight = 8f;

	public float takeOffTime = 2f;

	private Vector3 vStartPos;

	private float timer;

	private bool started;

	private bool finished;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		started = false;
		finished = false;
		timer = 0f;
	}

	protected override bool RemoveActionOnDeactivate()
	{
		return true;
	}

	protected override int EvaluateWeight()
	{
		if (finished || ownerBrain.isDead())
		{
			return 0;
		}

		return (int)ActionWeights.INTRO;
	}

	public override void BrainAwakeUpdate()
	{
		if (finished)
		{
			return;
		}

		if (!started)
		{
			started = true;
			vStartPos = ownerBrain.ownerObject.transform.position;
			ownerBrain.okToDamage = false;
			ownerBrain.SetRender(true);
		}

		timer += Time.deltaTime;
		float blend = (takeOffTime > 0f) ? Mathf.Clamp01(timer / takeOffTime) : 1f;
		// Eases in and out, so the climb starts and stops gently.
		ownerBrain.ownerObject.transform.position = vStartPos + Vector3.up * (takeOffHeight * AIBrain.EaseNormalised(blend, 2f));

		if (blend >= 1f)
		{
			finished = true;
			ownerBrain.okToDamage = true;
			removeMeFromBrain = true;
		}
	}

	public override string ActionName()
	{
		return "AIAction_HeliAssaultTakeOff";
	}

	public override string ActionTokenName()
	{
		return "heliintro";
	}
}
