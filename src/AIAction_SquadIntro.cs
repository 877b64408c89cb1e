/*
 * An AI action that hides its owner once weapons are added, shows it again on an "activate"
 * animation event, and keeps intro weight until the camera has been in proxy mode and then left
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIAction_SquadIntro : AIAction
{
	private static Dictionary<string, int> switchMap;
	private float normalizedEnd = .95f;
	private bool foundProxyMode;

	public AIAction_SquadIntro()
	{
	}

	public override void InitialiseAction()
	{
		base.InitialiseAction();
	}

	public override void PostWeaponAdd()
	{
		ownerBrain.SetRender(false, false);
	}

	protected override bool RemoveActionOnDeactivate()
	{
		return true;
	}

	protected override int EvaluateWeight()
	{
		AnimatorStateInfo currentAnimatorStateInfo = ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0);
		CameraManager.CameraMode cameraMode = CameraManager.GetMode();
		if (cameraMode == CameraManager.CameraMode.Proxy)
		{
			foundProxyMode = true;
			return (int)ActionWeights.INTRO;
		}

		// Once proxy mode has been seen, this flag stays set, so any later non-proxy camera mode
		// yields -1 instead of the intro weight.
		if (foundProxyMode)
		{
			return -1;
		}
		return (int)ActionWeights.INTRO;
	}

	public override void OnAnimEvent_AIBrainHandler(string messageString)
	{
		switch (messageString)
		{
			// Any other message is ignored.
			case "activate":
				ownerBrain.SetRender(true, false);
				break;
		}
	}

	public override string ActionName()
	{
		return "AIAction_SquadIntro";
	}

	public override string ActionTokenName()
	{
		return "squadintro";
	}


}
