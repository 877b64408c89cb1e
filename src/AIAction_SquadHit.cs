using UnityEngine;

/// <summary>
/// The squad member's reaction to hits, run from the brain's background: flashes the member, plays
/// a hit reaction at most every hitReactTime seconds, and keeps it from taking damage while t
/// counts down (set when it swaps in after a member's death). The controlled member also carries
/// the squad's health meter above its head.
/// </summary>
public class AIAction_SquadHit : AIAction_SquadMember
{
	/// <summary>
	/// Seconds left during which the member takes no damage.
	/// </summary>
	public float t = 0f;

	public float hitReactTime = 0.5f;

	/// <summary>
	/// Height above the member's feet where the health meter sits on screen.
	/// </summary>
	public float healthMeterHeight = 2.2f;

	private float hitReactTimer = 0f;

	private TintChildMaterials hitTint;

	protected override int EvaluateWeight()
	{
		if (ownerBrain.isDead())
		{
			return 0;
		}

		return (int)ActionWeights.BACKGROUND;
	}

	public override void BrainAwakeUpdate()
	{
		if (t > 0f)
		{
			t -= Time.deltaTime;
			ownerBrain.okToDamage = (t <= 0f);
		}

		if (hitReactTimer > 0f)
		{
			hitReactTimer -= Time.deltaTime;
		}

		if (IsActiveSquadMember() && ownerBrain.iAmActive)
		{
			UpdateHealthMeterPosition();
		}
	}

	private void UpdateHealthMeterPosition()
	{
		Camera mainCamera = CameraManager.GetMainCamera();
		if (mainCamera == null)
		{
			return;
		}

		// Screen y runs upwards and the HUD's downwards.
		Vector3 location = mainCamera.WorldToScreenPoint(ownerBrain.transform.position + Vector3.up * healthMeterHeight);
		HUD_UI2D.SetSquadHealthMeterScreenPosition(location.x, Screen.height - location.y);
	}

	public override bool ActionProcessHit(HitInfo hitInfo)
	{
		if (ownerBrain.isDead())
		{
			return false;
		}

		if (hitTint == null)
		{
			hitTint = ownerBrain.GetComponentInChildren<TintChildMaterials>();
		}
		if (hitTint != null)
		{
			hitTint.FlashMe(Color.red);
		}

		if (hitReactTimer <= 0f && ownerBrain.okToHitReact && ownerBrain.ownerAnim != null)
		{
			ownerBrain.ownerAnim.SetFloat(AIBrainManager.animID_Hit, 1f);
			ownerBrain.ownerAnim.SetTrigger(AIBrainManager.animID_HitTrigger);
			hitReactTimer = hitReactTime;
		}

		return false;
	}

	public override string ActionName()
	{
		return "AIAction_SquadHit";
	}

	public override string ActionTokenName()
	{
		return "squadhit";
	}

	public override string ActionStatus()
	{
		return string.Format("{0} safe {1:0.00}s", base.ActionStatus(), t);
	}
}
