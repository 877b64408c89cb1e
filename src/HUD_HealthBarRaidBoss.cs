using UnityEngine;

/// <summary>
/// The boss health bar of the HUD (element HUD_BossDamage): its "Image:Fill" shows the boss's health
/// as a share of its maximum.
/// </summary>
public class HUD_HealthBarRaidBoss : HUD_ElementBase
{
	private const string elementName = "HUD_BossDamage";

	private float maxHealth = 0.0f;
	private float health = 0.0f;

	/// <summary>
	/// Sets the boss's maximum health; with refill the bar shows it at full health.
	/// </summary>
	public static void SetMaxHealth(float max, bool refill)
	{
		HUD_HealthBarRaidBoss bar = HUDManager.GetHUDElement<HUD_HealthBarRaidBoss>(elementName);
		if (bar == null)
		{
			return;
		}
		bar.maxHealth = max;
		bar.health = refill ? max : Mathf.Min(bar.health, max);
		bar.UpdateFill();
	}

	public static void SetHealth(float health)
	{
		HUD_HealthBarRaidBoss bar = HUDManager.GetHUDElement<HUD_HealthBarRaidBoss>(elementName);
		if (bar == null)
		{
			return;
		}
		bar.health = health;
		bar.UpdateFill();
	}

	private void UpdateFill()
	{
		UIImage fill = Helper.FindInChildren<UIImage>(this, "Image:Fill");
		if (fill != null)
		{
			fill.FillAmount = (maxHealth > 0.0f) ? Mathf.Clamp01(health / maxHealth) : 0.0f;
		}
	}
}
