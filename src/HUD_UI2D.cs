/*
 * Runs the in-mission 2D HUD. Awake calls Bind once to find every named UI child, OnEnable resets
 * the per-mission state, and Update ticks the slow-motion easing, skill bars, per-squad health,
 * timer, damage stars, loot counters and the tutorial onboarding text and arrow each frame. Other
 * game code mostly reaches it through static methods that look the instance up with
 * HUDManager.GetHUDElement and do nothing when it is not registered. Slow motion is a
 * target/current pair: SetSlowMotion and ForceSlowMoOff move the target, and UpdateSlowMotion
 * steps Time.timeScale toward it. Static onboarding fields, set in OnEnable and ShowStage, decide
 * which tutorial text and arrow Update shows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Bind fills the fields from named children. Per-squad arrays hold four slots indexed by squad
/// index 0 to 3, matching the loops in Bind, OnEnable, OnDisable and Update.
/// </summary>
public class HUD_UI2D : HUD_ElementBase
{
	// references to the UIGrids that are the squad and health meters
	private UIGrid uiImageSquadHealthMeter = null;

	// timer text
	private UITextBlock uiTextBlockTimer = null;

	/// <summary>
	/// Timeline found on the surrender button; Update switches it between "ActiveRange" and
	/// "InactiveRange" when level time falls under 10 seconds.
	/// </summary>
	ZALVATIA.TimelineController uiLowTimeHighlighter;

	// reward text
	private UITextBlock uiTextBlockDefeat = null;
	private UIGrid uiGridAvailableLoot = null;

	// Need a canvas specifically to be able to change slow motion buttons
	private UICanvas uiCanvasSquadSelect = null;
	private UIGrid uiGridSquadSelect = null;
	private UIGrid uiGridSlowMoTop = null;

	// Grid of player health display
	private UIGrid uiGridHealth = null;
	// Active squad member hp display
	private UITextBlock uiTextBlockHealth = null;

	// surrender button can have 2 states
	private float surrenderAreYouSure = 0f;
	private UIImage uiImageSurrenderIcon = null;

	// overall damage and stars
	private UITextBlock uiTextBlockOverallDamage = null;
	/// <summary>
	/// Update shows the first currentStars of these three images and hides the rest.
	/// </summary>
	private UIImage[] uiImageStars = new UIImage[3];

	// stage large text
	private UIGrid uiGridStage = null;
	private UIGrid uiGridStageLine1 = null;
	/// <summary>
	/// Font scale read from the stage text in Bind. ShowStage restores both stage lines to it, and
	/// ShowStageWall uses 90% of it.
	/// </summary>
	private float uiTextBlockStageValue1Scale = 1.0f;
	private UITextBlock uiTextBlockStageValue1 = null;
	private UITextBlock uiTextBlockStageValue2 = null;

	// enemy info
	private UIGrid uiGridEnemyInfo = null;
	private UISystemText uiSysTextEnemyName = null;
	private UIImage uiImageEnemyLeagueMajor = null;
	private UIImage uiImageEnemyLeagueMinor = null;
	// stage infos (text under STAGE #)
	private UITextBlock uiTextBlockKillsRequiredValue1 = null;
	private UITextBlock uiTextBlockKillsRequiredValue2 = null;
	private UIGrid uiGridSpecialButtons = null;

	private UIRoot uiRoot = null;

	// onboarding arrow
	private UIGrid uiGridTutorialArrow = null;
	ZALVATIA.TimelineController uiTimelineControllerArrow = null;
	/// <summary>
	/// When non-null, UpdateArrow shows the arrow and places it over this element; null hides the
	/// arrow on the next update.
	/// </summary>
	UIElement elementToTrack = null;
	TimeModifier timeModTutorialArrow = null;
	/// <summary>
	/// Real-time seconds driving the sine wobble of the moving arrow; Update resets it to zero
	/// whenever the moving arrow is not wanted.
	/// </summary>
	float trackTimer = 0.0f;
	/// <summary>
	/// True only for the wobbling level-1 arrow set by ArrowTrackMoving; ArrowTrack and RemoveArrow
	/// clear it.
	/// </summary>
	bool trackMoving = false;
	/// <summary>
	/// HideOnboarding latches this once the slow-mo button has been pressed at a cover point.
	/// ShowStage reads it on level 1, and OnEnable clears it.
	/// </summary>
	bool pressedThisStage = false;

	// reload prompt
	private UIGrid uiGridReload = null;
	private ZALVATIA.TimelineController timelineReload = null;

	// number of enemies left display
	private UIGrid uiGridEnemyKills = null;
	private UITextBlock uiTextBlockEnemyLeft = null;

	// boss health meter
	private UIGrid uiGridBossHealth = null;
	private UIImage uiImageBossHealth = null;
	/// <summary>
	/// Last fill passed to UpdateBossHealthHUD; a lower new value counts as a hit and triggers the
	/// flash tint.
	/// </summary>
	private float previousBossHealth = 0.0f;
	private float timerBossHealth = 0.0f;

	// ammo HUD
	private UIImage uiImageAmmo = null;
	/// <summary>
	/// Per-instance copy of the ammo image material, so the _Seg and _Value writes in SetAmmo
	/// change this image only and not the shared source material.
	/// </summary>
	private Material uiAmmoMaterial = null;

	// onboarding
	private UIGrid uiGridOnboarding = null;
	private UITextBlock uiTextBlockOnboarding = null;
	/// <summary>
	/// Real-time seconds before the normal onboarding text can reappear. It is held at 1 while
	/// fully slowed, and HideOnboarding also sets it to 1.
	/// </summary>
	private float showOnboardingTimer = 0.0f;
	private string onboardingText = null;
	private string slowOnboardingText = null;
	/// <summary>
	/// True while the slow-mo onboarding text is on screen, so it is shown once per slow-motion
	/// entry and played out once on leaving.
	/// </summary>
	private bool showingSlowText = false;
	/// <summary>
	/// -1 means no tutorial. OnEnable sets 1 to 4 from the active tutorial mission. Because it is
	/// static, ForceFullSpeed can read it without an instance.
	/// </summary>
	public static int onBoardingLevel = -1;
	public static int onBoardingStage = -1;
	/// <summary>
	/// ShowStage sets these from whether the text table has the stage's message keys;
	/// HideOnboarding with keepOff clears them until the next stage.
	/// </summary>
	private static bool hasOnboardingText;
	private static bool hasSlowMoOnboardingText;
	/// <summary>
	/// Vertical offset added to the arrow position. It is set only by ArrowTrack, so
	/// ArrowTrackMoving keeps whatever value the last ArrowTrack call left.
	/// </summary>
	private static float tweakArrowY = -130.0f;

	/// <summary>
	/// Cleared on level 3 in OnEnable and set by the first skill press; while false, the level-3
	/// slow-mo arrow points at the second skill button.
	/// </summary>
	private bool doneSkillTutorial = false;
	private bool doneSwapTutorial = false;

	// special buttons
	private UIImage[] uiImageSkillButtonBG = new UIImage[4];
	private UIGrid[] uiGridSkill = new UIGrid[4];
	private UIGrid[] uiGridSkillCard = new UIGrid[4];
	private XUIButton[] uiButtonSkill = new XUIButton[4];
	private XUIMiniSquadCard[] uiMiniCard = new XUIMiniSquadCard[4];
	private UIImage[] uiImageSkillIcon = new UIImage[4];
	private UIImage[] uiImageSkillBar = new UIImage[4];
	private UIBorder[] uiSkillBorder = new UIBorder[4];
	private UIImage[] uiImageBoost = new UIImage[4];
	private ZALVATIA.TimelineController[] timelineBoost = new ZALVATIA.TimelineController[4];
	private TimeModifier[] timeModBoost = new TimeModifier[4];
	/// <summary>
	/// Last health max and current handed to each mini card. OnEnable seeds them with -1, so the
	/// first Update always redraws every card.
	/// </summary>
	private float[] shownMax = new float[4];
	private float[] shownCurr = new float[4];
	/// <summary>
	/// Last skill bar fill per slot; -1 from OnEnable forces the first redraw because real fills
	/// are between 0 and 1.
	/// </summary>
	private float[] oldSkillBarPos = new float[4];

	/// <summary>
	/// One loot counter. availableValue is what the route offers, currentValue is what
	/// AddLocationRewards has added so far, and displayedValue eases toward currentValue in Update.
	/// The text shows available minus displayed.
	/// </summary>
	public class RewardInfo
	{
		public UITextBlock uiTextBlockAmount = null;
		public UIGrid uiGrid = null;

		public float displayedValue = 0;

		public float currentValue = 0;
		public float availableValue = 0;

		/// <summary>
		/// Looks the grid up by name under the HUD, then finds the amount text inside that grid, so
		/// the text name only needs to be unique within its grid.
		/// </summary>
		public RewardInfo(HUD_UI2D parent, string gridName, string textBlock)
		{
			uiGrid = Helper.FindInChildren<UIGrid>(parent, gridName);
			uiTextBlockAmount = Helper.FindInChildren<UITextBlock>(uiGrid, textBlock);
		}
	}

	// rewards
	private Dictionary<string, RewardInfo> rewardInfo = new Dictionary<string, RewardInfo>();

	// at mission end, each building has a score giving 1-3 stars
	// we add the "currentStars" to this every mission and update the calculation until the HUD catches up with the progress bar
	private XUIButton surrenderButton = new XUIButton();
	/// <summary>
	/// Count of attackable buildings on the route, set in OnEnable; it is the denominator of the
	/// "stage/total" text.
	/// </summary>
	public int overallBuildings = 0;
	/// <summary>
	/// ShowNextStage increments this before showing a stage, so the first stage after OnEnable is
	/// numbered 1.
	/// </summary>
	public int currBuilding = 0;
	/// <summary>
	/// Stars currently shown. Update raises it only when the star animation ends, never directly
	/// from the damage value.
	/// </summary>
	public int currentStars = 0;
	/// <summary>
	/// Scaled seconds left on the star animation; while it is above zero, no new animation starts.
	/// </summary>
	public float starAnimationPlaying = 0.0f;

	// animation of added stars
	ZALVATIA.TimelineController starAnimation = null;
	HUD_UIMoveToTarget starMoveToTarget = null;

	// reward info
	ZALVATIA.TimelineController timelineStage = null;
	ZALVATIA.TimelineController timelineEnemyKills = null;
	/// <summary>
	/// Kill count from the previous SetEnemyKills call; a lower new count plays the pulse
	/// animation.
	/// </summary>
	private int previousKills = 0;

	// onboarding
	private ZALVATIA.TimelineController timelineOnboarding = null;
	private TimeModifier timeModOnboarding = null;

	/// <summary>
	/// Element of the current building and the squad element the level-4 tutorial steers toward.
	/// ShowStage sets both: blue buildings want GREEN, red want BLUE, green want RED, and other
	/// buildings leave it Undefined.
	/// </summary>
	private DamageHandlerBase.DamageElement buildingColour = DamageHandlerBase.DamageElement.Undefined;
	private DamageHandlerBase.DamageElement squadTargetColour = DamageHandlerBase.DamageElement.Undefined;

	/// <summary>
	/// Seconds the active member's health readout stays up; any health change or low health resets
	/// it to 2.
	/// </summary>
	public float showHealthTimer = 0.0f;
	public float lastShownHealth = -1.0f;
	/// <summary>
	/// Static, so the click handlers, Update and the static ForceFullSpeed all share one countdown.
	/// </summary>
	public static float forceFullSpeed = 0.0f;

	private XUIButton uiAmmoButton = new XUIButton();

	/// <summary>
	/// Boss bar tint after a hit and its base tint; ShowBossHealthHUD sets them, and
	/// UpdateBossHealthHUD fades from the first to the second.
	/// </summary>
	private Color flashColBossHealth = Color.white;
	private Color colBossHealth = Color.white;

	/// <summary>
	/// Unity runs Awake before the first OnEnable, so every field OnEnable touches is bound by
	/// then.
	/// </summary>
	private void Awake()
	{
		Bind();
	}

	/// <summary>
	/// Unlike SetSlowMotion, this always runs the HUD and audio toggles and then steps
	/// UpdateSlowMotion once. With bInstant the current scale jumps to 1, so that step sets
	/// Time.timeScale to 1 at once. Without it, the scale only rises by one timeScaleRateUp step,
	/// for example 0.05 to 0.10.
	/// </summary>
	public static void ForceSlowMoOff( bool bInstant = false )
	{
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;

		if(uiHUD != null)
		{
			uiHUD.timeScaleTarget = 1.0f;
			if( bInstant )
			{
				uiHUD.timeScale = uiHUD.timeScaleTarget;
			}
			uiHUD.ToogleSlowMoHUD( false );
			uiHUD.ToggleSlowMoAudio( false );
			uiHUD.slowMoActive = false;
			uiHUD.UpdateSlowMotion();
		}
	}

	/// <summary>
	/// Sets only the target, which UpdateSlowMotion eases toward. The HUD and audio toggles run
	/// only when slowMoActive changes. Update calls this every frame during the full-speed
	/// countdown, and it does not repeat the toggles or increment the mission slow-mo count again.
	/// </summary>
	public static void SetSlowMotion( bool toSlowMotion = true )
	{
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;

		if ( uiHUD != null ) {
			if( toSlowMotion )
			{
				uiHUD.timeScaleTarget = uiHUD.timeScaleSlow;
				if( !uiHUD.slowMoActive )
				{
					uiHUD.ToogleSlowMoHUD( true );
					uiHUD.ToggleSlowMoAudio( true );
					uiHUD.slowMoActive = true;
				}
			}
			else
			{
				uiHUD.timeScaleTarget = 1.0f;
				if( uiHUD.slowMoActive )
				{
					uiHUD.ToogleSlowMoHUD( false );
					uiHUD.ToggleSlowMoAudio( false );
					uiHUD.slowMoActive = false;
				}
			}
		}

	}

	/// <summary>
	/// Lower clamp of the eased scale and the target that slow motion uses.
	/// </summary>
	public float timeScaleSlow = 0.05f;
	/// <summary>
	/// Per-frame steps, not per-second ones. Going down from 1 at 0.15 takes 7 frames (0.85, 0.70 …
	/// 0.10, then clamped to 0.05). Coming back up at 0.05 takes 19 frames.
	/// </summary>
	public float timeScaleRateUp = 0.05f;
	public float timeScaleRateDown = 0.15f;
	public float timeScale = 1.0f;
	public float timeScaleTarget = 0.05f;
	public bool slowMoActive = false;

	// this relaxes the slowdown
	public void UpdateSlowMotion()
	{
		// Steps by a fixed amount and does not stop exactly on the target; the clamp keeps the
		// result within timeScaleSlow and 1, which are the two targets this class uses.
		if(timeScaleTarget > timeScale)
		{
			timeScale += timeScaleRateUp;
		}
		else if(timeScaleTarget < timeScale)
		{
			timeScale -= timeScaleRateDown;
		}

		timeScale = Mathf.Clamp(timeScale, timeScaleSlow, 1.0f);

		Time.timeScale = timeScale;
		// Scales the physics step with the time scale so physics runs the same number of steps per
		// real second; at 0.05 the fixed step becomes 0.001.
		Time.fixedDeltaTime = timeScale * 0.02f;
	}

	/// <summary>
	/// Entering slow motion shows the squad-select buttons and adds one to the mission's slow-mo
	/// count; leaving only hides them.
	/// </summary>
	private void ToogleSlowMoHUD( bool toSlowMo )
	{
		if(toSlowMo)
		{
			ShowSquadSelect(true);
			MonoSingletonAuto<MissionManager>.Instance.mission_slomo++;
		}
		else
		{
			ShowSquadSelect(false);
		}
	}

	/// <summary>
	/// Posts Fabric events. Entering halves music volume, lowers in-game SFX pitch and volume,
	/// mutes HUD SFX and starts the slow-mo ambience. Leaving restores each of these to 1 and stops
	/// the ambience.
	/// </summary>
	private void ToggleSlowMoAudio( bool toSlowMo )
	{
		if( toSlowMo )
		{
			Fabric.EventManager.Instance.PostEvent("Group_Music_InGame", Fabric.EventAction.SetVolume, 0.5f);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx_Ingame", Fabric.EventAction.SetPitch, 0.25f);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx_Ingame", Fabric.EventAction.SetVolume, 0.4f);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx_Ingame_Hud", Fabric.EventAction.SetVolume, 0.0f);
			Fabric.EventManager.Instance.PostEvent("Amb/SlowMo");
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent("Group_Music_InGame", Fabric.EventAction.SetVolume, 1.0f);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx_Ingame", Fabric.EventAction.SetPitch, 1.0f);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx_Ingame", Fabric.EventAction.SetVolume, 1.0f);
			Fabric.EventManager.Instance.PostEvent("Group_Sfx_Ingame_Hud", Fabric.EventAction.SetVolume, 1.0f);
			Fabric.EventManager.Instance.PostEvent("Amb/SlowMo", Fabric.EventAction.StopSound);
		}

	}

	// tick the UI in here
	private void Update()
	{
		// Eases the time scale first, so every later step this frame reads the updated timeScale.
		UpdateSlowMotion();

		// forceFullSpeed is used as a countdown in seconds, set to 1 after a skill or squad swap.
		// While it runs, this calls SetSlowMotion(false) to hold full speed. It counts down with
		// unscaled deltaTime, so it lasts the same in real time at any speed.
		if( HUD_UI2D.forceFullSpeed > 0 )
		{
			SetSlowMotion(false);
			HUD_UI2D.forceFullSpeed -= Time.unscaledDeltaTime;
		}
		
		// continuously update the special buttons
		#region Special buttons tick
		for( int i = 0; i < 4; ++i )
		{
			// Counter-scales the boost arrow timeline so it animates at real speed; at timeScale
			// 0.05 its own scale is 20.
			timeModBoost[i].TimeScale = 1.0f / timeScale;

			EquippedSkill equippedSkill = MonoSingletonAuto<SquadSkillManager>.Instance.GetEquippedSkill(i);

			// Skill bars are driven only for skills whose tense is "active"; other slots skip
			// straight to the health update.
			if( equippedSkill != null && 
				equippedSkill.def != null && 
				equippedSkill.def.tense == "active" )
			{
				// states
				float pos = 1.0f;
				bool bIsFrozen = false;
				// States are checked in order: dead (frozen, button off, bar left full), an active
				// duration (bar drains from 1 to 0), out of uses (empty and frozen), then cooldown
				// (fills from 0 to 1, frozen). Otherwise the bar is full and ready. For example,
				// cooldownTimer 3 of cooldown 12 gives pos 0.75.
				if ( !MonoSingletonAuto<SquadController>.Instance.isSquadIndexAlive( i ) )
				{
					bIsFrozen = true;
					uiButtonSkill[i].EnableButton(false);
					SetSkillColour(i, equippedSkill, 0.5f);
				}
				else if( equippedSkill.durationTimer > 0 ) 
				{
					pos = equippedSkill.durationTimer / equippedSkill.def.duration;
				}
				else if( equippedSkill.usedCount >= equippedSkill.def.uses )
				{
					// out of uses, never recharge
					pos = 0;
					bIsFrozen = true;
				}
				else if( equippedSkill.cooldownTimer > 0 ) 
				{
					pos = 1 - equippedSkill.cooldownTimer / equippedSkill.def.cooldown;
					bIsFrozen = true;
				}

				// optimisation
				if( Mathf.Abs( pos - oldSkillBarPos[i] ) > 0.001f )
				{
					// Redraws only when the fill moves by more than 0.001; the button background
					// fill is always the complement of the bar.
					uiImageSkillBar[i].FillAmount = pos;
					uiImageSkillButtonBG[i].FillAmount = 1.0f - pos;
					oldSkillBarPos[i] = pos;
				}

				// Frozen only dims the icon to alpha 0.5, and only the dead branch disables the
				// button. A ready skill re-enables its button and recolours its bar every frame.
				float alpha = bIsFrozen ? 0.5f : 1f;
				if (!bIsFrozen )
				{
					uiImageSkillIcon[i].VertexColour = new UnityEngine.Color(1f,1f,1f,1f);
					uiButtonSkill[i].EnableButton(true);
					SetSkillColour(i, equippedSkill, alpha);
				}

				uiImageSkillIcon[i].VertexColour = new UnityEngine.Color(1f,1f,1f,alpha);
			}

			// per-squad hp
			float health = 0.0f;
			// A dead member, or one without a health component, is passed as 0 of 999 to its card.
			float healthMax = 999.0f;

			// Only living members report health. Dead ones have the "Empty" boost animation forced
			// on them each frame.
			if ( MonoSingletonAuto<SquadController>.Instance.isSquadIndexAlive( i ) )
			{
				// don't show boosts or hp if dead
				EnemyBaseController squadController = MonoSingletonAuto<SquadController>.Instance.GetSquadController( i );
				
				if( squadController != null && squadController.healthComponent != null )
				{
					healthMax = squadController.healthComponent.MaxHealth;
					health = squadController.healthComponent.GetHealth();
				}
			}
			else
			{
				if( timelineBoost[i] != null )
				{
					timelineBoost[i].PlayRange( "Empty", true );
				}
			}

			// optimisation - no need to update unless its different
			if( healthMax != shownMax[i] ||
				health != shownCurr[i] )
			{
				shownCurr[i] = health;
				shownMax[i] = healthMax;
				uiMiniCard[i].ShowHP( health, healthMax );
			}
		}
		#endregion

		// active squad HP
		EnemyBaseController squadUnit = MonoSingletonAuto<SquadController>.Instance.GetActiveSquadMember();
		
		// Percentage of the active member's health. Any change restarts a 2-second display, and at
		// or below 25% the timer is held at 2 with red text, so the readout stays up while health
		// is low.
		float healthPercent = 0.0f;
		if(squadUnit != null && squadUnit.healthComponent != null)
		{
			healthPercent = 100.0f * squadUnit.GetHealth() / squadUnit.healthComponent.MaxHealth;
			if( healthPercent != lastShownHealth )
			{
				lastShownHealth = healthPercent;
				showHealthTimer = 2.0f;
				uiTextBlockHealth.Text = Mathf.RoundToInt( healthPercent ).ToString() + "%";
			}
			if( healthPercent <= 25.0f )
			{
				showHealthTimer = 2.0f;
				uiTextBlockHealth.FontColour = new Color(1.0f, 0.0f, 0.0f, 1.0f);
			}
			else
			{
				uiTextBlockHealth.FontColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
		}
		else
		{
			showHealthTimer = 0.0f;
		}

		if( uiGridSquadSelect.Visibility == UIElement.VisibilityType.Visible )
		{
			showHealthTimer = 0.0f; // force off
		}
		// Counts down with scaled deltaTime, so during slow motion the readout stays up longer in
		// real time.
		if( showHealthTimer > 0 )
		{
			showHealthTimer -= Time.deltaTime;
		}
		uiGridHealth.Visibility = showHealthTimer > 0 ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;

		// timer
		if(surrenderAreYouSure > 0f)
		{
			// When the confirmation lapses, the clock icon and live timer return; until then the
			// timer text keeps showing the surrender prompt.
			surrenderAreYouSure -= Time.deltaTime;
			if(surrenderAreYouSure <= 0f)
			{
				uiImageSurrenderIcon.AtlasSprite = "Icon_Clock";
				uiTextBlockTimer.Text = MissionManager.GetLevelTimeAsString();
			}
		}
		else
		{
			uiTextBlockTimer.Text = MissionManager.GetLevelTimeAsString();
		}

		if( uiLowTimeHighlighter != null )
		{
			// Plays a range only when it differs from the active one, so the animation does not
			// restart every frame; with no active range nothing plays.
			string highlight = (MissionManager.GetLevelTime() < 10.0f) ? "ActiveRange" : "InactiveRange";
			if( uiLowTimeHighlighter.ActiveRange != null && uiLowTimeHighlighter.ActiveRange.identifier != highlight )
			{
				uiLowTimeHighlighter.PlayRange( highlight, false);
			}
		}

		// stars and percentage
		int percentDamage = MonoSingletonAuto<MissionManager>.Instance.CalculateDamagePercent();
		// A rise in stars starts the animation toward the highest newly earned slot (index
		// newStars-1, which is at least 0 because newStars exceeds currentStars). currentStars
		// catches up only after the 1-second animation, so going from 0 to 2 reveals both stars at
		// once at its end.
		int newStars = MonoSingletonAuto<MissionManager>.Instance.DamageToStars(percentDamage);
		uiTextBlockOverallDamage.Text = percentDamage.ToString() + "%";
		if(starAnimationPlaying > 0.0f)
		{
			starAnimationPlaying -= Time.deltaTime;
			if( starAnimationPlaying <= 0.0f )
			{
				currentStars = newStars;
			}
		} 
		else if( newStars > currentStars )
		{
			starAnimation.gameObject.SetActive(true);
			starAnimation.PlayRange ("Show", false);
			starAnimationPlaying = 1.0f;
			starMoveToTarget.Target = uiImageStars[newStars - 1].gameObject;
		}

		for(int i = 0; i < 3; i++)
		{
			uiImageStars[i].Visibility = (i < currentStars) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden; 
		}

		// rewards
		bool startRewards = false;
		// displayedValue closes 5% of the remaining gap each frame, so the text counts down
		// smoothly. For example, available 1000, current 200 and displayed 0 give displayed 10 and
		// text 990 on the next frame.
		foreach( KeyValuePair<string, RewardInfo> r in rewardInfo)
		{
			if( r.Value.currentValue > r.Value.displayedValue )
			{
				r.Value.displayedValue += ((r.Value.currentValue - r.Value.displayedValue)*0.05f);
				r.Value.uiTextBlockAmount.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(r.Value.availableValue - r.Value.displayedValue));
			}
			// A counter shows when anything was offered or earned, and is collapsed otherwise; the
			// loot panel shows if any counter does.
			bool showReward = (r.Value.currentValue != 0 || r.Value.availableValue != 0);
			startRewards = startRewards || showReward;
			r.Value.uiGrid.Visibility = (showReward) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed; 
		}

		// Indexes the two trophy keys directly, so Bind must have added both or the dictionary
		// lookup throws.
		uiTextBlockDefeat.Visibility =((rewardInfo["commodityTrophyLoss"].availableValue != 0) || rewardInfo["commodityTrophyWin"].availableValue != 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed; 
		uiGridAvailableLoot.Visibility = startRewards ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed; 

		// onboarding
		if(onBoardingLevel != -1 && onBoardingStage != -1)
		{
			// Onboarding runs only after OnEnable has picked a level and ShowStage has set a
			// stage. Its timeline is counter-scaled like the boost arrows so it plays at real
			// speed.
			if(HUD_UI2D.hasOnboardingText || HUD_UI2D.hasSlowMoOnboardingText)
			{
				timeModOnboarding.TimeScale = 1.0f / timeScale;
			}

			// Only when both target and current sit at the slow value. The slow-mo text then
			// appears once per slow-motion entry with a level-specific arrow: level 1 wobbles over
			// the health readout, level 2 points at the second squad card, level 3 at the second
			// skill button, and level 4 at a living card of the target element.
			if( timeScaleTarget == timeScaleSlow && timeScale == timeScaleSlow )
			{
				showOnboardingTimer = 1.0f;
				if( hasSlowMoOnboardingText && !showingSlowText )
				{
					uiGridOnboarding.Visibility = UIElement.VisibilityType.Visible;
					if( slowOnboardingText != null )
					{
						uiTextBlockOnboarding.Text = TextManager.Msg(slowOnboardingText);
						timelineOnboarding.PlayRange("Range:In",false);
						showingSlowText = true;
						
						switch( onBoardingLevel )
						{
						case 1:
							{
								ArrowTrackMoving();
							}
							break;
						case 2:
							{
								if(doneSwapTutorial == false)
								{
									ArrowTrack(uiMiniCard[1].GetButton(),-160.0f);
								}
							}
							break;
						case 3:
							{
								if(doneSkillTutorial == false)
								{
									ArrowTrack(uiButtonSkill[1].GetUIButton(),-150.0f);
								}
							}
							break;
						case 4:
							{
								RemoveArrow();
								// check to see if the currently selected squad member is the correct colour. If not, draw arrow at them.
								int activeIndex = MonoSingletonAuto<SquadController>.Instance.SquadIndexActive();
								// The arrow goes to the first living card with the target element
								// only when the active member does not have it; otherwise
								// RemoveArrow above leaves it hidden.
								if( squadTargetColour != DamageHandlerBase.DamageElement.Undefined && uiMiniCard[activeIndex].GetAttackColour() != squadTargetColour )
								{
									// draw arrow
									for( int i = 0; i < uiMiniCard.Length; ++i )
									{
										if( MonoSingletonAuto<SquadController>.Instance.isSquadIndexAlive( i ) && uiMiniCard[i] != null && uiMiniCard[i].GetAttackColour() ==  squadTargetColour )
										{
											ArrowTrack(uiMiniCard[i].GetButton(),-160.0f);
											break;
										}
									}
								}
							}
							break;
						default:
							break;
						}
					}
					else
					{
						uiTextBlockOnboarding.Text = string.Empty;
					}
				}
			}
			else
			{
				// Leaving full slow motion plays the slow text out once. The normal text returns
				// either at once, if slow-mo was pressed at this cover point and the panel is
				// hidden, or when showOnboardingTimer runs out in real time.
				if( showingSlowText ) 
				{
					timelineOnboarding.PlayRange("Range:Out",false);
					showingSlowText = false;
				}
				if( AIAction_SquadSlowMo.pressedThisCoverPoint && hasOnboardingText && showOnboardingTimer == 0.0f && 
					uiGridOnboarding.Visibility == UIElement.VisibilityType.Hidden && onboardingText != null )
				{
					uiGridOnboarding.Visibility = UIElement.VisibilityType.Visible;
					uiTextBlockOnboarding.Text = TextManager.Msg(onboardingText);
					timelineOnboarding.PlayRange("Range:In",false);
				}
				else if(hasOnboardingText && showOnboardingTimer > 0.0f)
				{
					showOnboardingTimer -= Time.unscaledDeltaTime;
					if(showOnboardingTimer <= 0.0f)
					{
						uiGridOnboarding.Visibility = UIElement.VisibilityType.Visible;
						if( onboardingText != null )
						{
							// optimisation - special case for 4
							int activeIndex = MonoSingletonAuto<SquadController>.Instance.SquadIndexActive();
							// On level 4 the text is blanked instead of animated in when the
							// active member already has the target element.
							if( onBoardingLevel == 4 && 
							   squadTargetColour != DamageHandlerBase.DamageElement.Undefined && uiMiniCard[activeIndex].GetAttackColour() == squadTargetColour )
							{
								uiTextBlockOnboarding.Text = string.Empty;
							}
							else
							{
								uiTextBlockOnboarding.Text = TextManager.Msg(onboardingText);
								timelineOnboarding.PlayRange("Range:In",false);
							}
						}
						else
						{
							uiTextBlockOnboarding.Text = string.Empty;
						}
					}
				}

				// Outside full slow motion, only level 1 keeps an arrow, once the reappear timer
				// has run out. Every other case clears the target so UpdateArrow hides it.
				if(onBoardingLevel == 1 && showOnboardingTimer <= 0.0f)
				{
					ArrowTrackMoving();
				}
				else
				{
					elementToTrack = null;
					trackTimer = 0.0f;
				}
			}

			// Runs every onboarding frame after the branches above have chosen the target.
			UpdateArrow();
		}
	}

	// this is a function for point the arrow at a UIElement, which will track around it
	private void ArrowTrack(UIElement element, float tweakY = -150.0f)
	{
		// Passing null hides the arrow on the next UpdateArrow. tweakY goes into the static
		// tweakArrowY and persists into later moving-arrow updates.
		elementToTrack = element;
		trackMoving = false;

		tweakArrowY = tweakY;
	}

	// this ignores elementToTrack and moves the arrow to the health bar, where it moves around
	private void ArrowTrackMoving()
	{
		// Tracks the health readout; UpdateArrow adds the wobble on top and near-freezes the
		// arrow's own timeline.
		trackMoving = true;

		elementToTrack = uiGridHealth;
	}

	private void RemoveArrow()
	{
		trackMoving = false;
		elementToTrack = null;
	}

	private void UpdateArrow()
	{
		// Centres the arrow horizontally on the target, puts its bottom edge at the target's
		// centre, then adds tweakArrowY. Sizes are taken as absolute values so a negatively signed
		// rect does not flip the placement.
		if(elementToTrack != null)
		{
			uiGridTutorialArrow.Visibility = UIElement.VisibilityType.Visible;
			uiTimelineControllerArrow.enabled = true;
			// Counter-scaled like the other HUD timelines so the arrow animates at real speed
			// during slow motion.
			timeModTutorialArrow.TimeScale = 1.0f / timeScale;

			Rect elementRect = UIUtility.CalculateRenderRect(elementToTrack);
			elementRect.height = Mathf.Abs( elementRect.height );

			Rect arrowRect = UIUtility.CalculateRenderRect(uiGridTutorialArrow);
			arrowRect.height = Mathf.Abs( arrowRect.height );
			arrowRect.width = Mathf.Abs( arrowRect.width );

			uiGridTutorialArrow.OffsetX = elementRect.center.x - (arrowRect.width * 0.5f);
			uiGridTutorialArrow.OffsetY = elementRect.center.y - arrowRect.height + tweakArrowY;
			uiGridTutorialArrow.Rotation = new Vector3(0.0f,0.0f,0.0f);
			uiGridTutorialArrow.ZIndex = 30;

			uiGridTutorialArrow.Pivot = new Vector2(0.5f,0.5f);

			if(trackMoving)
			{
				// The wobble runs on real time. The vertical offset swings between 0 and +200 at 4
				// rad/s, and the horizontal one by ±200 at 2 rad/s. The timeline scale is set near
				// zero so the arrow's own animation barely moves.
				trackTimer += Time.unscaledDeltaTime;
				uiGridTutorialArrow.OffsetY += Mathf.Sin(trackTimer*4.0f)*100.0f + 100.0f;
				uiGridTutorialArrow.OffsetX += Mathf.Sin(trackTimer*2.0f)*200.0f;
				timeModTutorialArrow.TimeScale = 0.00001f;
			}
		}
		else
		{
			uiGridTutorialArrow.Visibility = UIElement.VisibilityType.Hidden;
		}
	}

	// this is called when trying to buy an in-use card, or when your squad select changes
	public static void UpdateInUse()
	{
		// Loops over the selected squad count, not 4. The active member is marked in use at half
		// alpha, living others show plain, and dead ones are greyed with their skill button
		// disabled.
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;

		if(uiHUD != null)
		{
			int i = MonoSingletonAuto<SquadController>.Instance.SquadIndexActive();
			for(int j = 0; j < MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards.Count; j++)
			{
				if(j == i)
				{
					// active
					uiHUD.uiMiniCard[j].ShowImageText(TextManager.Msg("MINISQUADCARD_Mystery_InUse"));
					uiHUD.uiMiniCard[j].SetGreyedOut(false);
					uiHUD.uiMiniCard[j].SetCardImageAlpha(0.5f);

				}
				else if( MonoSingletonAuto<SquadController>.Instance.isSquadIndexAlive( j ) )
				{
					// alive but not active
					uiHUD.uiMiniCard[j].HideImageText();
					uiHUD.uiMiniCard[j].SetGreyedOut(false);
					uiHUD.uiMiniCard[j].SetCardImageAlpha(1.0f);
				}
				else
				{
					// dead
					uiHUD.uiMiniCard[j].ShowImageText( TextManager.Msg( "MINISQUADCARD_Mystery_Dead" ) );
					uiHUD.uiMiniCard[j].SetGreyedOut(true);
					uiHUD.uiMiniCard[j].SetCardImageAlpha(0.5f);
					uiHUD.uiButtonSkill[j].DisableButton();

				}
			}
		}
	}

	// the first tutorial level always runs at full speed
	public static bool ForceFullSpeed()
	{
		// Level 1 always reports true; otherwise this is true only while the forceFullSpeed
		// countdown is running.
		if(onBoardingLevel == 1)
		{
			return true;
		}
		return forceFullSpeed > 0.0f;
	}

	// tutorials need some visual updates every OnEnable
	public void OnEnable()
	{
		// reset onboarding settings
		onBoardingLevel = -1;
		// Onboarding state is reset before the level is chosen, so a previous mission's tutorial
		// state does not carry into this one.
		onBoardingStage = -1;
		pressedThisStage = false;
		trackMoving = false;
		elementToTrack = null;
		uiGridTutorialArrow.Visibility = UIElement.VisibilityType.Hidden;

		// update arrows and onboarding rules before the HUD can set first time values for the Ui boxes and arrows
		if( MissionManager.ActiveMissionInstance.isLocalBaseTestMission == false && MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission() != null )
		{
			// The level comes from friendlyID: exactly "firstPlay" gives 1 and also opens the
			// in-game tutorial dialog, and the prefixes playMission2, playMission3 and
			// playMissionD give 2, 3 and 4. Local base test missions get no onboarding.
			if( MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission().friendlyID == "firstPlay" )
			{
				onBoardingLevel = 1;
				HUDManager_Crime.Instance.CreateInGameTutorialDialog();
			}
			else if( MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission().friendlyID.StartsWith("playMission2") == true )
			{
				onBoardingLevel = 2;
			}
			else if( MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission().friendlyID.StartsWith("playMission3") == true )
			{
				onBoardingLevel = 3;
				// Lets the level-3 slow-mo arrow point at the skill button again in this mission.
				doneSkillTutorial = false;
			}
			else if( MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission().friendlyID.StartsWith("playMissionD") == true )
			{
				onBoardingLevel = 4;
			}
		}

		// show the right number of Squad/skill positions
		int numSquad = MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards.Count;
		// Top margins stagger the slots: with 3 or 4 members the outer slots drop by 32, while 1
		// or 2 sit flush. Any other count changes no margins.
		switch(numSquad)
		{
		case 4: 
			uiGridSkill[0].Margin.top = 32;
			uiGridSkill[1].Margin.top = 0;
			uiGridSkill[2].Margin.top = 0;
			uiGridSkill[3].Margin.top = 32;
			break;
		case 3: 
			uiGridSkill[0].Margin.top = 32;
			uiGridSkill[1].Margin.top = 0;
			uiGridSkill[2].Margin.top = 32;
			break;	
		case 2: 
			uiGridSkill[0].Margin.top = 0;
			uiGridSkill[1].Margin.top = 0;
			break;
		case 1: 
			uiGridSkill[0].Margin.top = 0;
			break;
		}
		for(int i=0;i<4;++i)
		{
			// Slots past the squad count collapse and only shown slots populate a card, but skills
			// are still set up for all four indices.
			uiGridSkill[i].Visibility = (i<numSquad)?UIElement.VisibilityType.Visible:UIElement.VisibilityType.Collapsed;
			if( i < numSquad )
			{

				uiMiniCard[i].PopulateFromMetaID(MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards[i].IID);
			}

			// set up skills
			EquippedSkill equippedSkill = MonoSingletonAuto<SquadSkillManager>.Instance.GetEquippedSkill(i);
			
			// Skill buttons appear only for active-tense skills and never on onboarding level 2;
			// any other slot gets an empty bar and a hidden, disabled button.
			if( equippedSkill != null && 
				equippedSkill.def != null && 
				equippedSkill.def.tense == "active" &&
				onBoardingLevel != 2 )
			{
				uiImageSkillIcon[i].Visibility = UIElement.VisibilityType.Visible;
				uiButtonSkill[i].GetUIButton().Visibility = UIElement.VisibilityType.Visible;
				uiButtonSkill[i].InstallEventHandlers();
				uiButtonSkill[i].EnableButton(true);

				// A skill with no effect name gets its icon material cleared, so a previous
				// mission's icon does not remain.
				if ( !String.IsNullOrEmpty( equippedSkill.def.effectName ) )
				{
					uiImageSkillIcon[i].ImageMaterial = MonoSingleton<GameResourceHolder>.Instance.GetReferencedSpecialAttackMaterial(equippedSkill.def.effectName);
				}
				else 
				{
					uiImageSkillIcon[i].ImageMaterial = null;
				}
				SetSkillColour(i, equippedSkill );
			}
			else
			{
				uiImageSkillBar[i].FillAmount = 0.0f;
				uiImageSkillIcon[i].Visibility = UIElement.VisibilityType.Hidden;
				uiButtonSkill[i].GetUIButton().Visibility = UIElement.VisibilityType.Hidden;
				uiButtonSkill[i].EnableButton(false);
			}
			// -1 sentinels force Update to redraw bars and cards on its first tick.
			oldSkillBarPos[i] = -1.0f;
			shownCurr[i] = -1.0f;
			shownMax[i] = -1.0f;
		}

		// Star and stage progress restart each time the HUD is enabled; ShowNextStage counts
		// currBuilding up from here.
		overallBuildings = MonoSingletonAuto<LevelBuilder>.Instance.Route.GetAttackableBuildingsOnRoute().Count;
		currBuilding = 0;
		currentStars = 0;
		starAnimationPlaying = 0.0f;

		foreach(KeyValuePair<string, RewardInfo> r in rewardInfo)
		{
			r.Value.currentValue = 0;
			r.Value.availableValue = 0;
			r.Value.displayedValue = 0;
		}

		// get reward values from pier path
		int id = MonoSingletonAuto<LevelBuilder>.Instance.Route.CurrentRoute.PierRawIndex();
		// Route rewards arrive as "key:value" strings. Only known keys with exactly one colon are
		// used; for example "commodityGold:250" sets availableValue to 250. A failed TryParse
		// leaves 0, and text is written only for positive amounts.
		List<string> rewards = MenuMode_IslandInspector.GetIslandCards().PathRewards(id);
		if( rewards != null )
		{
			foreach( string reward in rewards)
			{
				string[] split = reward.Split(new char[]{':'});
				if( split.Length == 2 && rewardInfo.ContainsKey(split[0]) )
				{
					Single.TryParse(split[1],out rewardInfo[split[0]].availableValue);
					if(rewardInfo[split[0]].availableValue > 0)
					{
						rewardInfo[split[0]].uiTextBlockAmount.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(rewardInfo[split[0]].availableValue));
					}
				}
			}
		}

		// PVP replaces both trophy counters with path trophy values. Setting displayed equal to
		// available means the text starts at the full amount and is not eased.
		if( MissionManager.ActiveMissionInstance.isPVPMission )
		{
			RewardInfo reward = rewardInfo["commodityTrophyWin"];
			reward.displayedValue = reward.availableValue = MenuMode_IslandInspector.GetIslandCards().PathTrophiesWin(id);
			reward.currentValue = 0;
			reward.uiTextBlockAmount.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(reward.displayedValue));
			reward = rewardInfo["commodityTrophyLoss"];
			reward.displayedValue = reward.availableValue = MenuMode_IslandInspector.GetIslandCards().PathTrophiesLoss(id);
			reward.currentValue = 0;
			reward.uiTextBlockAmount.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(reward.displayedValue));

			// show enemy name
			uiSysTextEnemyName.Text = (string)MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().profilePeek.Name;

			// League is the Value of the first peeked-profile card whose FID starts with
			// "miscLeagueLevel", or 0 when there is none; the helper maps it to the major and
			// minor icon sprites.
			int leagueIndex = MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Cards.FindIndex( x => (x.FID.StartsWith( ("miscLeagueLevel") )) );
			int league = ( leagueIndex >= 0 ) ? MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Cards[ leagueIndex ].Value : 0;

			string spriteNameMajor, spriteNameMinor;
			MenuMode_Helpers.GetLeagueIconsFromIndex( league, out spriteNameMajor, out spriteNameMinor );
			uiImageEnemyLeagueMajor.AtlasSprite = spriteNameMajor;
			uiImageEnemyLeagueMinor.AtlasSprite = spriteNameMinor;
			uiSysTextEnemyName.Visibility = UIElement.VisibilityType.Visible;
			uiImageEnemyLeagueMajor.Visibility = UIElement.VisibilityType.Visible;
			uiImageEnemyLeagueMinor.Visibility = UIElement.VisibilityType.Visible;
			uiGridEnemyInfo.Visibility = UIElement.VisibilityType.Visible;
		}
		else
		{
			uiSysTextEnemyName.Visibility = UIElement.VisibilityType.Hidden;
			uiImageEnemyLeagueMajor.Visibility = UIElement.VisibilityType.Hidden;
			uiImageEnemyLeagueMinor.Visibility = UIElement.VisibilityType.Hidden;
			uiGridEnemyInfo.Visibility = UIElement.VisibilityType.Collapsed;
		}

		// Resets the two-tap surrender state and icon so a leftover confirmation from the last
		// mission cannot trigger.
		surrenderButton.InstallEventHandlers();
		surrenderAreYouSure = 0.0f;
		uiImageSurrenderIcon.AtlasSprite = "Icon_Clock";
		if(uiImageSquadHealthMeter != null)
		{
			uiImageSquadHealthMeter.Visibility = UIElement.VisibilityType.Hidden;
		}

		uiAmmoButton.InstallEventHandlers();

		InitEnemyKillsHUD();
		InitAmmoHUD();

		uiGridReload.Visibility = UIElement.VisibilityType.Hidden;
		ShowReloadPrompt( false, true );
		ShowSpecialButtons( false, 0 );

		showOnboardingTimer = 0.0f;
		hasOnboardingText = false;

		// Starts the readout at 100% and hidden; the first Update redraws it when actual health
		// differs.
		lastShownHealth = 100f;
		uiTextBlockHealth.Text = lastShownHealth.ToString() + "%";
		showHealthTimer = 0.0f;
		uiCanvasSquadSelect.gameObject.SetActive(true);
		uiCanvasSquadSelect.Visibility = UIElement.VisibilityType.Visible;

		ShowBossHealthHUD(false);

		// Card states are marked last, after the cards were populated above.
		UpdateInUse();
	}

	public void OnDisable()
	{
		// Cleans up all four mini cards, including slots not used this mission.
		for(int i=0;i<4;++i)
		{
            uiMiniCard[i].CleanUp();
		}
		
		// 2 states buttons must be forced back to released if the game object is disabled while they are down - else they will not respond to the first click but will respond to the following ones
		if(surrenderButton != null && surrenderButton.GetUIButton() != null)
		{
			surrenderButton.GetUIButton().ForceReleaseEvent();
		}
	}
	
	private UIRoot GetUIRoot()
	{
		// Found on first use and cached; the click handlers use it to clear pending input.
		if(uiRoot == null)
		{
			uiRoot = Helper.FindInChildren<UIRoot>(this.gameObject);
		}
		
		return uiRoot;
	}

	public static void ShowSquadSelect( bool bShow )
	{
		// Does nothing when the HUD is not registered; ToogleSlowMoHUD also routes through here.
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;
		
		if(uiHUD != null)
		{
			uiHUD.SetSquadSelectVisibility( bShow );
		}
	}

	public void SetSquadSelectVisibility( bool bShow )
	{
		if(uiGridSquadSelect != null)
		{
			uiGridSquadSelect.Visibility = ( bShow ) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}
	}

	public static void SetSquadHealthMeterScreenPosition( float x, float y )
	{
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;
		
		if(uiHUD != null)
		{
			uiHUD.SetSquadHUDPositionHealthMeter( x, y );
		}
	}

	public void SetSquadHUDPositionHealthMeter( float x, float y )
	{
		if(uiGridHealth != null)
		{
			uiGridHealth.OffsetX = x;
			uiGridHealth.OffsetY = y;
		}
	}

	public static void SetSquadSelectScreenPosition( float x, float y )
	{
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;
		
		if(uiHUD != null)
		{
			uiHUD.SetSquadHUDPosition( x, y );
		}
	}

	public void SetSquadHUDPosition( float x, float y )
	{
		// don't let the buttons go left or right of the screen if they're too big
		if(uiGridSlowMoTop != null)
		{
			// Clamps x so the slow-mo bar, treated as centred on x, stays on screen. For example,
			// a 400-wide bar on a 1080-wide screen turns x 1000 into 880 and x 50 into 200. The
			// clamped x and y then place both squad select and the health readout.
			Rect slomoRect = UIUtility.CalculateRenderRect(uiGridSlowMoTop);
			float width = slomoRect.width / 2;
			
			if( ( width + x ) > Screen.width )
			{
				x = Screen.width - width;
			}
			else if( ( x - width ) < 0 )
			{
				x = width;
			}
		}
		
		if(uiGridSquadSelect != null)
		{
			uiGridSquadSelect.OffsetX = x;
			uiGridSquadSelect.OffsetY = y;
		}
		
		if(uiGridHealth != null)
		{
			uiGridHealth.OffsetX = x;
			uiGridHealth.OffsetY = y;
		}
	}

	// every time a new group of buildings is added
	public static void ShowNextStage( string buildingSubType, BuildingController building )
	{
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;
		
		if(uiHUD != null)
		{
			// Each call advances the stage number. Walls get the short wall banner and do not
			// reach ShowSpecialButtons.
			uiHUD.currBuilding++;

			if(buildingSubType == "Wall")
			{
				uiHUD.ShowStageWall(uiHUD.currBuilding);
			}
			else
			{
				uiHUD.ShowStage(uiHUD.currBuilding, building);
				uiHUD.ShowSpecialButtons( true, uiHUD.currBuilding );
			}
		}
	}

	public static void ShowReloadPrompt( bool bShow = true, bool bForce = false )
	{
		HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;
		
		if(uiHUD != null)
		{
			// Every call makes the grid visible and moves it to layer 13, so hiding relies on the
			// timeline ranges. Showing starts ReloadAppear only when neither it nor ReloadLoop is
			// active. Hiding plays ReloadDisappear once, or with bForce jumps straight to Default.
			uiHUD.uiGridReload.Visibility = UIElement.VisibilityType.Visible;
			Helper.SetLayer( uiHUD.uiGridReload.gameObject, 13, true );

			if ( bShow )
			{
				if( uiHUD.timelineReload.ActiveRange != null && uiHUD.timelineReload.ActiveRange.identifier != "ReloadAppear" && uiHUD.timelineReload.ActiveRange.identifier != "ReloadLoop" )
				{
					uiHUD.timelineReload.PlayRange("ReloadAppear",false);
				}
			}
			else 
			{
				if( bForce ) 
				{
					uiHUD.timelineReload.PlayRange("Default",true);
				}
				else if( uiHUD.timelineReload.ActiveRange != null && uiHUD.timelineReload.ActiveRange.identifier != "ReloadDisappear" )
				{
					uiHUD.timelineReload.PlayRange("ReloadDisappear",false);
				}
			}
		}
	}

	public void ShowSpecialButtons( bool bShow, int stage )
	{
		if(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission() != null && MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMission().friendlyID=="firstPlay" && stage == 1)
		{
			bShow = false;
		}
	}

	// hide the onboarding icon and message
	public static void HideOnboarding(bool keepOff = true)
	{
		// Does nothing unless some onboarding text exists. It re-finds the onboarding timeline,
		// plays Range:Out unless that is already active, and holds the text off for 1 real second.
		// With keepOff both text flags clear, so nothing returns until ShowStage sets them again.
		if (HUD_UI2D.hasOnboardingText || HUD_UI2D.hasSlowMoOnboardingText) 
		{
			HUD_UI2D uiHUD = HUDManager.GetHUDElement("HUD_UI2D") as HUD_UI2D;
			if (uiHUD != null) 
			{
				// calling hide just means hide it for now, show it again next time.				
				uiHUD.pressedThisStage |= AIAction_SquadSlowMo.pressedThisCoverPoint;
				uiHUD.timelineOnboarding = Helper.FindInChildren<ZALVATIA.TimelineController>(uiHUD, "Timeline:Onboarding");
				if (uiHUD.timelineOnboarding.ActiveRange != null && uiHUD.timelineOnboarding.ActiveRange.identifier != "Range:Out")
				{
					uiHUD.timelineOnboarding.PlayRange ("Range:Out", false);
				}
				uiHUD.showOnboardingTimer = 1.0f; // don't show again immediately
				if (keepOff)
				{
					HUD_UI2D.hasOnboardingText = false; // don't show again until next floor
					HUD_UI2D.hasSlowMoOnboardingText = false;
				}
			}
		}
	}

	// UI has changed to a new floor/stage
	public void ShowStage(int stage, BuildingController building)
	{
		onBoardingStage = stage; // onboarding for per-floor things, but it's only useful for mission 2 (ramp normal stuff up), so mission needs to be checked

		showingSlowText = false; // switched stage during a slow-mo, so there's a new text to display

		// setup damage denominations (+50% damage etc) if necessary
		if(building != null)
		{
			// get colours here for AI "play damage" behaviours to know what colour to play against
			buildingColour = building.GetBuildingColour();

			// For each card, picks a percentage factor (100 is neutral) from the meta-const table
			// for the building's element, indexed by the soldier's element. A soldier with an
			// undefined element keeps 100.
			for(int i=0; i<uiMiniCard.Length; ++i)
			{
				if(uiMiniCard[i] != null)
				{
					DamageHandlerBase.DamageElement soldierColour = uiMiniCard[i].GetAttackColour();
					int factor = 100; //percentage

					if( soldierColour != DamageHandlerBase.DamageElement.Undefined )
					{
						// Reset per card, so the last card with a defined element decides
						// squadTargetColour; yellow and purple buildings leave it Undefined.
						squadTargetColour = DamageHandlerBase.DamageElement.Undefined;
				
						switch( buildingColour )
						{
						case DamageHandlerBase.DamageElement.BLUE:
							{
								factor = MetaConstsManager.metaConsts.damageBlueFactors[(int)soldierColour];
								squadTargetColour = DamageHandlerBase.DamageElement.GREEN;
							}
							break;
						case DamageHandlerBase.DamageElement.RED:
							{
								factor = MetaConstsManager.metaConsts.damageRedFactors[(int)soldierColour];
								squadTargetColour = DamageHandlerBase.DamageElement.BLUE;
							}
							break;
						case DamageHandlerBase.DamageElement.GREEN:
							{
								factor = MetaConstsManager.metaConsts.damageGreenFactors[(int)soldierColour];
								squadTargetColour = DamageHandlerBase.DamageElement.RED;
							}
							break;
						case DamageHandlerBase.DamageElement.YELLOW:
							{
								factor = MetaConstsManager.metaConsts.damageYellowFactors[(int)soldierColour];
							}
							break;
						case DamageHandlerBase.DamageElement.PURPLE:
							{
								factor = MetaConstsManager.metaConsts.damagePurpleFactors[(int)soldierColour];
							}
							break;
						default:
							break;
						}
					}
			
					if( timelineBoost[i] != null )
					{
						// optimisation - dead squad members don't need power boosts, will be recalcualted anyway when we come back in range
						if( MonoSingletonAuto<SquadController>.Instance.isSquadIndexAlive( i ) == false ||  // dead
						   onBoardingLevel == 1 || // level 1 is lava level and the boosts are silly there
						   onBoardingLevel == 2 || // lava again, this time for floor change/squad swap tut
						   onBoardingLevel == 3 ) // skull doesn't have tutorial boosts, could use one for green/ice levels though
						{
							factor = 100;
						}

						// Above 100 plays UP, below 100 plays Down, and exactly 100 plays Empty;
						// the boost image itself is always hidden.
						if(factor > 100)
						{
							timelineBoost[i].PlayRange( "UP", true );
						}
						else if(factor < 100)
						{
							timelineBoost[i].PlayRange( "Down", true );
						}
						else
						{
							timelineBoost[i].PlayRange( "Empty", true );
						}
					}
					if(uiImageBoost[i] != null)
					{
						uiImageBoost[i].Visibility = UIElement.VisibilityType.Hidden;
					}

				}
			}
		}

		// showing onboarding text
		if(onBoardingLevel != -1)
		{
			// On level 1, stages below 3 show the stage-1 text until slow-mo has been pressed at a
			// cover point, so stage 2 without a press still reads TUTORIALINGAME_Level1_Stage1.
			if(onBoardingLevel == 1 && !pressedThisStage && stage < 3)
			{
				stage = 1;
			}
			// building colour is important for level 4
			if( onBoardingLevel != 4 )
			{
				// Keys are built per level and stage; for example, level 3 stage 2 gives
				// TUTORIALINGAME_Level3_Stage2 and TUTORIALINGAME_Level3_Stage2_Slow. Level 4 uses
				// the building element name instead of the stage.
				onboardingText = "TUTORIALINGAME_Level" + onBoardingLevel.ToString() + "_Stage" + stage.ToString();
				slowOnboardingText = "TUTORIALINGAME_Level" + onBoardingLevel.ToString() + "_Stage" + stage.ToString() + "_Slow";
			}
			else
			{
				onboardingText = "TUTORIALINGAME_Level" + onBoardingLevel.ToString() + "_" + buildingColour.ToString();
				slowOnboardingText = "TUTORIALINGAME_Level" + onBoardingLevel.ToString() + "_" + buildingColour.ToString() + "_Slow";
			}

			// Checks that the keys exist, so a stage without messages simply shows no onboarding
			// text.
			hasOnboardingText = TextManager.GetHasMessage(onboardingText);
			hasSlowMoOnboardingText = TextManager.GetHasMessage(slowOnboardingText);

			if(hasOnboardingText && onBoardingLevel != 2) // level 2 is the one where we advance on our own terms
			{
				// optimisation for onBoardingLevel 4 - if the correct squad is already selected, return and don't show anything
				// special case for 4
				int activeIndex = MonoSingletonAuto<SquadController>.Instance.SquadIndexActive();
				if( onBoardingLevel == 4 && 
				   squadTargetColour != DamageHandlerBase.DamageElement.Undefined && uiMiniCard[activeIndex].GetAttackColour() == squadTargetColour )
				{
					uiTextBlockOnboarding.Text = string.Empty;
				}
				else
				{
					uiTextBlockOnboarding.Text = TextManager.Msg(onboardingText);
					timelineOnboarding.PlayRange("Range:In",false);
				}
				uiGridOnboarding.Visibility = UIElement.VisibilityType.Visible;
				showOnboardingTimer = 0.0f;

				if(onBoardingLevel == 1)
				{
					ArrowTrackMoving();
				}
				// Returning here skips the normal stage banner; the banner shows only when there
				// is no onboarding text or on level 2.
				return;
			}
		}

		// no onboarding text this stage
		uiGridOnboarding.Visibility = UIElement.VisibilityType.Hidden;

		// normal stage info
		uiGridStageLine1.Visibility = UIElement.VisibilityType.Visible;
		uiGridStage.Visibility = UIElement.VisibilityType.Visible;
		Helper.SetLayer( uiGridStage.gameObject, 13, true );

		uiTextBlockStageValue1.Text = TextManager.Msg( "STAGE_Stage" );
		// Shows "stage/total", for example 2/5 for the second of five attackable buildings.
		uiTextBlockStageValue2.Text = stage.ToString() + "/" + overallBuildings.ToString();

		uiTextBlockKillsRequiredValue1.Text = TextManager.Msg( "STAGE_KillsRequired" );

		// restore original scale
		uiTextBlockStageValue1.FontScale = uiTextBlockStageValue1Scale;
		uiTextBlockStageValue2.FontScale = uiTextBlockStageValue1Scale;

		if( building != null )
		{
			// Overrides are compared against string.Empty. Without a second override, the second
			// line formats the building's CompletionKills into the STAGE_KillsRequired2 message
			// with a leading space. With no building, the second line keeps its previous text.
			if( building.overrideKillRequirementText != string.Empty )
			{
				string killReqText = TextManager.Msg(building.overrideKillRequirementText);
				uiTextBlockKillsRequiredValue1.Text = killReqText;
			}

			if( building.overrideKillRequirementText2 != string.Empty )
			{
				string killReqText = TextManager.Msg(building.overrideKillRequirementText2);
				uiTextBlockKillsRequiredValue2.Text = killReqText;
			}
			else
			{
				int killsReq = building.CompletionKills();
				string killReqText = TextManager.Msg("STAGE_KillsRequired2");
				uiTextBlockKillsRequiredValue2.Text = string.Format(" " + killReqText, killsReq);
			}
		}
		timelineStage.PlayRange ("Stage", false);
	}

	// wall is a single stage (no destructibles on this one)
	public void ShowStageWall(int stage)
	{
		// Uses a single line, empties both kill lines and shrinks the text to 90% of the bound
		// scale, then replays the same stage timeline.
		uiGridStageLine1.Visibility = UIElement.VisibilityType.Collapsed;
		Helper.SetLayer( uiGridStage.gameObject, 13, true );
		
		uiTextBlockStageValue1.Text = TextManager.Msg( "STAGE_Wall1" );
		uiTextBlockStageValue2.Text = TextManager.Msg( "STAGE_Wall2" );
		
		// make wall slightly smaller
		uiTextBlockStageValue1.FontScale = uiTextBlockStageValue1Scale*0.9f;
		uiTextBlockStageValue2.FontScale = uiTextBlockStageValue1Scale*0.9f;
		
		uiTextBlockKillsRequiredValue1.Text = string.Empty;
		uiTextBlockKillsRequiredValue2.Text = string.Empty;
		
		timelineStage.PlayRange ("Stage", false);
	}
		
	private void SetSkillColour(int i, EquippedSkill skill, float alpha = 1f)
	{
		// Maps the skill's element string to a fixed bar colour (0 to 255 components divided by
		// 255) with the caller's alpha; unknown strings take the default colour. It reads
		// skill.def, which both callers check for null first.
		switch (skill.def.damageElement)
		{
		// coloured based on enemy type
		case "RED":
			uiImageSkillBar[i].VertexColour = new Color(252.0f/255.0f, 0.0f/255.0f, 62.0f/255.0f, alpha);
			break;
		case "BLUE":
			uiImageSkillBar[i].VertexColour = new Color(98.0f/255.0f, 174.0f/255.0f, 244.0f/255.0f, alpha);
			break;
		case "GREEN":
			uiImageSkillBar[i].VertexColour = new Color(0.0f/255.0f, 203.0f/255.0f, 138.0f/255.0f, alpha);
			break;
		case "YELLOW":
			uiImageSkillBar[i].VertexColour = new Color(255.0f/255.0f, 215.0f/255.0f, 90.0f/255.0f, alpha);
			break;
		case "PURPLE":
			uiImageSkillBar[i].VertexColour = new Color(155.0f/255.0f, 110.0f/255.0f, 232.0f/255.0f, alpha);
			break;
		default: // uncoloured
			uiImageSkillBar[i].VertexColour = new Color(71.0f/255.0f, 107.0f/255.0f, 150.0f/255.0f, alpha);
			break;
		}
	}

	private void Bind()
	{
		for(int i = 0; i < 4; i++)
		{
			// Child names are 1-based while the arrays are 0-based: slot i binds
			// Image:Button_SB(i+1), Grid:PlayerSlot_(i+1) and so on.
			uiImageSkillButtonBG[i] = Helper.FindInChildren<UIImage>(this, "Image:Button_SB" + (i+1));
			uiGridSkill[i] = Helper.FindInChildren<UIGrid>(this, "Grid:PlayerSlot_" + (i+1));
			uiGridSkillCard[i] = Helper.FindInChildren<UIGrid>(this, "Grid:Card_" + (i+1));
			uiButtonSkill[i] = new XUIButton();
			uiButtonSkill[i].Bind(Helper.FindInChildren<UIButton>(this, "Button:SB" + (i+1)), null, XUIButton.StateType.AnimateBorderColours);
			uiButtonSkill[i].SetHoldEventHandler(OnClickSkill);
			uiButtonSkill[i].SetReleasedStateDelay(6f/36f);
			// UserData stores the slot index; OnClickSkill and OnClickSquad read it back as the
			// squad index.
			uiButtonSkill[i].GetUIButton().UserData = i;
			uiSkillBorder[i] = Helper.FindInChildren<UIBorder>(uiButtonSkill[i].GetUIButton(),"Border:FG");

			uiMiniCard[i] = new XUIMiniSquadCard();
			uiMiniCard[i].Bind(Helper.FindInChildren(uiGridSkillCard[i].gameObject,"UI Small Squad Card"),true);
			uiMiniCard[i].EnableHold(OnClickSquad);
			uiMiniCard[i].GetButton().UserData = i;
			uiImageSkillIcon[i] = Helper.FindInChildren<UIImage>(this, "Image:Icon_SB" + (i+1));
			uiImageSkillBar[i] = Helper.FindInChildren<UIImage>(this, "Image:Bar_SB" + (i+1));
			uiImageBoost[i] = Helper.FindInChildren<UIImage>(this, "Image:Boost_" + (i+1));
			timelineBoost[i] = Helper.FindInChildren<ZALVATIA.TimelineController>(uiGridSkill[i], "ArrowTimeline");
			// The boost timeline must carry a TimeModifier, because Update writes its TimeScale
			// every frame.
			timeModBoost[i] = timelineBoost[i].gameObject.GetComponent<TimeModifier>();
		}
		
		uiImageSquadHealthMeter = Helper.FindInChildren<UIGrid>(this, "Grid:HealthMeter");
		uiTextBlockTimer = Helper.FindInChildren<UITextBlock>(this, "TextBlock:TimerText");
		uiImageSurrenderIcon = Helper.FindInChildren<UIImage>(this, "Image:TimerIcon");

		// These are the only keys that route reward strings can feed; Update also reads the two
		// trophy keys directly.
		rewardInfo.Add("commodityOil", new RewardInfo(this, "commodityOil", "TextBlock:AmountOil"));
		rewardInfo.Add("commodityGold", new RewardInfo(this, "commodityGold", "TextBlock:AmountGold"));
		rewardInfo.Add("commodityElixir", new RewardInfo(this, "commodityElixir", "TextBlock:AmountElixir"));
		rewardInfo.Add("commodityTrophyWin", new RewardInfo(this, "commodityTrophyWin", "TextBlock:AmountTrophyWin"));
		rewardInfo.Add("commodityTrophyLoss", new RewardInfo(this, "commodityTrophyLoss", "TextBlock:AmountTrophyLoss"));
		uiTextBlockDefeat = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Defeat");
		uiGridAvailableLoot = Helper.FindInChildren<UIGrid>(this, "Grid:RewardsText");
		uiCanvasSquadSelect = Helper.FindInChildren<UICanvas>(this, "Canvas:Buttons");
		uiGridSquadSelect = Helper.FindInChildren<UIGrid>(this, "Grid:ButtonPositioner");
		uiGridSlowMoTop = Helper.FindInChildren<UIGrid>(this, "Grid:SlowMoTop");
		uiGridHealth = Helper.FindInChildren<UIGrid>(this, "Grid:PlayerHealthPositioner");
		uiTextBlockHealth = Helper.FindInChildren<UITextBlock>(uiGridHealth, "TextBlock:PlayerHealth");
		uiTextBlockOverallDamage = Helper.FindInChildren<UITextBlock>(this, "TextBlock:OverallDamageValue");
		for(int i = 0; i < 3; i++)
		{
			uiImageStars[i] = Helper.FindInChildren<UIImage>(this, "Image:Star_" + (i+1));
		}

		surrenderButton.Bind(Helper.FindInChildren<UIButton>(this, "Button:Surrender"), OnClickSurrender, XUIButton.StateType.AnimateBorderColours);
		// The low-time highlighter is a timeline found under the same name as the surrender
		// button.
		uiLowTimeHighlighter = Helper.FindInChildren<ZALVATIA.TimelineController>(this, "Button:Surrender");
		uiGridStage = Helper.FindInChildren<UIGrid>(this, "Grid:Stage");
		uiGridStageLine1 = Helper.FindInChildren<UIGrid>(this, "Grid:Line1Collapsable");
		uiTextBlockStageValue1 = Helper.FindInChildren<UITextBlock>(this,"TextBlock:Stage");
		uiTextBlockStageValue2 = Helper.FindInChildren<UITextBlock>(this,"TextBlock:StageValue");
		// Keeps the authored font scale so ShowStage and ShowStageWall can restore or shrink from
		// it.
		uiTextBlockStageValue1Scale = uiTextBlockStageValue1.FontScale;
		uiGridSpecialButtons = Helper.FindInChildren<UIGrid>(this,"Grid:SpecialButtons");
		uiTextBlockKillsRequiredValue1 = Helper.FindInChildren<UITextBlock>(this,"TextBlock:StageInfo");
		uiTextBlockKillsRequiredValue2 = Helper.FindInChildren<UITextBlock>(this,"TextBlock:StageInfo1");
		timelineStage = Helper.FindInChildren<ZALVATIA.TimelineController>( this, "Timeline:Stage");
		uiGridStage.Visibility = UIElement.VisibilityType.Hidden;

		starAnimation = Helper.FindInChildren<ZALVATIA.TimelineController>( this, "Timeline_StarAnimation");
		starMoveToTarget = Helper.FindInChildren<HUD_UIMoveToTarget>( this, "Grid:StarTransform");

		uiGridEnemyInfo = Helper.FindInChildren<UIGrid>( this, "Grid:EnemyName");
		uiSysTextEnemyName = Helper.FindInChildren<UISystemText>( this, "SystemText:EnemyName");
		uiImageEnemyLeagueMajor = Helper.FindInChildren<UIImage>( this, "Image:EnemyLeagueMajor" );
		uiImageEnemyLeagueMinor = Helper.FindInChildren<UIImage>( this, "Image:EnemyLeagueMinor" );

		uiGridEnemyKills = Helper.FindInChildren<UIGrid>( this, "Grid:EnemyKills");
		uiTextBlockEnemyLeft = Helper.FindInChildren<UITextBlock>( this, "TextBlock:EnemyLeft");
		timelineEnemyKills = Helper.FindInChildren<ZALVATIA.TimelineController>( this, "EnemyKillsTimeline");
		InitEnemyKillsHUD();

		uiGridBossHealth = Helper.FindInChildren<UIGrid>( this, "Grid:BossHealth");
		uiImageBossHealth = Helper.FindInChildren<UIImage>( uiGridBossHealth, "Image:Fill" );

		uiAmmoButton.Bind( Helper.FindInChildren<UIButton>( this, "Button:Ammo" ), OnClickReload );

		timelineReload = Helper.FindInChildren<ZALVATIA.TimelineController>(this, "Timeline:Reload");

		uiGridOnboarding = Helper.FindInChildren<UIGrid>(this, "Grid:Onboarding");
		uiTextBlockOnboarding = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Onboarding");
		timelineOnboarding = Helper.FindInChildren<ZALVATIA.TimelineController>(this, "Timeline:Onboarding");
		timeModOnboarding = timelineOnboarding.gameObject.GetComponent<TimeModifier>();

		uiGridTutorialArrow = Helper.FindInChildren<UIGrid>(this, "Grid:TutorialArrow");
		uiTimelineControllerArrow = Helper.FindInChildren<ZALVATIA.TimelineController>(uiGridTutorialArrow.gameObject, "Timeline Controller");
		timeModTutorialArrow = uiTimelineControllerArrow.gameObject.GetComponent<TimeModifier>();

		uiImageAmmo = Helper.FindInChildren<UIImage>(this, "Image:AmmoSeg");

		uiGridReload = Helper.FindInChildren<UIGrid>(this, "Grid:Reload");
		uiGridReload.Visibility = UIElement.VisibilityType.Hidden;

		// setup
		InitAmmoHUD();
	}
	
	public void OnClickReload(UIControl uiControl)
	{
		UIButton button = uiControl as UIButton;
		int currentIndex = button.UserData;
		// Only sets the manual reload request flag on SquadSkillManager.
		MonoSingletonAuto<SquadSkillManager>.Instance.manualReloadRequested = true;
		Debug.Log("************************************************************OnClickReload");
	}

	public void OnClickSkill(UIControl uiControl)
	{
		UIButton button = uiControl as UIButton;

		if(button != null)
		{
			// A successful activation starts the 1-second full-speed countdown, which Update
			// enforces by cancelling slow motion each frame.
			if( MonoSingletonAuto<SquadSkillManager>.Instance.ActivateSkillButton(button.UserData))
			{
				HUD_UI2D.forceFullSpeed = 1.0f;
			}

			// if in tutorial mission 3 (the skill one), advance the tutorial onboarding.
			if(onBoardingLevel == 3)
			{
				// On level 3 the first skill press ends the skill tutorial: the slow-mo text is
				// dropped and the arrow cleared.
				doneSkillTutorial = true;
				slowOnboardingText = null; // remove slow mo text
				ArrowTrack(null,-150.0f);
			}
			
			// because there's a coroutine involved i need to force the skill button to release so that the visual state and button state match
			button.ForceReleaseEvent();
			// Clears pending root input after the forced release.
			GetUIRoot().ClearInput();
		}
	}

	public void OnClickSquad(UIControl uiControl)
	{
		UIButton button = uiControl as UIButton;
		
		if(button != null)
		{
			// A successful swap also starts the 1-second full-speed countdown.
			if( MonoSingletonAuto<SquadController>.Instance.ChangeActiveSquadMember(button.UserData))
			{
				HUD_UI2D.forceFullSpeed = 1.0f;
			}

			if(onBoardingLevel == 2)
			{
				// On level 2 the first swap ends the swap tutorial; both texts are dropped and the
				// arrow cleared.
				doneSwapTutorial = true;
				slowOnboardingText = null; // remove slow mo text, keep normal text asking to tap to swap squads
				onboardingText = null;
				ArrowTrack(null,-150.0f);

			}
			
			// because there's a coroutine involved i need to force the skill button to release so that the visual state and button state match
			button.ForceReleaseEvent();
			GetUIRoot().ClearInput();
		}
	}

	public void OnClickSurrender(UIControl uiControl)
	{
		// Two-tap surrender. The first tap swaps to the flag icon and the prompt for 3 scaled
		// seconds, and a second tap inside that window kills the squad.
		if(surrenderAreYouSure > 0.0f)
		{
			MonoSingletonAuto<SquadController>.Instance.KillSquad();
		}
		else
		{
			uiImageSurrenderIcon.AtlasSprite = "Icon_Flag";
			surrenderAreYouSure = 3.0f;
			uiTextBlockTimer.Text = TextManager.Msg("HUD_Surrender");
		}
	}

	// merge new rewards (gold, elixir etc) into the current ones
	public void AddLocationRewards(MetaID buildingID)
	{
		// Adds only to currentValue, and only for values that parse; an unknown building returns
		// early. Update then eases the counters toward the new totals.
		IslandCards iCards = MissionManager.GetIslandCards( );
		MetaCard building = iCards.Card( buildingID );
		if( building == null ) return;
		
		int id = MonoSingletonAuto<LevelBuilder>.Instance.Route.CurrentRoute.PierRawIndex();
		List<String> rewards = iCards.BuildingPathRewards(id, building);
		
		foreach( string reward in rewards)
		{
			string[] split = reward.Split(new char[]{':'});
			if( split.Length == 2 && rewardInfo.ContainsKey(split[0]) )
			{
				float value = 0.0f;
				if(Single.TryParse(split[1],out value))
				{
					rewardInfo[split[0]].currentValue += value;
				}
			}
		}
	}

	public void ShowEnemyKillsHUD( bool state )
	{
		if( uiGridEnemyKills != null )
		{
			uiGridEnemyKills.Visibility = ( state ) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
		}
	}

	private void InitEnemyKillsHUD()
	{
		uiTextBlockEnemyLeft.Text = string.Empty;
	}

	public void SetEnemyKills( int cur, int max )
	{
		uiTextBlockEnemyLeft.Text = cur.ToString();
		// Pulses only when the count drops, not on the first set or on increases.
		if( previousKills > cur )
		{
			timelineEnemyKills.PlayRange("Play", false );
		}
		previousKills = cur;
		
		// Remaining count sets the size: 1 is largest at 2.5, shrinking to 1.3 at 7 or more, while
		// 0 uses 2.0.
		switch( cur )
		{
		case 0:
			uiTextBlockEnemyLeft.FontScale = 2.0f;
			break;
		case 1:
			uiTextBlockEnemyLeft.FontScale = 2.5f;
			break;
		case 2:
			uiTextBlockEnemyLeft.FontScale = 2.3f;
			break;
		case 3:
			uiTextBlockEnemyLeft.FontScale = 2.2f;
			break;
		case 4:
			uiTextBlockEnemyLeft.FontScale = 1.8f;
			break;
		case 5:
			uiTextBlockEnemyLeft.FontScale = 1.6f;
			break;
		case 6:
			uiTextBlockEnemyLeft.FontScale = 1.4f;
			break;
		default:
			uiTextBlockEnemyLeft.FontScale = 1.3f;
			break;
		}
	}

	public void ShowBossHealthHUD( bool state, DamageHandlerBase.DamageElement element = DamageHandlerBase.DamageElement.Undefined )
	{
		if( uiGridBossHealth != null )
		{
			// Recolours only when an element is given; with Undefined the previous tint and flash
			// colours stay.
			uiGridBossHealth.Visibility = ( state ) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
			if( uiImageBossHealth != null && element != DamageHandlerBase.DamageElement.Undefined )
			{
				string sprite;
				Color col;
			MenuMode_Helpers.GetDamageSpriteAndColour(element, out sprite, out col );
				uiImageBossHealth.TintColour = col;
				colBossHealth = col;
				// Flash colour is the base plus 0.2 per channel, so (0.5, 0.2, 0.2) flashes as
				// (0.7, 0.4, 0.4).
				flashColBossHealth = new Color( colBossHealth.r + 0.2f, colBossHealth.g + 0.2f, colBossHealth.b + 0.2f, 1f);
			}
		}
	}

	public void UpdateBossHealthHUD( float h )
	{
		if( uiImageBossHealth != null )
		{
			// A drop sets the flash tint and stamps Time.time. Calls without a drop fade back to
			// the base over 0.5 scaled seconds (elapsed time doubled, capped at 1), so the fade
			// advances only as often as this is called.
			uiImageBossHealth.FillAmount = h;
			if( h < previousBossHealth )
			{
				uiImageBossHealth.TintColour = flashColBossHealth;
				timerBossHealth = Time.time;
			}
			else
			{
				float lerpTime = (Time.time-timerBossHealth)*2.0f;
				if( lerpTime >= 1.0f )
				{
					lerpTime = 1.0f;
				}
				uiImageBossHealth.TintColour = Color.Lerp(flashColBossHealth, colBossHealth, lerpTime );

			}
			previousBossHealth = h;
		}
	}

	public void ShowAmmoHUD( bool state )
	{
		uiAmmoButton.EnableButton( state );
	}

	private void InitAmmoHUD()
	{
		// all setup is in code
		CreateAmmoHUDMaterial();
	}
	
	private void CreateAmmoHUDMaterial()
	{
		if( uiAmmoMaterial != null )
		{
			return;
		}

		if( uiImageAmmo.ImageMaterial == null )
		{
			return;
		}

		// Copies at most once, and only when the image has a material; SetAmmo calls this again,
		// so a material assigned later still gets copied.
		uiAmmoMaterial = new Material( uiImageAmmo.ImageMaterial );
		uiImageAmmo.ImageMaterial = uiAmmoMaterial;
	}

	public void SetAmmo( int cur, int max )
	{
		CreateAmmoHUDMaterial();

		// Passes the segment count and fill fraction to the shader, so 3 of 8 rounds gives _Seg 8
		// and _Value 0.375; nothing is written until a material copy exists.
		float c = cur;
		float m = max;
		float d = 1.0f / m;

		if( uiAmmoMaterial == null )
		{
			return;
		}

		uiAmmoMaterial.SetFloat("_Seg", m );
		uiAmmoMaterial.SetFloat("_Value", c*d );
	}
	
	
}
