/*
 * Runs a boss enemy's death and keeps its health bar on the HUD. While the boss is alive,
 * EvaluateWeight shows the bar once a damage handler exists, updates it on each evaluation and
 * returns 0. After death, and only while okToDieReact is set, the first evaluation runs DoDeath.
 * Later evaluations count down a timer armed by the "end" animation event and then notify the
 * action scene and the owning building. The DEATH weight is returned throughout that phase.
 */
using UnityEngine;
using System.Collections.Generic;
using Fabric;

public class AIAction_MechBossDeath : AIAction
{
	public static int animVar_DeadTrigger = Animator.StringToHash("DeadTrigger");
	public float weaponDrop = 5f;
	public float endDelay = 3f;
	
	/// <summary>
	/// Negative means unarmed, and the countdown runs only while the value is above zero.
	/// </summary>
	private float endTimer = -1f;
	private bool hasDied = false;
	/// <summary>
	/// Reset here so that the next evaluation with a damage handler shows the boss bar.
	/// </summary>
	private bool showingHud = false;
	public string healthType = "frombuilding";

	
	public override void InitialiseAction()
	{
		base.InitialiseAction();
		hasDied = false;
		if (ownerBrain != null && ownerBrain.ownerChar != null)
			ownerBrain.ownerChar.requiresHealthHUD = false;
		
		HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
		if (hud != null)
			hud.ShowEnemyKillsHUD(false);

		showingHud = false;
	}
	
	protected override int EvaluateWeight()
	{
		if (!showingHud && ownerBrain.ownerChar.damageHandlerRef != null)
		{
			HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
			if (hud != null)
			{
				hud.ShowBossHealthHUD(true, ownerBrain.ownerChar.damageHandlerRef.GetDamageElement());
				showingHud = true;
			}
		}
		if (ownerBrain.isDead())
		{
			// hide
			if (CameraManager.GetMode() == CameraManager.CameraMode.Proxy)
			{
				ownerBrain.SetRender(false, false);
			}
			
			if (ownerBrain.okToDieReact)
			{
				if (!hasDied)
				{
					DoDeath();
				}
				
				else if (endTimer > 0)
				{
					// Decremented by frame time, so with endDelay at 3 the notifications fire
					// about three seconds after the "end" event. They fire only once per event,
					// because the timer then stays at or below zero.
					endTimer -= Time.deltaTime;
					
					if (endTimer <= 0)
					{
						ownerBrain.ownerEnemyController.SignalActionSceneOnDeath();
						
						if (ownerBrain.ownerBuilding != null)
						{
							ownerBrain.ownerBuilding.OnEnemyDeath(ownerBrain.ownerEnemyController);
						}
					}
				}

				return (int)ActionWeights.DEATH;
			}
		}
		else
		{
			//update boss health HUD
			HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
			if (hud != null)
			{
				Health health = ownerBrain.ownerChar.healthComponent;
				hud.UpdateBossHealthHUD(health.health / health.MaxHealth);
			}
		}
		
		// Reached while alive, or while dead with okToDieReact still false, so the action does not
		// win in those cases.
		return 0;
	}
		
	public override void OnAnimEvent_AIBrainHandler(string actionID)
	{
		switch (actionID)
		{
			case "shakeDeath":
			{
				CameraManager.SetShake(3.0f, 5.0f);
				GameObject go = Helper.FindInChildren(ownerBrain.gameObject, "CollapseVFX");
				if(go)
				{
					go.SetActive(true);
				}
				break;
			}
			
			case "end" :
			{	
				if(ownerBrain && ownerBrain.ownerEnemyController)
				{					
					// Arms the countdown only when the brain and enemy controller exist, since the
					// countdown's end calls into the controller.
					endTimer = endDelay;
					return;
				}
				break;
			}
		}
	}
	
	public void DropWeapon()
	{
		ownerBrain.ownerChar.DetachWeapon(weaponDrop);
	}
	
	/// <summary>
	/// Blocks slow motion, drops the weapon using weaponDrop, fires the dead trigger, swaps the
	/// music and removes the boss health bar. hasDied keeps it from running twice.
	/// </summary>
	private void DoDeath()
	{
		MonoSingletonAuto<SquadController>.Instance.SetSlowMoAllowed(false);
		DropWeapon();
		hasDied = true;
		ownerBrain.ownerAnim.SetTrigger(AIAction_Death.animVar_DeadTrigger);
		
		// music stuff here
		Fabric.EventManager.Instance.PostEvent("Music/Mission_FinalStage", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Music/Mission_Complete");
		
		HUD_UI2D hud = HUDManager.GetHUDElement<HUD_UI2D>("HUD_UI2D");
		
		if(hud != null)
		{
			//remove boss health hud
			hud.ShowBossHealthHUD(false, DamageHandlerBase.DamageElement.Undefined);
		}
	}
	
	public override string ActionName()
	{
		return "AIAction_MechBossDeath";
	}
	
	public override string ActionTokenName()
	{
		return "mechbossdeath";
	}
	
	public override string ActionStatus()
	{
		return base.ActionStatus();
	}
	
	private static Dictionary<string, int> aff = null;
}
