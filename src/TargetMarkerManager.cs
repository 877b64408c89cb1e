/*
 * Keeps every registered TargetMarker in markerList and the currently targetable subset in
 * listActiveTM. AddMarker puts a new marker in both sets, and ProcessCoverPointActiveMarkers
 * rebuilds the active set from all markers using the camera view. The static queries read the
 * active set through the singleton instance and filter it by target type flags. Both sets are
 * emptied when the "OnLevelExit" event fires.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class TargetMarkerManager : MonoSingletonAuto<TargetMarkerManager> {
	public bool debugDrawInactive = false;
	public bool debugDrawActive = false;
	public bool debugRender = false;
	public bool debugRenderName = false;

	public bool PlayerTargetRecalculated = false;

	public HashSet<TargetMarker> markerList = new HashSet<TargetMarker> ();
	public HashSet<TargetMarker> listActiveTM = new HashSet<TargetMarker>();
	public Color debugColor = Color.red;
	public Color debugColorBEST = Color.yellow;
	bool debuHighlightFlip = true;
	
	public enum TargetMarkerState {
		NotFound = -1,
		Inactive,
		Active,
	}

	public bool ObjectHasActiveTargetMarker(GameObject gameObject) {
		foreach(TargetMarker tm in listActiveTM) {
			if(tm.gameObject == gameObject) {
				return true;
			}
		}
		return false;
	}

	public void AddMarker (TargetMarker marker) {
		if(!markerList.Contains(marker)) {
			markerList.Add(marker);
		}

		if(!listActiveTM.Contains(marker)) {
			listActiveTM.Add(marker);
			// A new marker counts as active until the next ProcessCoverPointActiveMarkers call
			// decides otherwise.
			marker.inActiveList = true;
		}		
	}

	public void RemoveMarker (TargetMarker marker) {
		markerList.Remove(marker);
		listActiveTM.Remove(marker);
	}

	public static TargetMarker GetRandomTarget(TargetMarker.TargetType targetType = TargetMarker.TargetType.ALL) {
		TargetMarker rand = null;
		HashSet<TargetMarker> field = GetTargetMarkerList (targetType);				
		if (field != null && field.Count > 0) {
			// The set is copied to a list so a random index can be taken; with no matching markers
			// the result is null.
			List<TargetMarker> fieldList = new List<TargetMarker> (field);
			rand = fieldList [UnityEngine.Random.Range (0, fieldList.Count)];
		}
		return rand;
	}

	public static HashSet<TargetMarker> GetTargetMarkerList (TargetMarker.TargetType targetType = TargetMarker.TargetType.ALL) {
		if (targetType == TargetMarker.TargetType.ALL) {
			// ALL returns the live active set itself, not a copy, so changing it changes the
			// manager's state; other types get a new set.
			return MonoSingletonAuto<TargetMarkerManager>.Instance.listActiveTM;
		}

		HashSet<TargetMarker> marks = new HashSet<TargetMarker> ();
		foreach (TargetMarker tm in MonoSingletonAuto<TargetMarkerManager>.Instance.listActiveTM) {
			// A marker is kept when its type shares any bit with the request; PlayerTargettable,
			// for example, matches both EnemyTurret and Environment markers.
			if (((int)tm.targetType & (int)targetType) > 0) {
				marks.Add(tm);
			}
		}

		return marks;
	}

	public static TargetMarkerState GetTargetMarkerState(TargetMarker tm) {
		// Active is checked first, since an active marker is also in markerList.
		if (MonoSingletonAuto<TargetMarkerManager>.Instance.listActiveTM.Contains (tm)) {
			return TargetMarkerState.Active;
		}

		if (MonoSingletonAuto<TargetMarkerManager>.Instance.markerList.Contains (tm)) {
			return TargetMarkerState.Inactive;
		}

		return TargetMarkerState.NotFound;
	}

	public void ProcessCoverPointActiveMarkers(Camera viewCam) {		
		listActiveTM.Clear ();
		if (viewCam == null) {
			// With no camera every registered marker becomes active, but the markers' inActiveList
			// flags are left as they were.
			listActiveTM.UnionWith (markerList);
			return;
		}
	
		Camera cam = viewCam;
		float w = Screen.width;
		float h = Screen.height;
	
		Vector3 cameraPos = cam.transform.position;
		// Markers more than 75 units from the camera are skipped, compared as squared distances.
		float raySqrDist = 75f*75f;
		Vector3 toTarget = Vector3.zero;
		Vector3 xzPlaneToTarget = Vector3.zero;
		Vector3 cameraLookXZ = cam.transform.forward;
		Vector3 pos = Vector3.zero;
		BuildingController activeBC = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding (false);

		foreach (TargetMarker tm in MonoSingletonAuto<TargetMarkerManager>.Instance.markerList) {
			tm.inActiveList = false;
			tm.mover = false;		

			pos = tm.GetPosition ();
			tm.vScreenPos = cam.WorldToScreenPoint (pos);
			tm.vScreenPos.z = 0;

			if (!tm.forceIntoActiveList) {
				if (tm.isActiveAndEnabled == false) {
					continue;
				}

				if (tm.buildingOwner == null) {
					tm.UpdateBuildingOwner ();
				}
				// Only markers owned by the current active building can become active.
				if (activeBC != tm.buildingOwner) {
					continue;
				}
				
				toTarget = pos - cameraPos;
				if(toTarget.sqrMagnitude > raySqrDist) {
					continue;
				}

				// Flatten onto XZ plane 
				xzPlaneToTarget = toTarget;
				xzPlaneToTarget.y = 0f;
				xzPlaneToTarget.Normalize ();
				// Markers behind the camera on the horizontal plane are dropped; a camera facing
				// +Z and a marker straight along -Z gives a dot of -1.
				if (Vector3.Dot (cameraLookXZ, xzPlaneToTarget) < 0) {
					continue;
				}
			}
			
			// Add target
			listActiveTM.Add (tm);
			tm.inActiveList = true;
			tm.vWorldPosPrevious = tm.vWorldPos;			
		}
	}

	public void Awake() {
		ZALVATIA.EventSet.EventDelegate levelExit = (mb, args) => 
		{
			OnLevelExit();
		};
		EventManager.AddListener("OnLevelExit", levelExit);
	}
	
	private void OnLevelExit()
	{
		markerList.Clear ();
		listActiveTM.Clear ();
	}

	void Update() {
		MonoSingletonAuto<EnemyTargetManager>.Instance.EvaluateEnemyTargetGroups ();
		// Cleared every frame after the enemy target groups are evaluated.
		PlayerTargetRecalculated = false;
	}	
}
