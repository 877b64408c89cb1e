using UnityEngine;

/// <summary>
/// An enemy's reaction to being hit: every hit flashes its tint components, and a hit it may react
/// to plays the hit animation and takes over the brain (weight HIT) for hitReactTime seconds.
/// </summary>
public class AIAction_Hit : AIAction
{
	public float hitReactTime = 0.6f;

	/// <summary>
	/// Hits from the player flash this colour.
	/// </summary>
	public Color flashColour = Color.white;

	private float hitReactTimer;

	private TintChildMaterials[] flashTints;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		hitReactTimer = 0f;
	}

	public override void LateInit()
	{
		base.LateInit();
		UpdateFlashTintComponents(false);
	}

	/// <summary>
	/// Collects the tint components under the brain again, e.g. after weapons were attached to it.
	/// With refreshMaterials their materials are gathered again too.
	/// </summary>
	public void UpdateFlashTintComponents(bool refreshMaterials)
	{
		flashTints = ownerBrain.GetComponentsInChildren<TintChildMaterials>(true);
		if (!refreshMaterials)
		{
			return;
		}

		foreach (TintChildMaterials tint in flashTints)
		{
			tint.UpdateChildMaterials();
		}
	}

	protected override int EvaluateWeight()
	{
		if (ownerBrain.isDead())
		{
			return 0;
		}

		if (hitReactTimer > 0f)
		{
			hitReactTimer -= Time.deltaTime;
			return (int)ActionWeights.HIT;
		}

		return 0;
	}

	public override bool ActionProcessHit(HitInfo hitInfo)
	{
		if (flashTints == null)
		{
			UpdateFlashTintComponents(false);
		}
		if (hitInfo.AttackerIsPlayer())
		{
			foreach (TintChildMaterials tint in flashTints)
			{
				if (tint != null)
				{
					tint.FlashMe(flashColour);
				}
			}
		}

		if (ownerBrain.isDead() || !ownerBrain.okToHitReact || hitReactTimer > 0f)
		{
			return false;
		}

		if (ownerBrain.ownerAnim != null)
		{
			ownerBrain.ownerAnim.SetFloat(AIBrainManager.animID_Hit, 1f);
			ownerBrain.ownerAnim.SetTrigger(AIBrainManager.animID_HitTrigger);
		}
		hitReactTimer = hitReactTime;

		return false;
	}

	public override string ActionName()
	{
		return "AIAction_Hit";
	}

	public override string ActionTokenName()
	{
		return "hit";
	}

	public override string ActionStatus()
	{
		return string.Format("{0} react {1:0.00}s", base.ActionStatus(), hitReactTimer);
	}
}
