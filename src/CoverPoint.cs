/*
 * Runs one cover point of a level as a small state machine: the LogicControllerBase is ticked from
 * Update, and each registered CoverPointMode value is bound to a start, an update and an end
 * handler. InitiateCoverPoint puts the point into Active, which enables its ActionScene and polls
 * it until it is complete. It then enters SelectingNextCoverPoint, where the player picks through
 * CoverPointManager, or SelectingNextCoverPoint_AutoMove, where the manager picks after a delay.
 * RequestActivateCoverPoint stores the target and enters SelectedNextCoverPoint, whose update
 * hands the target to CoverPointManager.ActivateCoverPoint. That leads to BeginTransitionOut, and
 * TransitionOut drops back to Inactive, with its end handler reporting EndCoverPoint to
 * MissionManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

using ZALVATIA;

[SceneReferenceAttribute("",false)]
public sealed class CoverPoint : MonoBehaviour, IPauseable
{
	public RuntimeAnimatorController animController;
	public bool useAnimIntroSequence = true;

	public Transform actionScene;
	public bool autoFacePlayerIntoScene = true;

	public bool showPlayerHUDs = true;
	public bool useLevelTimer = true;
	public int globalAlertLevel = 100;
	public bool displayCoverPointProgress = true;

	public bool raceCoverPoint = false;
	
	/// <summary>
	/// Set only at the end of ActiveBegin and cleared at the start of Active_Start; Active_Update
	/// does nothing while it is false.
	/// </summary>
	private bool activateCoverSceneProcessed = false;
	/// <summary>
	/// Cleared by SetupPlayersAtCoverPoint; while it is empty, GetMainPlayerCover falls back to a
	/// child search, and TransitionOut_Update of the previous point iterates it.
	/// </summary>
	private List<CoverPointPositioner> playerCoverPointList = new List<CoverPointPositioner>();

	public ActionScene actionSceneScript;
	public ActionTrigger actionTrigger;
	public bool fixedActionSceneCompletions;

	private bool doneHighlightPositioning = false;

	public bool endOfLevelCoverPoint = false;
	
	public int coverPointIndex=0;
	
	public string coverpointHighlightText = string.Empty;

	public string coverPointTextPrompt = string.Empty;

	public static int coverPointLevelCount = 0;	
	/// <summary>
	/// Shared by every CoverPoint instance; InitiateCoverPoint adds one each time the main player
	/// is active at the point being started.
	/// </summary>
	public static int coverPointProgressCount = 0;
	
	public bool useCCTVFilter=false;

	public float playerHealthStart;

	private CoverPoint coverpointParent;

	public bool isEnding { get; set; }

	public enum CoverPointMode
	{
		Inactive                       = 0,
		Active                         = 1,
		ScoreCoverPoint                = 2,
		SelectingNextCoverPoint        = 3,
		SelectingNextCoverPoint_AutoMove  = 4,
		SelectedNextCoverPoint         = 5, 
		Selectable                     = 6,

		TransitionOut                  = 7
	};

	/// <summary>
	/// Casts the controller's integer mode back to the enum, which matches because
	/// RegisterLogicModes registers each mode under its enum value.
	/// </summary>
	public CoverPointMode CurrentLogicMode { get { return (CoverPointMode)logicController.CurrentMode; } }

	/// <summary>
	/// Created at field initialisation, so it exists before Awake registers the modes into it.
	/// </summary>
	private LogicControllerBase logicController = new LogicControllerBase();
		
	public bool movingCover = false;

	public bool disablePlayerShadows = false;

	/// <summary>
	/// When true, Active_Update goes to the AutoMove mode instead of waiting for a click;
	/// CoverPointManager.BossIsDead can turn it on at run time.
	/// </summary>
	private bool automaticMoveToNextCoverPoint = false;
	/// <summary>
	/// Delay passed to LogicModeTimeElapsed in AutoMove_Update before the manager picks the next
	/// cover point.
	/// </summary>
	public float automaticMoveTimer = 1.0f;
	public bool AutomaticMoveToNextCoverPoint
	{
		get{return automaticMoveToNextCoverPoint;}
		set{automaticMoveToNextCoverPoint = value;}
	}
	
	public int enemyCount {get;set;}

	public bool IsBossCoverPoint()
	{
		return false;
	}

	public void OnPause(bool doPause)
	{
		// A disabled MonoBehaviour gets no Update calls, so pausing freezes the logic controller
		// in its current mode.
		enabled = !doPause;
	}
	
	// ------ Player Positioning at CoverPoints

	public CoverPointPositioner GetMainPlayerCover()
	{
		// With an empty list the positioner is found through Helper.FindInChildren under the child
		// name CoverPoint_MainPlayer; the result can be null, which ActiveBegin checks.
		if(playerCoverPointList.Count <= 0)
		{
			return Helper.FindInChildren<CoverPointPositioner>(this.gameObject, "CoverPoint_MainPlayer");
		}
			
		return playerCoverPointList[0];
	}

	private void SetupPlayersAtCoverPoint()
	{
		playerCoverPointList.Clear();

		CoverPointPositioner[] coverpointPositioners = transform.GetComponentsInChildren<CoverPointPositioner>(true);
	}

	public void Awake()
	{
		// Registering the modes in Awake means they exist before Update first ticks the
		// controller.
		Init();
	}

	private void Start()
	{
	}

	private void RegisterLogicModes()
	{
		// ScoreCoverPoint and Selectable get no handlers here; every other mode is bound to its
		// own start, update and end methods.
		logicController.RegisterLogicMode( (int)CoverPointMode.Inactive                      , Inactive_Start                 , Inactive_Update                , Inactive_End);
		logicController.RegisterLogicMode( (int)CoverPointMode.Active                        , Active_Start                   , Active_Update                  , Active_End);
		logicController.RegisterLogicMode( (int)CoverPointMode.SelectingNextCoverPoint       , SelectingNextCoverPoint_Start  , SelectingNextCoverPoint_Update , SelectingNextCoverPoint_End);
		logicController.RegisterLogicMode( (int)CoverPointMode.SelectingNextCoverPoint_AutoMove, AutoMove_Start               , AutoMove_Update                , AutoMove_End);
		logicController.RegisterLogicMode( (int)CoverPointMode.SelectedNextCoverPoint        , SelectedNext_Start             , SelectedNext_Update            , SelectedNext_End);
		logicController.RegisterLogicMode( (int)CoverPointMode.TransitionOut                 , TransitionOut_Start            , TransitionOut_Update           , TransitionOut_End);
	}

	private void Init()
	{
		isEnding = false;

		// actionSceneScript is filled from actionScene only when that Transform is set; otherwise
		// any value already in the public field is kept.
		if(actionScene)
		{
			actionSceneScript = actionScene.GetComponent<ActionScene>();
		}
		
		GetCameraTrigger();
		
		RegisterLogicModes();		
	}
		
	private void GetCameraTrigger()
	{
	    // Caches the CameraTrigger on first success; while none is found, the lookup repeats on
	    // every call.
	    if(cameraTrigger==null)
		{
			cameraTrigger = transform.GetComponent<CameraTrigger>();
			
			// When the trigger has no end camera, the first child Camera, inactive ones included,
			// is disabled and handed to it as the end camera.
			if(cameraTrigger && cameraTrigger.GetEndCamera() == null)
			{
				Camera[] cameras = GetComponentsInChildren<Camera>(true);
				
				if(cameras.Length > 0)
				{			
					cameras[0].enabled = false;
					cameraTrigger.SetEndCamera(cameras[0]);					
				}
			}
		}
	}
	
	public bool IsEndOfLevelCoverPoint() { return endOfLevelCoverPoint; }
		
	public bool IsRaceCoverPoint() {return raceCoverPoint;}
	
	public bool IsMainPlayerActiveAtCoverPoint()
	{
		CoverPointPositioner[] coverpointPositioners = transform.GetComponentsInChildren<CoverPointPositioner>(true);
		// With no positioners the main player counts as active. Otherwise all three must hold: the
		// first positioner is not flagged inactivePlayer, animController is unset and this is not
		// the end-of-level point. For example, an assigned animController alone makes the result
		// false.
		if(coverpointPositioners.Length > 0 )
			return !coverpointPositioners[0].inactivePlayer && (animController == null && !endOfLevelCoverPoint);
		return true;		
	}

	public int CalculateCoverPointDepth (int currentDepth = 0)
	{
		return 99;
	}

	private void Update()
	{
		// The whole state machine advances from here, once per frame while the component is
		// enabled.
		logicController.UpdateController();
	}	


	// ------ Methods

	private void DisplayKillRequirementTextPrompt(int targetKills)
	{
		// Zero or negative counts show nothing.
		if(targetKills<=0)
			return;
		
		HUDManager.Show("HUD_TextPrompt_CoverPointKillRequirement", true, true);
		
		GameObject promptObject = HUDManager.GetHUDElementObject("HUD_TextPrompt_CoverPointKillRequirement");
		if(promptObject)
		{
			HUD_3DTextBase hud3dText = promptObject.GetComponent<HUD_3DTextBase>();
			if(hud3dText && targetKills > 0)
			{
				const string key = "HUD_CoverPointKillCount_SingleLine";
				
				// The localised single-line message carries a <COUNT> token; for targetKills 5 it
				// becomes "5" before the text is set.
				StringBuilder sb = new StringBuilder(TextManager.Msg(key));
				sb.Replace("<COUNT>", targetKills.ToString());
				hud3dText.SetText(sb.ToString(), true);
			}
		}		
	}

	private void DisplayCoverPointProgress()
	{
	}

	private void DisplayCoverPointTextPrompt()
	{			
		// coverPointTextPrompt is a TextManager key, not display text; an empty key or an empty
		// lookup result shows no prompt.
		if(coverPointTextPrompt == string.Empty)
			return;

		string promptText = TextManager.Msg(coverPointTextPrompt);
		
		if(promptText == string.Empty)
			return;
			
		HUDManager.Show("HUD_TextPrompt_CoverPoint", true, true);
		
		GameObject promptObject = HUDManager.GetHUDElementObject("HUD_TextPrompt_CoverPoint");
		if(promptObject)
		{
			HUD_3DTextBase hud3dText = promptObject.GetComponent<HUD_3DTextBase>();
			if(hud3dText)
			{
				hud3dText.SetText(promptText, true);	
			}
		}		
	}
	
	public void ActivateCoverPointCamera(bool bForceInitialPosition = false)
	{
		GetCameraTrigger();
		
		if(cameraTrigger != null)
		{
			//	move to start of coverpoint camera.
			cameraTrigger.MoveToCoverPoint(bForceInitialPosition);								
		}
			
		// MissionManager is told about the new camera point even when there is no CameraTrigger.
		MissionManager.NewCoverPointCamera(this);		
	}

	//	invoked by ActionController as we progress through cover points.	
	public void InitiateCoverPoint(bool bFirstCoverPoint = false)
	{
		// Counted before the modes change, so the progress count includes the point now starting.
		if(IsMainPlayerActiveAtCoverPoint())
			coverPointProgressCount++;
	
		SetupPlayersAtCoverPoint();
				
		if(bFirstCoverPoint)
			DisplayKillRequirementTextPrompt(enemyCount);
		
		// The first child Camera, inactive ones included, is passed to TargetMarkerManager; with
		// no camera the markers are not processed.
		Camera[] cameras = GetComponentsInChildren<Camera>(true);
		
		if(cameras.Length > 0)
		{
			TargetMarkerManager.Instance.ProcessCoverPointActiveMarkers(cameras[0]);
		}
				
		if(displayCoverPointProgress)
			DisplayCoverPointProgress();
		
		MissionManager.NewCoverPoint(this);
		
		// The object is activated before the mode switch; Unity sends Update ticks only to active
		// objects.
		gameObject.SetActive(true);
				
		logicController.SetLogicMode( (int)CoverPointMode.Inactive );	//	ensure cover point is first set to inactive.
		logicController.SetLogicMode( (int)CoverPointMode.Active );		//	now set to active.

		GetCameraTrigger();
					
		// Hides the selection highlights left from the previous choice, except at the end-of-level
		// point.
		if(!IsEndOfLevelCoverPoint())
		{
			HUDManager.SetHUDElementActive("HUD_CoverpointHighlightLeft", false);						
			HUDManager.SetHUDElementActive("HUD_CoverpointHighlightRight", false);						
			HUDManager.SetHUDElementActive("HUD_CoverpointHighlightCentre", false);											
		}
	}
	
	public HUD_3DHUDWorldPositioner highlighter2;
	
	// -------- Logic Modes.

	private void Inactive_Start(int PrevMode)
	{
	}
	
	private void Inactive_Update()
	{
	}
	
	private void Inactive_End(int NextMode)
	{
	}


	private CameraTrigger cameraTrigger;
	private CoverPoint previousCoverPoint;
	private CoverPoint nextCoverPoint;

	private void SetActionTrigger()
	{
		// An ActionTrigger that is already assigned, for example in the Inspector, is kept.
		if(actionTrigger != null)
			return;

   		// Checks this object, its parent and its grandparent. A trigger on the great-grandparent
   		// is not found, and actionTrigger stays null.
   		const int gTraverseDepth = 3;		 
		Transform t = this.transform;
		for(int i = 0; i< gTraverseDepth && t != null; i++)
		{	
			actionTrigger = t.GetComponent<ActionTrigger>();
			if(actionTrigger)
				break;
			t=t.parent;
		}
	}

	private void ActiveBegin()
	{	
		// Clears the main player's activation flag each time the point becomes active.
		if(GetMainPlayerCover() != null)
			GetMainPlayerCover().playerActivated = false;
					
		if(actionScene)
		{
			// Read again here as well as in Init, so a change to actionScene after Awake is picked
			// up.
			actionSceneScript = actionScene.GetComponent<ActionScene>();
			actionSceneScript.EnableScene();
		}
		
		SetActionTrigger();
	
		//	ensure camera is at correct position when transitioning
		CameraTrigger camTrigger = transform.GetComponent<CameraTrigger>();		
		if(camTrigger != null)
		{
			camTrigger.MoveToCoverPoint(false);
		}
		
		// useCCTVFilter switches both image effects on the main camera on or off together; each
		// one is skipped if its component is absent.
		GrayscaleEffect grayscale = Camera.main.GetComponent<GrayscaleEffect>();
		if(grayscale)
			grayscale.enabled = useCCTVFilter;
			
		NoiseAndGrain noise = Camera.main.GetComponent<NoiseAndGrain>();
		if(noise)
			noise.enabled = useCCTVFilter;
		
		activateCoverSceneProcessed = true;
	}
	
	private void Active_Start(int PrevMode)
	{
		// Cleared before ActiveBegin so that Active_Update, whether called at the end of this
		// method or by later ticks, does nothing until the scene setup has finished.
		activateCoverSceneProcessed = false;
				
		// HUDs are shown only when showPlayerHUDs is set and are hidden again after ActiveBegin
		// when it is clear; the end-of-level point is left alone both ways.
		if (showPlayerHUDs && !IsEndOfLevelCoverPoint())
		{
			HUDManager.instance.ShowActiveHUDs();
		}

		GameObject timerObject = HUDManager.GetHUDElementObject("HUD_Timer");
		if (timerObject)
		{
			HUD_LevelTimer timer = timerObject.GetComponent<HUD_LevelTimer>();
			
			if(timer)
			{	
				// The level timer counts down only at points with useLevelTimer set.
				timer.SetCountdownActive(useLevelTimer);
			}
		}
			
		ActiveBegin();
		
		if (!IsEndOfLevelCoverPoint() && !showPlayerHUDs)		//	hide HUD for that last little bit in first person...
		{
			HUDManager.instance.HideActiveHUDs();
		}
		
		DisplayCoverPointTextPrompt();

		// Running the update once here lets an already complete scene, or the end-of-level point,
		// react in the same frame the point becomes active.
		Active_Update();
	}
	
	private void Active_Update()
	{
		if(!activateCoverSceneProcessed)
			return;

		// The end-of-level point ends itself as soon as it is active during play, without waiting
		// for an action scene.
		if(IsEndOfLevelCoverPoint() && LevelController.IsLevelPlaying())
		{
			MissionManager.EndCoverPoint(this);
		}
		else if(actionSceneScript)
		{
			if(LevelController.IsLevelPlaying())
			{
				// Completion is reported to MissionManager first, and then the mode changes to one
				// of the two selection modes, depending on automaticMoveToNextCoverPoint.
				if(actionSceneScript.Complete)
				{
					MissionManager.CoverPointComplete(this);

					if(automaticMoveToNextCoverPoint)
					{
						logicController.SetLogicMode((int)CoverPointMode.SelectingNextCoverPoint_AutoMove);
					}
					else
					{
						logicController.SetLogicMode((int)CoverPointMode.SelectingNextCoverPoint);
					}
				}
			}
		}
	}

	private void Active_End(int NextMode)
	{
	}

	private void AwardHealthBonus()
	{
        float playerHealthEnd = 0;
	}

	public bool SelectingNextCoverPoint()
	{
		return logicController.CurrentMode == (int)CoverPointMode.SelectingNextCoverPoint;
	}
	
	private void SelectingNextCoverPoint_Start(int PrevMode)
	{
		for(  int i = 0; i < playerCoverPointList.Count; i++)
   		{
		}
				
		// The manager records this point as the one being left and shows the highlight HUDs for
		// its selectable next points; this mode's update then waits while the manager polls
		// clicks.
		CoverPointManager.Instance.BeginCoverPointSelection( this );

		AwardHealthBonus();

		MetaMission mission=MissionManager.ActiveMissionInstance;
		// In Survival missions each completed point advances the cash progression.
		if(mission.stageType == MetaMissionType.Survival)
			mission.AdvanceCashProgression();
		
		doneHighlightPositioning = false;
	}
	
	private void SelectingNextCoverPoint_Update()
	{
		// waiting for user input (mouse/touch)
	}

	private void SelectingNextCoverPoint_End(int NextMode)
	{		
	}
	
	private void AutoMove_Start(int PrevMode)
	{
		int dummy = 1;
		dummy++;
	}


	private void AutoMove_Update()
	{
		// Once automaticMoveTimer has elapsed in this mode, the manager requests the first
		// selectable point, and that request switches this point to SelectedNextCoverPoint.
		if(logicController.LogicModeTimeElapsed(automaticMoveTimer))
		{
			CoverPointManager.Instance.AutomaticMoveToNextCoverPoint(this);
		}
	}
	
	private void AutoMove_End(int NextMode)
	{		
	}
	
	
	private CoverPoint requestedCoverPoint;
	
	private void SelectedNext_Start(int prevMode)
	{
		// RequestActivateCoverPoint assigns requestedCoverPoint before it enters this mode. Moving
		// to the end-of-level point ends the level as a completed mission.
		if(requestedCoverPoint.IsEndOfLevelCoverPoint())
		{
			LevelController.EndLevel(LevelController.LevelExitReason.missionComplete);
		}
	}

	private void SelectedNext_Update()
	{
		bool exitResponseValid = true;
		// For an end-of-level target, activation waits until LevelController reports
		// ExitResponseValid; any other target is activated on the first update.
		if(requestedCoverPoint.IsEndOfLevelCoverPoint())
		{
			exitResponseValid = MonoSingleton<LevelController>.Instance.ExitResponseValid;
		}
		
		if(exitResponseValid)		
			CoverPointManager.Instance.ActivateCoverPoint(requestedCoverPoint);		
	}
	
	private void SelectedNext_End(int nextMode)
	{
	}

	private void TransitionOut_Start(int prevMode)
	{
	}
	
	private void TransitionOut_Update()
	{
		bool playersActiveAtNextCoverpoint = true;
				
		foreach(CoverPointPositioner pos in nextCoverPoint.playerCoverPointList)
		{
			if(pos && !pos.playerActivated)
			{
			}
		}
		
		if(playersActiveAtNextCoverpoint)
		{
			// Going back to Inactive ends the transition; TransitionOut_End then reports the end
			// of this point to MissionManager.
			logicController.SetLogicMode( (int)CoverPointMode.Inactive );
		}
	}

	private void TransitionOut_End(int nextMode)
	{
		MissionManager.EndCoverPoint(this);				
	}

	
	// -------------------
		
	//	For end of level exit support
	public bool IsActiveOrTransitionOut()
	{
		return IsActive() || IsTransitionOut();
	}
	
	public bool IsActive()
	{
		return logicController.CurrentMode == (int)CoverPointMode.Active;
	}
	
	public bool IsTransitionOut()
	{
		return logicController.CurrentMode == (int)CoverPointMode.TransitionOut;
	}
	
	public void BeginTransitionOut(CoverPoint pointTo)
	{
		logicController.SetLogicMode((int)CoverPointMode.TransitionOut);
		
		// Links the two points both ways: the target remembers this one as its previous point, and
		// this one keeps the target for TransitionOut_Update.
		pointTo.previousCoverPoint = this;
		nextCoverPoint = pointTo;
	}
	
	public void OnLevelReady()
	{
	}
	
	public void OnWillSaveScene()
	{
		// Before the scene is saved, the first child Camera's object is deactivated, so the scene
		// is stored with it switched off.
		Camera[] cameras = GetComponentsInChildren<Camera>(true);
		
		if(cameras.Length > 0)
		{
			cameras[0].gameObject.SetActive(false);
		}
	}
		
	public void RequestActivateCoverPoint(CoverPoint cpTo)
	{
		// The target is stored before the mode switch because SelectedNext_Start reads it.
		requestedCoverPoint = cpTo;
		logicController.SetLogicMode( (int)CoverPointMode.SelectedNextCoverPoint );
	}
}
