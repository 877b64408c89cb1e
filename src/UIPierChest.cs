/*
 * Drives a floating chest through a small mode machine with three registered modes: 0 idle, 1
 * falling through the air, 2 floating in the water. SetInAir starts a three-second drop toward a
 * splashdown pose, and the drop hands over to the water mode by itself; SetInWater jumps straight
 * to the water mode and skips the splash animation. Only a chest in the water can be invoked.
 * Invoking it hides the chest, marks it sold and starts a coroutine that spawns the reward
 * pickups, asks the profile to sell the card, waits for the reply and then destroys the chest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class UIPierChest : UISelectable
{
	public enum Mode
	{
		None,
		InAir,
		InWater
	}

	public int pierID;

	public MetaID cardID;

	public bool sold;

	private LogicControllerBase logicController = new LogicControllerBase();

	private Vector3 startPos;

	private Quaternion startRot;

	private Vector3 splashdownPos;

	private Quaternion splashdownRot;

	private float dropTimer;

	private float dropTimerMax;

	private bool skipSplash;

	/// <summary>
	/// Mode 0 has no callbacks, so a chest idles until SetInAir or SetInWater is called.
	/// </summary>
	private void Awake()
	{
		logicController.RegisterLogicMode(0);
		logicController.RegisterLogicMode(1, InAirBegin, InAirUpdate, InAirEnd);
		logicController.RegisterLogicMode(2, InWaterBegin, InWaterUpdate, InWaterEnd);
		logicController.SetLogicMode(0);
	}

	/// <summary>
	/// The mode machine needs this per-frame tick to run the Update callback of the current mode;
	/// the InAir drop advances only here.
	/// </summary>
	private void Update()
	{
		logicController.UpdateController();
	}

	/// <summary>
	/// Records the current transform as the start of the drop, so the chest should already be at
	/// its launch point when this is called.
	/// </summary>
	public void SetInAir(Vector3 splashdownPos, Quaternion splashdownRot)
	{
		startPos = base.transform.position;
		startRot = base.transform.rotation;
		this.splashdownPos = splashdownPos;
		this.splashdownRot = splashdownRot;
		logicController.SetLogicMode(1);
	}

	/// <summary>
	/// Start and splashdown are both set to the current pose, so the chest stays where it is. The
	/// skipSplash flag makes InWaterBegin play the loop instead of the splash.
	/// </summary>
	public void SetInWater()
	{
		startPos = base.transform.position;
		startRot = base.transform.rotation;
		splashdownPos = base.transform.position;
		splashdownRot = base.transform.rotation;
		skipSplash = true;
		logicController.SetLogicMode(2);
	}

	public override bool CanInvoke()
	{
		if (logicController.GetLogicMode() == 2)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The coroutine runs on the MenuController because this object is deactivated on the next
	/// lines, and Unity cannot start a coroutine on an inactive object.
	/// </summary>
	public override void Invoke()
	{
		GameObject gameObject = ZALVATIA.SceneManager.ObjectPools.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPierChestOpenEffect);
		if (gameObject != null)
		{
			gameObject.transform.position = base.transform.position;
		}
		base.gameObject.SetActive(false);
		sold = true;
		MonoSingleton<MenuController>.Instance.StartCoroutine(RequestSellChest_Async());
	}

	/// <summary>
	/// Each lookup in the chain (card id, card, misc definition, reward list) ends the coroutine
	/// early if it yields null, before any reward is shown or any sell request is sent.
	/// </summary>
	private IEnumerator RequestSellChest_Async()
	{
		bool responseComplete = false;
		bool responseError = false;
		if (cardID == null)
		{
			yield break;
		}
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardID);
		if (card == null)
		{
			yield break;
		}
		MiscCardDefinition miscCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<MiscCardDefinition>(card.FID);
		if (miscCardDef == null)
		{
			yield break;
		}
		List<KeyValuePair<string, int>> sellRewards = miscCardDef.GetSellRewards();
		if (sellRewards == null)
		{
			yield break;
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_OpenChest");
		// Spawns one collect item per reward entry, starting from the chest position and parented
		// under the level grid; the key is the resource name and the value is the amount.
		foreach (KeyValuePair<string, int> sellReward in sellRewards)
		{
			UIRewardMonitor.CreateCollectResourceItem(base.transform.position, MonoSingletonAuto<LevelBuilder>.Instance.GetGrid().transform, card, sellReward.Key, sellReward.Value);
		}
		MonoSingletonAuto<ProfileManager>.Instance.RequestSellCards(new MetaID[1] { card.IID }, delegate(bool error)
		{
			responseComplete = true;
			responseError = error;
		});
		// The callback sets responseComplete, so this loop waits one frame at a time until the
		// server replies. The chest is destroyed only after that, whether or not the reply was an
		// error.
		while (!responseComplete)
		{
			yield return null;
		}
		if (responseError)
		{
			ServerErrorHandler.ProcessServerError();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void InAirBegin(int prevMode)
	{
		ZALVATIA.TimelineController componentInChildren = base.transform.GetComponentInChildren<ZALVATIA.TimelineController>();
		if (componentInChildren != null)
		{
			componentInChildren.PlayRange("InAir");
		}
		// The drop always lasts 3 seconds from the moment the mode begins.
		dropTimer = 0f;
		dropTimerMax = 3f;
	}

	private void InAirUpdate()
	{
		dropTimer += Time.deltaTime;
		if (dropTimer < dropTimerMax)
		{
			// The position moves linearly while the rotation keeps its start value until the drop
			// ends. For example, after 1.5 s t is 0.5 and the chest is halfway to the splashdown
			// point.
			float t = dropTimer / dropTimerMax;
			base.transform.position = Vector3.Lerp(startPos, splashdownPos, t);
		}
		else
		{
			// Snaps to the exact splashdown pose and then switches to the water mode, so the
			// splash animation plays right after the drop.
			base.transform.position = splashdownPos;
			base.transform.rotation = splashdownRot;
			logicController.SetLogicMode(2);
		}
	}

	private void InAirEnd(int nextMode)
	{
	}

	private void InWaterBegin(int prevMode)
	{
		ZALVATIA.TimelineController componentInChildren = base.transform.GetComponentInChildren<ZALVATIA.TimelineController>();
		if (componentInChildren != null)
		{
			if (skipSplash)
			{
				componentInChildren.PlayRange("InWaterLoop");
				skipSplash = false;
			}
			else
			{
				componentInChildren.PlayRange("InWater");
			}
		}
	}

	private void InWaterUpdate()
	{
	}

	private void InWaterEnd(int nextMode)
	{
	}
}
