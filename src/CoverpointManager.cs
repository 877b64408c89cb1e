/*
 * Singleton that tracks the level's cover points and runs the choice of the next one. It collects
 * the CoverPoints on the OnLevelReady event and drops them on OnLevelExit. When a cover point
 * starts selection it becomes exitingCoverPoint and the highlight HUDs are filled in. Each frame,
 * a left click near a highlight's screen position, or the automatic move, asks that point to
 * request the chosen target. Activation goes through ActionController when one exists, which also
 * clears exitingCoverPoint to stop click polling; otherwise it goes straight to
 * CoverPoint.InitiateCoverPoint.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using ZALVATIA;

public sealed class CoverPointManager : MonoSingletonAuto<CoverPointManager>
{
	public class CoverPointTextEntryArray
	{
		public CoverPointTextEntry[] coverpointTextEntries;
	}
	
	public class CoverPointTextEntry
	{
		public string key;
		public string value;
	}
	
	public Dictionary<string, string> coverpointTextDictionary = new Dictionary<string, string>();	
		
	private CoverPoint[] levelCoverPoints = null;	

	public void CreateCoverPointTextDictionary(string userData)
	{
		coverpointTextDictionary.Clear();
		
		CoverPointTextEntry[] entries = CoverPointText(userData);
		
		foreach(CoverPointTextEntry entry in entries)
		{
			// Dictionary.Add throws ArgumentException on a repeated key, so a duplicate in the
			// data aborts the fill partway and leaves the earlier entries in place.
			coverpointTextDictionary.Add(entry.key, entry.value);
		}		
	}	
	
	CoverPointTextEntry[] CoverPointText(string userData)
	{	
		return new CoverPointTextEntry[0];
	}

	void Awake()
	{
		RegisterEventListeners();
	}

	void Update()
	{
		UpdateCoverPointSelection();
	}

	private void RegisterEventListeners()
	{
		// set scene references
		EventSet.EventDelegate onLevelReady = (MonoBehaviour obj, EventArgs args) =>
		{
			OnLevelReady();
		};
		EventManager.AddListener("OnLevelReady", onLevelReady);
		
		// unset scene references
		EventSet.EventDelegate onUnSetSceneReference = (MonoBehaviour obj, EventArgs args) =>
		{
			OnLevelExit();
		};
		EventManager.AddListener("OnLevelExit", onUnSetSceneReference);
	}
	
	private void OnLevelReady()
	{
		// get reference to all coverpoints in the scene.
		CoverPoint[] allCoverPoints = Resources.FindObjectsOfTypeAll(typeof(CoverPoint)) as CoverPoint[];
		List<CoverPoint> results = new List<CoverPoint>();
		foreach (CoverPoint coverpoint in allCoverPoints)
		{
			// FindObjectsOfTypeAll also returns inactive objects and loaded assets such as
			// prefabs; only CoverPoints whose object has a parent are kept, so a CoverPoint on a
			// root object is left out.
			if(coverpoint.gameObject.transform.parent != null)
			{
				results.Add(coverpoint);				
			}
		}
		levelCoverPoints = results.ToArray();

		foreach (CoverPoint coverpoint in levelCoverPoints)
		{
			coverpoint.OnLevelReady();
		}
	}

	private void OnLevelExit()
	{
		// nullify references to all coverpoints in the scene.
		levelCoverPoints = null;
	}

	public CoverPoint GetCoverPointByName(string name)
	{
		// levelCoverPoints is null before OnLevelReady and after OnLevelExit, so this lookup is
		// valid only in between. Names match ordinally while ignoring case, and the first match
		// wins.
		foreach (CoverPoint coverpoint in levelCoverPoints)
		{
			if (String.Compare(coverpoint.name, name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return coverpoint;
			}
		}
		
		return null;
	}
		
	// choose next CoverPoint
	public CoverPoint[] SelectableCoverPoints(CoverPoint cp)
	{		
		if (MonoSingleton<ActionController>.ValidInstance())
		{
			// Null comes back when there is no ActionController; SelectablePointCount and
			// AutomaticMoveToNextCoverPoint both allow for that.
			return MonoSingleton<ActionController>.Instance.SelectableCoverPoints(cp);
		}		
		return null;
	}
	
	
	public CoverPoint InitialCoverPoint()
	{
		CoverPoint firstCoverPoint = null;
		
		if(MonoSingleton<ActionController>.ValidInstance())
		{
			firstCoverPoint = MonoSingleton<ActionController>.Instance.FirstCoverPoint();
			
			// A missing first point is logged and Debug.Break pauses the editor, but the null is
			// still returned.
			if(firstCoverPoint == null)
			{
				Debug.LogError("Failed to find initial cover point ZOMG!" );
				Debug.Break();
			}
		}
		return firstCoverPoint;
	}

	private CoverPoint exitingCoverPoint;
	
	public void ActivateCoverPoint(CoverPoint cp)
	{	
		if (MonoSingleton<ActionController>.ValidInstance())
		{
			// The exiting point is read once, before the ActionController calls, and this copy is
			// the one told to transition out.
			CoverPoint exiting = exitingCoverPoint;
			
			MonoSingleton<ActionController>.Instance.ActivateCoverPoint(cp);
			MonoSingleton<ActionController>.Instance.OnSelectNextCoverPoint (exitingCoverPoint, cp);
			
			MonoSingleton<ActionController>.Instance.DeActivateResetsCoverPoint(exitingCoverPoint);
				
			if(exiting != null)
			{
				exiting.BeginTransitionOut(cp);
			}
			
			// Clearing it stops UpdateCoverPointSelection from polling clicks for the finished
			// choice.
			exitingCoverPoint = null;
		}
		else
			cp.InitiateCoverPoint();
	}	
	
	public void ActivateCoverPointCamera(CoverPoint cp)
	{
		if(MonoSingleton<ActionController>.ValidInstance())
		{
			MonoSingleton<ActionController>.Instance.ActivateCoverPointCamera(cp);
		}
		else
		{
			cp.ActivateCoverPointCamera();
		}
	}	
	
	public bool SelectingNextCoverPoint()
	{
		if(!MissionManager.ActiveCoverPoint)
			return false;	//	avoids crash shortly after the BEGIN method is called.
	
		return MissionManager.ActiveCoverPoint.SelectingNextCoverPoint();
	}
	
	public void BeginCoverPointSelection(CoverPoint cpFrom)
	{
		// Recording cpFrom turns on click polling in UpdateCoverPointSelection; the highlights are
		// then built for its selectable points.
		exitingCoverPoint = cpFrom;		
		CreateAndPositionSelectionHUDs(cpFrom);
	}
	
	public void AutomaticMoveToNextCoverPoint(CoverPoint cpFrom)
	{
		if(cpFrom != null)
		{
			exitingCoverPoint = cpFrom;
			
			CoverPoint[] cps = SelectableCoverPoints(cpFrom);
			
			if(cps != null && cps.Length > 0)
			{
				// The first selectable point is always taken; with none, nothing is requested and
				// exitingCoverPoint stays set.
				RequestActivateCoverPoint(cpFrom, cps[0]);
			}
		}
	}	
	
	public void BossIsDead()
	{
		if(MissionManager.ActiveCoverPoint && MissionManager.ActiveCoverPoint.actionTrigger)
		{
			// Only an endless cover point flow is affected: the active point then moves on
			// automatically at its next completion.
			if(MissionManager.ActiveCoverPoint.actionTrigger.IsEndlessCoverPointFlow())
			{
				MissionManager.ActiveCoverPoint.AutomaticMoveToNextCoverPoint = true;
				MissionManager.ActiveCameraCoverPoint.actionTrigger.breakEndlessFlow = true;
			}
		}
	}

	///	returns true if the press was registered,  and we should see a return from the coverpoint body still.
	private bool CheckCoverpointSelectPress(CoverPoint cp, CoverPoint cpFrom, string hudName)
	{
		if(coverSelectionDebounceTimer > 0.0f)	//	hacky way to mask fact that touching a button calls clicking twice.
		{
			return false;
		}
		
		// A click must land within a radius of a tenth of the screen height around the highlight.
		// At a height of 1080 the radius is 108, compared as squared distances against 11664.
		int forgiveness = UnityEngine.Screen.height / 10;
		int forgivenessExpression = forgiveness * forgiveness ;
		
		if(cp!=null)
		{	
			HUD_3DHUDPositioner pos = HUDManager.GetHUDElementComponent<HUD_3DHUDPositioner>(hudName);

			Vector3 difference = Input.mousePosition - pos.ScreenPos();
			// Depth is ignored, so only the on-screen x and y distance counts.
			difference.z = 0.0f;
			
			if(difference.sqrMagnitude < forgivenessExpression)
			{			
				RequestActivateCoverPoint(cpFrom, cp);
				
				// Further presses are ignored for one second while UpdateCoverPointSelection
				// counts this timer down.
				coverSelectionDebounceTimer = 1.0f;
				return true;
			}
		}  


		return false;		
	}
	
	private float coverSelectionDebounceTimer=0;
	
	public void UpdateCoverPointSelection()
	{
		if(coverSelectionDebounceTimer > 0.0f)
		{	
			// Counts down by frame time; it can drop below zero, which the greater-than-zero
			// checks treat as expired.
			coverSelectionDebounceTimer -= Time.deltaTime;
		}
				
		if(exitingCoverPoint != null)
		{	
			CoverPoint cpFrom = exitingCoverPoint;			//	the previous CoverPoint
			CoverPoint[] cpSelectables = SelectableCoverPoints(cpFrom);		//	1 or 2 CoverPoints
			
			int cpCount = SelectablePointCount(cpSelectables);		//	1 or 2 coverpoints
			
			// Only the frame in which the left button goes down is checked. With two choices the
			// left highlight is tried first, and the right one only when the left missed.
			if(Input.GetMouseButtonDown(0))
			{		
				if(cpCount == 1)
				{
					CheckCoverpointSelectPress(cpSelectables[0], cpFrom, "HUD_CoverpointHighlightCentre");
				}
				else if(cpCount == 2)
				{
					if(!CheckCoverpointSelectPress(cpSelectables[0], cpFrom, "HUD_CoverpointHighlightLeft"))
						CheckCoverpointSelectPress(cpSelectables[1], cpFrom, "HUD_CoverpointHighlightRight");					
				}
			}	    
		}
	}	
	
	private void RequestActivateCoverPoint(CoverPoint cpFrom, CoverPoint cpTo)
	{
		cpFrom.RequestActivateCoverPoint(cpTo);
	}

	
	// ------------------------------------------
	//	setup selection HUDs when cover point action is complete
	
	private void SetHUDHighlight(string hudName, CoverPoint cp, bool active)
	{
		// Hiding needs only the element toggle; the text is set only when a highlight is shown
		// with a cover point.
		HUDManager.SetHUDElementActive(hudName, active);
		
		if(active && cp != null)
		{		
			string text = SelectionText(cp);
		
			HUD_3DCoverPointHighlight hudp3DCoverPt = HUDManager.GetHUDElementComponent<HUD_3DCoverPointHighlight>(hudName);
			hudp3DCoverPt.SetText(text, true);
		}
	}
	
	private int SelectablePointCount(CoverPoint[] cpArray) 
	{
		int count = 0;
		// A null array, which SelectableCoverPoints returns when there is no
		// ActionController, counts as zero.
		if(cpArray == null)
			return count;
		foreach(CoverPoint cp in cpArray)
		{
			// Only non-null entries are counted, so an array holding a null counts fewer points
			// than its length.
			if(cp != null)
			{
				count++;
			}
		}
		return count;
	}
	
	private void CreateAndPositionSelectionHUDs(CoverPoint cpFrom)
	{		
		CoverPoint[] cpArray = SelectableCoverPoints(cpFrom);
		
		int count = SelectablePointCount(cpArray);
		
		// One choice uses the centre highlight alone; with two or more, the left highlight shows
		// the first and the right the second. With none, the HUDs are left as they are.
		if(count == 1)
		{
			SetHUDHighlight("HUD_CoverpointHighlightLeft", cpArray[0], false);
			SetHUDHighlight("HUD_CoverpointHighlightRight", cpArray[0], false);
			SetHUDHighlight("HUD_CoverpointHighlightCentre", cpArray[0], true);
		}
		else if(count >= 1)
		{
			SetHUDHighlight("HUD_CoverpointHighlightLeft", cpArray[0], true);
			SetHUDHighlight("HUD_CoverpointHighlightRight", cpArray[1], true);
			SetHUDHighlight("HUD_CoverpointHighlightCentre", cpArray[0], false); 
		}	
	}
		
	string SelectionText(CoverPoint cp)
	{
		// ActionController supplies the text when present; otherwise the point's own
		// coverpointHighlightText is used.
		if (MonoSingleton<ActionController>.ValidInstance())
		{
			return MonoSingleton<ActionController>.Instance.CoverPointSelectionText(cp);																								
		}
		else
		{
			return cp.coverpointHighlightText;
		}
	}
}
