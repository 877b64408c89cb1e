/*
 * Base class for menu screens run by the logic-mode system, with one built-in empty mode. The
 * sealed LogicMode overrides pass each lifecycle call, together with the MenuController singleton,
 * to virtual overloads. Awake gathers transition timelines from the mode's scenes, from the
 * subclass and from the shared generic transition, then hooks their event callbacks. Begin plays
 * the transition in and adjusts the briefing music. Change holds off the switch while the
 * transition out plays; the timeline's OnTransitionOutEnd event then hides the scenes and
 * completes the change. Control input stays off while either transition runs.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Fabric;
using UnityEngine;
using ZALVATIA;

public abstract class MenuMode : LogicMode
{
	/// <summary>
	/// Static, so it is shared by every mode. It records that GetReady music was stopped by a mode
	/// change, so a later briefing screen restarts the music even though the event may still report
	/// active while fading.
	/// </summary>
	private static bool musicMissionBriefingInFadeOut = false;

	// Disable all inherited methods
	// These methods will always pass a valid MenuController reference to
	// derived methods

	public sealed override void Begin(int prevMode)
	{
		this.Begin(MonoSingleton<MenuController>.Instance, prevMode);
	}

	public sealed override void Update()
	{
		this.Update(MonoSingleton<MenuController>.Instance);
	}

	public sealed override void LateUpdate()
	{
		this.LateUpdate(MonoSingleton<MenuController>.Instance);
	}

	public sealed override void End(int nextMode)
	{
		this.End(MonoSingleton<MenuController>.Instance, nextMode);
	}

	public sealed override bool Change(int nextMode)
	{
		return this.Change(MonoSingleton<MenuController>.Instance, nextMode);
	}

	public sealed override void Shutdown()
	{
		// Callbacks are detached and the list is nulled before the subclass shuts down;
		// ProcessTransitions then reports false.
		DoReleaseTransitions();
		this.Shutdown(MonoSingleton<MenuController>.Instance);
	}


	// Derived classes may re-implement these methods

	public virtual void Awake(MenuController menuController)
	{
		// Reads scene root nodes through MenuController, so the mode's scenes should be loaded
		// before this runs. Otherwise no scene controllers are found and only EnumerateTransitions
		// or the generic timeline can contribute.
		DoInitTransitions();
		modeAwake = true;
	}

	public virtual void Begin(MenuController menuController, int prevMode)
	{
		// Input is enabled first, but DoTransitionIn turns it off again until DoEndTransitionIn
		// runs.
		UIManager.ProcessControlEvents = true;
		if (ProcessTransitions())
			DoTransitionIn();

		// Take care of wonky music states
		MenuController.MenuModes nextMode = MenuController.GetMode();
		// Uses the controller's current mode, not prevMode. Entering squadBuilder or
		// islandInspector starts GetReady unless it is already playing and not fading. Entering
		// any other mode, apart from the three excluded here, stops GetReady and marks it as
		// fading.
		if (nextMode != MenuController.MenuModes.prismBreakVisualization &&
			nextMode != MenuController.MenuModes.exit &&
			nextMode != MenuController.MenuModes.noMode)
		{
			bool getReadyCurrentlyPlaying = Fabric.EventManager.Instance.IsEventActive("Music/Mission_GetReady", null);
			if (nextMode == MenuController.MenuModes.squadBuilder ||
				nextMode == MenuController.MenuModes.islandInspector)
			{
				if (!getReadyCurrentlyPlaying || musicMissionBriefingInFadeOut == true)
				{
					Fabric.EventManager.Instance.PostEvent("Music/Mission_GetReady");
					musicMissionBriefingInFadeOut = false;
				}
			}
			else if (getReadyCurrentlyPlaying)
			{
				Fabric.EventManager.Instance.PostEvent("Music/Mission_GetReady", EventAction.StopSound);
				musicMissionBriefingInFadeOut = true;
			}
		}
	}

	public virtual void Update(MenuController menuController)
	{
	}

	public virtual void LateUpdate(MenuController menuController)
	{
	}

	public virtual void End(MenuController menuController, int nextMode)
	{
	}

	public virtual void Shutdown(MenuController menuController)
	{
	}

	public virtual bool IsChangeAllowed(MenuController menuController, int nextMode)
	{
		return true;
	}

	public virtual bool Change(MenuController menuController, int nextMode)
	{
		// True lets the controller switch at once. False defers the switch until
		// DoEndTransitionOut calls ForceSetMode.
		if (!ProcessTransitions()) 
			return true;

		// Force NGUI to stop processing button updates so that we don't
		// interfere with logic mode states that might kick in as soon as
		// we leave this function.
		UIManager.ProcessControlEvents = false;
		DoTransitionOut();

		return false;
	}

	public virtual IEnumerator Awake_Async(MenuController ctrl)
	{
		yield break;
	}

	// Management interface
	private bool modeAwake = false;
	public bool ModeAwake { get { return modeAwake; } }

	public string ModeName { get { return ((MenuController.MenuModes)ModeID).ToString(); } }
	public string ModeFromName { get { return ((MenuController.MenuModes)PreviousModeID).ToString(); } }
	public string ModeToName { get { return ((MenuController.MenuModes)NextModeID).ToString(); } }

	public virtual void CameraShakeTransforms(List<Transform> shakeTransforms, List<Vector3> shakeScales) {}

	// Enumerable scenes
	private string[] modeScenes = null;
	public string[] EnumerateScenes()
	{
		// Cached per instance, so DoEnumerateScenes runs at most once unless it returns null.
		if (modeScenes == null)
		{
			modeScenes = DoEnumerateScenes();
		}
		return modeScenes;
	}

	protected virtual string[] DoEnumerateScenes()
	{
		return new string[] {};
	}

	// Transitions
	private bool transitionInActive = false;
	public bool TransitionInActive { get { return transitionInActive; } }
	private bool transitionOutActive = false;
	public bool TransitionOutActive { get { return transitionOutActive; } }
	private int transitionStartDelay = 0;
	private ZALVATIA.TimelineController[] transitionControllers = new TimelineController[]{};

	public bool ProcessTransitions()
	{
		// Null after Shutdown; an empty array when Awake found no controllers.
		if (transitionControllers == null)
			return false;
		else
			return transitionControllers.Length > 0;
	}

	public virtual ZALVATIA.TimelineController[] EnumerateTransitions()
	{
		return new TimelineController[] {};
	}

	private void DoInitTransitions()
	{
		List<ZALVATIA.TimelineController> transitions = new List<TimelineController>();

		string[] modeScenes = this.EnumerateScenes();
		foreach(string sceneName in modeScenes)
		{
			if (string.IsNullOrEmpty(sceneName))
				continue;

			GameObject sceneRoot = MenuController.GetSceneRootNode(sceneName);
			if (sceneRoot != null)
			{
				transitions.AddRange(sceneRoot.FindAllInChildren<ZALVATIA.TimelineController>("TransitionController"));
			}
		}
		transitions.AddRange(this.EnumerateTransitions());

		MenuSceneRoot theSceneRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)this.ModeID);
		if (theSceneRoot != null && theSceneRoot.processDefaultTransition)
		{
			ZALVATIA.TimelineController genericTransition = MonoSingleton<MenuController>.Instance.GetGenericTransitionTimeline();
			if (genericTransition != null)
				transitions.Add(genericTransition);
		}

		// configure any timeline event callbacks
		ZALVATIA.TimelineController[] distinctTransitions = transitions.Distinct().ToArray();
		// With no controllers found, the field keeps its initial empty array, so transitions are
		// skipped.
		if ( distinctTransitions != null && distinctTransitions.Length > 0)
		{
			foreach(ZALVATIA.TimelineController evtCnt in distinctTransitions)
			{
				evtCnt.EventCallback = new TimelineController.EventCallbackDelegate(EventCallback_Transition);
			}

			this.transitionControllers = distinctTransitions.ToArray();
		}
	}

	private void DoReleaseTransitions()
	{
		foreach(ZALVATIA.TimelineController evtCnt in transitionControllers)
		{
			evtCnt.EventCallback = null;
		}
		transitionControllers = null;
	}

	private void DoTransitionIn()
	{
		UIManager.ProcessControlEvents = false;
		transitionInActive = true;

		ZALVATIA.TimelineController genericTransition = MonoSingleton<MenuController>.Instance.GetGenericTransitionTimeline();
		MenuSceneRoot theSkinnyRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)this.ModeID);

		// produce transitions for all our supporting scenes
		foreach(ZALVATIA.TimelineController evtCnt in transitionControllers) 
		{
			// Each timeline is rewound. Non-generic timelines stay disabled until
			// BeginTransitionIn picks a range for them, and the generic one plays its "Pause"
			// range in the meantime.
			evtCnt.Time = 0;
		
			// Generic transitions use special handling
			if (evtCnt == genericTransition)
			{
				// The generic timeline is only added by DoInitTransitions when this mode's
				// MenuSceneRoot exists.
				if (theSkinnyRoot.processDefaultTransition)
				{
					bool usesBottomStrip = MonoSingleton<MenuController>.Instance.GetUsesBottomStrip((MenuController.MenuModes)this.ModeID);
					bool prevUsesBottomStrip = MonoSingleton<MenuController>.Instance.GetUsesBottomStrip((MenuController.MenuModes)this.PreviousModeID);
					// The top strip stays only when both modes use the bottom strip: true and true
					// gives hideTopStrip false, and any false gives true.
					bool hideTopStrip = !(usesBottomStrip == true && prevUsesBottomStrip == true);
					MonoSingleton<MenuController>.Instance.EnableGenericTransition(theSkinnyRoot.defaultTransitionFadeTopStrip, hideTopStrip, theSkinnyRoot.defaultTransitionZIndex);
				}
				else
				{
					MonoSingleton<MenuController>.Instance.DisableGenericTransition();
				}
				evtCnt.PlayRange("Pause", false);
				continue;
			}

			evtCnt.enabled = false;
		}

		// Make scenes visible
		foreach (string sceneName in this.EnumerateScenes())
		{
			MenuController.EnableSceneUIRoot(sceneName, true);
		}

		// transitionStartDelay stays 0 in this class, so the coroutine skips the frame delay and
		// only waits for CanBeginTransitionIn.
		MonoSingleton<MenuController>.Instance.StartCoroutine(AsyncTransitionIn(transitionStartDelay));
	}

	private void DoTransitionOut()
	{
		UIManager.ProcessControlEvents = false;
		transitionOutActive = true;

		BeginTransitionOut();
	}

	private IEnumerator AsyncTransitionIn(int delay)
	{
		for (int i=0; i < delay; ++i)
		{
			yield return Core.WaitForEndOfFrame;
		}

		while (!CanBeginTransitionIn())
		{
			yield return Core.WaitForEndOfFrame;
		}

		BeginTransitionIn();
	}

	private void BeginTransitionIn()
	{
		MenuSceneRoot theSkinnyRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)this.ModeID);
		// With no root, or with transitions off, the transition in ends at once, so
		// DoEndTransitionIn restores input in the same call.
		if (theSkinnyRoot == null || theSkinnyRoot.processTransitions == false)
		{
			MonoSingleton<MenuController>.Instance.DisableGenericTransition();
			OnBeginTransitionIn();
			DoEndTransitionIn();
			return;
		}

		if (theSkinnyRoot.processDefaultTransition == false)
		{
			MonoSingleton<MenuController>.Instance.DisableGenericTransition();
		}

		OnBeginTransitionIn();

		// Example: entering squadBuilder from noMode tries "TransitionIn_noMode_squadBuilder",
		// then "TransitionIn_squadBuilder", then "TransitionIn"; a false return from PlayRange
		// moves on to the next name.
		string specificRangeName = "TransitionIn_" + ModeFromName + "_" + ModeName;
		string genericRangeName = "TransitionIn_" + ModeName;
		// Play the designated label or the generic one
		foreach (ZALVATIA.TimelineController evtCnt in transitionControllers) 
		{
			evtCnt.enabled = true;
			// The callback is reassigned before playing, in case another mode sharing this
			// timeline, such as the generic one, has overwritten it.
			evtCnt.EventCallback = new TimelineController.EventCallbackDelegate(EventCallback_Transition);
			if (evtCnt.gameObject.activeInHierarchy == false)
			{
				evtCnt.gameObject.SetActive(true);
			}
			if (!evtCnt.PlayRange(specificRangeName, false)) 
			{
				if (!evtCnt.PlayRange(genericRangeName, false))
				{
					evtCnt.PlayRange("TransitionIn", false);
				}
			}
		}
	}

	private void BeginTransitionOut()
	{
		MenuSceneRoot theSkinnyRoot = MenuController.LogicModeMenuSceneRoot((MenuController.MenuModes)this.ModeID);
		if (theSkinnyRoot == null || theSkinnyRoot.processTransitions == false)
		{
			MonoSingleton<MenuController>.Instance.DisableGenericTransition();
			OnBeginTransitionOut();
			DoEndTransitionOut();
			return;
		}

		OnBeginTransitionOut();

		// Enable Generic
		if (theSkinnyRoot.processDefaultTransition)
		{
			bool usesBottomStrip = MonoSingleton<MenuController>.Instance.GetUsesBottomStrip((MenuController.MenuModes)this.ModeID);
			bool nextModeUsesBottomStrip = MonoSingleton<MenuController>.Instance.GetUsesBottomStrip((MenuController.MenuModes)this.NextModeID);
			bool hideTopStrip = !(usesBottomStrip == true && nextModeUsesBottomStrip == true);
			MonoSingleton<MenuController>.Instance.EnableGenericTransition(theSkinnyRoot.defaultTransitionFadeTopStrip, hideTopStrip, theSkinnyRoot.defaultTransitionZIndex);
		}
		else
		{
			MonoSingleton<MenuController>.Instance.DisableGenericTransition();
		}

		// Same fallback order as the transition in, but keyed by the current and next mode.
		string specificRangeName = "TransitionOut_" + ModeName + "_" + ModeToName;
		string genericRangeName = "TransitionOut_" + ModeName;
		// Play the designated label or the generic one
		foreach (ZALVATIA.TimelineController evtCnt in transitionControllers) 
		{
			evtCnt.enabled = true;
			evtCnt.EventCallback = new TimelineController.EventCallbackDelegate(EventCallback_Transition);
			if (!evtCnt.PlayRange(specificRangeName, false))
			{
				if (!evtCnt.PlayRange(genericRangeName, false))
				{
					evtCnt.PlayRange("TransitionOut", false);
				}
			}
		}
	}

	private void DoEndTransitionIn()
	{
		// Several timelines can each fire OnTransitionInEnd; only the first one acts.
		if (transitionInActive == false)
			return; // already called

		string eventName = string.Format("OnTransitionInEnd_{0}", ((MenuController.MenuModes)this.ModeID).ToString());
		// For squadBuilder, for example, this broadcasts "OnTransitionInEnd_squadBuilder".
		EventManager.BroadcastEvent(eventName, null, null);

		transitionInActive = false;
		MonoSingleton<MenuController>.Instance.DisableGenericTransition();
		OnEndTransitionIn();
		UITutorialArrow.OnMenuModeChanged();

		UIManager.ProcessControlEvents = true;
	}

	private void DoEndTransitionOut()
	{
		// some transitions can call this more than once
		if (transitionOutActive == false)
		{
			return;
		}

		transitionOutActive = false;

		// hide the dialog
		ModalNewLockedAreaDialog.ForceDismissDialog(false);

		// hide the scenes
		foreach (string sceneName in this.EnumerateScenes())
		{
			MenuController.EnableSceneUIRoot(sceneName, false);
		}

		ZALVATIA.TimelineController genericTransition = MonoSingleton<MenuController>.Instance.GetGenericTransitionTimeline();
		foreach (ZALVATIA.TimelineController evtCnt in transitionControllers) 
		{
			// The generic timeline is shared across modes, so it is left enabled for the next
			// mode's transition.
			if (evtCnt != genericTransition)
			{
				evtCnt.enabled = false;
			}
		}

		// Let the mode know its transition has ended
		if (MonoSingleton<MenuController>.Instance.ProcessTransitionOut(this.ModeID, this.NextModeID))
		{
			if (this.CanChangeModeOnTransitionEnd())
			{
				this.ChangeModeOnTransitionEnd();
			}
		}
		OnEndTransitionOut();
	}

	public virtual void OnBeginTransitionIn()
	{
	}

	public virtual void OnEndTransitionIn()
	{
	}

	public virtual void OnBeginTransitionOut()
	{
	}

	public virtual void OnEndTransitionOut()
	{
	}

	public virtual bool CanBeginTransitionIn()
	{
		return true;
	}

	public virtual bool CanChangeModeOnTransitionEnd()
	{
		return true;
	}

	public void ChangeModeOnTransitionEnd()
	{
		MenuController.ForceSetMode((MenuController.MenuModes)this.NextModeID);
	}

	ZALVATIA.TimelineEventCallbackData.ReturnType EventCallback_Transition(ZALVATIA.TimelineEventCallbackData cbData)
	{
		TimelineEventData data = cbData.TimelineEvent.GetComponent<TimelineEventData>();
		// Acts only on events that carry TimelineEventData and come from this mode's own
		// timelines. Both IDs are checked, so a single event object could trigger both ends.
		if (data != null && transitionControllers.Contains(cbData.TimelineController))
		{
			if (data.eventID == "OnTransitionInEnd")
			{
				DoEndTransitionIn();
			}
			if (data.eventID == "OnTransitionOutEnd")
			{
				DoEndTransitionOut();
			}
		}

		return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
	}

	public virtual bool ModeUsesBottomStrip()
	{
		return true;
	}
}

public sealed class MenuMode_NoMode : MenuMode
{
	public MenuMode_NoMode()
	{
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		// The back button stays shown while the empty mode is active and is hidden again in End.
		ModalTopStripDialog.ShowBackButton(null, 0, 0);
	}

	public override void End(MenuController menuController, int nextMode)
	{
		base.End(menuController, nextMode);

		ModalTopStripDialog.HideBackButton();
	}
}
