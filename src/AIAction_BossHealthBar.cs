/*
 * Keeps the boss damage HUD in step with the owner's health and always weighs BACKGROUND. The
 * first evaluation that finds a brain, character and health component shows the HUD and sets its
 * maximum. Later hits update the bar, or hide the HUD once the brain reports death.
 */
using UnityEngine;

public class AIAction_BossHealthBar : AIAction
{
	protected bool hasSetupHealthBar;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		this.hasSetupHealthBar = false;
	}

	protected override int EvaluateWeight()
	{
		if (!this.hasSetupHealthBar)
		{
			this.SetUpHealthBar();
		}
		return (int)ActionWeights.BACKGROUND;
	}

	private void SetUpHealthBar()
	{
		// If any reference is missing, setup is retried on each evaluation.
		if (this.ownerBrain != null && this.ownerBrain.ownerChar != null && this.ownerBrain.ownerChar.healthComponent != null)
		{
			HUDManager.Show("HUD_BossDamage", true, true);
			HUD_HealthBarRaidBoss.SetMaxHealth(this.ownerBrain.ownerChar.healthComponent.MaxHealth, true);
			this.hasSetupHealthBar = true;
			HUD_3DHUDWorldPositioner[] componentsInChildren = this.ownerBrain.ownerChar.healthComponent.EnemyHealthBar.GetComponentsInChildren<HUD_3DHUDWorldPositioner>(true);
			if (componentsInChildren != null && componentsInChildren.Length > 0 && componentsInChildren[0] != null)
			{
				// Shifts the first world-positioned element of the enemy's own health bar by
				// -10000 on screen Y.
				componentsInChildren[0].screenPosAdjust = Vector3.up * -1E+4f;
			}
		}
	}

	private void UpdateHealthBar()
	{
		// Clamped at zero so that overkill damage never shows as negative health.
		HUD_HealthBarRaidBoss.SetHealth(Mathf.Max(this.ownerBrain.ownerChar.healthComponent.health, 0f));
	}

	public override bool ActionProcessHit(HitInfo hitInfo)
	{
		if (this.ownerBrain.isDead())
		{
			HUDManager.Hide("HUD_BossDamage");
		}
		else
		{
			this.UpdateHealthBar();
		}
		return false;
	}

	public override string ActionName()
	{
		return "AIAction_BossHealthBar";
	}

	public override string ActionTokenName()
	{
		return "bosshealthbar";
	}
}
