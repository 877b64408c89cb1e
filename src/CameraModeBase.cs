/*
 * Defines the camera behaviours the camera manager switches between, each as a mode with Begin,
 * per-frame Update or LateUpdate, and End hooks that receive the previous or next mode number.
 * Every mode holds the shared CameraManager and works only through it. Begin switches which level
 * cameras are active and may start a timed settings blend. LateUpdate derives a camera position
 * and aim point from crew, route or building data and hands them to the manager, and some End
 * hooks turn off cameras their Begin turned on. Several modes write manager fields such as zoom
 * state and camera offset, which stay set after the mode ends unless reset, and the Proxy mode
 * switches itself to Shooter or FollowRoute.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class CameraLogicMode : LogicMode
{
	/// <summary>
	/// Set by every constructor; the modes read and write camera state only through this manager.
	/// </summary>
	public CameraManager cm;
}

/// <summary>
/// Mode whose hooks do nothing, so entering it changes no camera by itself.
/// </summary>
public class CameraMode_None : CameraLogicMode
{
	public CameraMode_None(CameraManager cameraManager)
	{
		cm = cameraManager;
	}
	
	public override void Begin(int prevMode) {	}
	public override void LateUpdate() {	}
	public override void End(int nextMode) {	}
};

public class CameraMode_Editor : CameraLogicMode
{
	/// <summary>
	/// Pose and field of view of the editor camera, captured in Begin on arrival from None; the
	/// defaults stand until a capture happens.
	/// </summary>
	public Vector3 originalPos = Vector3.zero;
	public Quaternion originalRot = Quaternion.identity;
	public float originalFOV = 60.0f;

	public CameraMode_Editor(CameraManager cameraManager)
	{
		cm = cameraManager;
	}
	
	/// <summary>
	/// The editor camera pose is captured only when arriving from None mode, so the one-second
	/// blend starts from where the editor camera was.
	/// </summary>
	public override void Begin(int prevMode)
	{
		// Refreshes the manager's editor camera before it is read below.
		cm.UpdateEditorCamera();

		Camera editorCamera = cm.EditorCamera;
		if (prevMode == (int)CameraManager.CameraMode.None && editorCamera != null)
		{
			originalPos = editorCamera.transform.position;
			originalRot = editorCamera.transform.rotation;
			originalFOV = editorCamera.fieldOfView;
			
			cm.ActivateCameraSettingsBlend(1.0f);
		}
	}
	
	public override void LateUpdate()
	{
		cm.UpdateEditorCamera();

		// While any blend runs, the captured pose is applied every frame; once no blend is running
		// the manager's settings are reset instead.
		if (cm.IsBlendingBetweenModes())
		{
			cm.SetCameraSettings(originalPos, originalRot, originalFOV);
		}
		else
		{
			cm.ResetCameraSettings();
		}
	}
	
	public override void End(int nextMode) { }
};


public class CameraMode_Normal : CameraLogicMode
{
	/// <summary>
	/// Chooses whether the aim point blends toward the manager's zoom target.
	/// </summary>
	public bool canZoom;
	/// <summary>
	/// Chooses the maintain-FOV update over the plain transform update.
	/// </summary>
	public bool canDolly;

	public CameraMode_Normal(CameraManager cameraManager, bool canZoom, bool canDolly)
	{
		cm = cameraManager;
		this.canZoom = canZoom;
		this.canDolly = canDolly;
	}

	public override void Begin(int prevMode)
	{
		cm.InitialiseCommon();

		// Re-enables the level's main camera, which the Split mode hides; with no main camera the
		// activation is skipped.
		Camera mainCam = MonoSingleton<LevelComponents>.Instance.MainCamera();
		if(mainCam == null)  return;

		mainCam.gameObject.SetActive(true);
	}
	
	public override void LateUpdate()
	{
		AIBrain leadHeroBrain = cm.GetLeadHeroBrain();
		// Each early return here and below leaves the camera untouched this frame: no lead hero,
		// no route handler, or no crew found.
		if ( leadHeroBrain == null ) return;
		
		// Zoom state is updated before the route handler check, so it still advances when the
		// route handler is missing.
		cm.UpdateZooming(leadHeroBrain);
		
		RouteHandler routeHandler = leadHeroBrain.GetRouteHandler();
		if ( routeHandler == null ) return;
		
		int numCrew;
		Vector3 crewCenter;
		cm.GetCrewCentroid(out crewCenter, out numCrew);
		
		if ( numCrew == 0 ) return;
		
		// This is where we should be aiming - we need to know this for the dynamic scenery fogging to work.
		Vector3 lookAt;
		routeHandler.LookAt.BlendTargets(out lookAt);
		
		// Aims halfway between crew centroid and route look-at target; e.g. crew at (0,0,0) and
		// look-at at (10,0,0) give (5,0,0).
		Vector3 idealPosition = Vector3.Lerp( crewCenter, lookAt, 0.5f );
		
		// With zoomBlend 0.5 and zoomTargetPos (5,0,10), the ideal point (5,0,0) becomes (5,0,5);
		// zoomBlend 0 keeps the ideal point.
		Vector3 zoomPos = Vector3.Lerp( idealPosition, cm.zoomTargetPos, cm.zoomBlend );
		
		Vector3 camTargetPosition = canZoom ? zoomPos : idealPosition;
		
		if(canDolly)
		{		
			// The same test FOV is passed for both field-of-view arguments.
			cm.UpdateCameraTransformMaintainFOVTest( UnityEngine.Camera.main, crewCenter, camTargetPosition, cm.testCameraFOV, cm.testCameraFOV, canZoom, false );
		}
		else
		{
			cm.UpdateCameraTransform( UnityEngine.Camera.main, crewCenter, camTargetPosition, cm.testCameraFOV, canZoom, false, cm.testCameraOffset, Vector3.zero);
		}
	}
	
	public override void End(int nextMode) { }
};

public class CameraMode_Split : CameraLogicMode
{
	/// <summary>
	/// Created lazily in Begin and kept across later entries, so each re-entry reuses and
	/// reconfigures the same objects.
	/// </summary>
	public Camera	cameraViewTop;
	public Camera	cameraViewBottom;
	public Camera	cameraScreenMask;
	public GameObject	screenMaskObj;
	
	public CameraMode_Split(CameraManager cameraManager)
	{
		cm = cameraManager;
	}

	public override void Begin(int prevMode) {
		
		cm.InitialiseCommon();

		Camera mainCam = MonoSingleton<LevelComponents>.Instance.MainCamera();
		// Without a main camera the split views are never built, and End then finds no top camera
		// and does nothing.
		if(mainCam == null) return;

		// The views below replace the main camera until a mode such as Normal re-enables it.
		mainCam.gameObject.SetActive(false);
		
		if (cameraViewTop == null)
		{
			GameObject cameraObj = new GameObject("CameraViewTop");
			cameraViewTop = cameraObj.AddComponent<Camera>();			
		}
		
		// Depth sets draw order, lower first: the top view at -20 clears to a solid colour, then
		// the mask at -15 and the bottom view at -10 draw over it without clearing.
		cameraViewTop.clearFlags = CameraClearFlags.SolidColor;
        cameraViewTop.depth = -20.0f;
        cameraViewTop.cullingMask = 0x797F9FFF;
        
		if (cameraViewBottom == null)
		{
			GameObject cameraObj = new GameObject("CameraViewBottom");
			cameraViewBottom = cameraObj.AddComponent<Camera>();			
		}
		
		cameraViewBottom.clearFlags = CameraClearFlags.Nothing;
        cameraViewBottom.depth = -10.0f;
        cameraViewBottom.cullingMask = 0x6000000;// we want everything culled but the scenery
        
        
		if (cameraScreenMask == null)
		{
			GameObject cameraObj = new GameObject("CameraViewScreenMask");
			cameraScreenMask = cameraObj.AddComponent<Camera>();			
		}
		
		// The mask camera renders only layer 19, the same layer the mask object is put on below,
		// with an orthographic size of 16.
		cameraScreenMask.cullingMask = 1<<19;
        cameraScreenMask.orthographic = true;
        cameraScreenMask.clearFlags = CameraClearFlags.Nothing;
        cameraScreenMask.depth = -15.0f;
        cameraScreenMask.orthographicSize = 16.0f;
		
		GameObject maskPrefab = null;
		
		if (screenMaskObj == null && maskPrefab != null)
		{
			screenMaskObj = GameObject.Instantiate(maskPrefab);
	        screenMaskObj.transform.parent = cameraScreenMask.transform;
	        Helper.SetLayer(screenMaskObj, 19, true);
	        screenMaskObj.transform.localPosition = new Vector3(0,0,1.0f);
	        screenMaskObj.transform.localScale = new Vector3(Screen.width/(float)Screen.height, 1.0f, 1.0f);	
		}
		
		// Only the top view draws fog trails, and only the bottom view carries the audio listener
		// proxy.
		FogScript fogscriptTop = Helper.GetOrAddComponent<FogScript>(cameraViewTop.gameObject);	
		FogScript fogscriptBottom = Helper.GetOrAddComponent<FogScript>(cameraViewBottom.gameObject);	
		fogscriptTop.drawTrails = true;
		fogscriptBottom.drawTrails = false;
		
		Helper.GetOrAddComponent<AudioListenerProxy>(cameraViewBottom.gameObject);

		cameraViewTop.gameObject.SetActive(true);
		cameraViewBottom.gameObject.SetActive(true);
		cameraScreenMask.gameObject.SetActive(true);
		
		if (screenMaskObj != null)
		{
			screenMaskObj.SetActive(true);
		}
	}
	
	public override void LateUpdate()
	{
		AIBrain leadHeroBrain = cm.GetLeadHeroBrain();
		if ( leadHeroBrain == null ) return;
		
		cm.UpdateZooming(leadHeroBrain);
		
		RouteHandler routeHandler = leadHeroBrain.GetRouteHandler();
		if ( routeHandler == null ) return;
		
		int numCrew;
		Vector3 crewCenter;
		cm.GetCrewCentroid(out crewCenter, out numCrew);
		
		if ( numCrew == 0 ) return;
		
		// This is where we should be aiming - we need to know this for the dynamic scenery fogging to work.
		Vector3 lookAt;
		routeHandler.LookAt.BlendTargets(out lookAt);
		
		Vector3 idealPosition = Vector3.Lerp( crewCenter, lookAt, 0.5f );
		
		Vector3 zoomPos = Vector3.Lerp( idealPosition, cm.zoomTargetPos, cm.zoomBlend );
		
		// Same crew and look-at computation as the Normal mode, but the top view follows the
		// zoomed point with zoom on while the bottom view keeps the unzoomed midpoint.
		cm.UpdateCameraTransform( cameraViewTop, 
								  crewCenter,
								  zoomPos,
								  cm.testCameraFOV, true, false, cm.testCameraOffset, Vector3.zero);

		cm.UpdateCameraTransform( cameraViewBottom,
								  crewCenter,
								  idealPosition,
								  cm.testCameraFOV, false, false, cm.testCameraOffset, Vector3.zero);
		
		if (screenMaskObj != null)
		{
			// The mask value falls as zoom rises; zoomBlend 0.5 with screenMaskScalar 1 gives 0.5,
			// and zoomBlend 0 gives 1.
			screenMaskObj.GetComponent<MeshRenderer>().material.SetFloat("_Color", 1.0f - (cm.zoomBlend * cm.screenMaskScalar));
		}
	}
	
	public override void End(int nextMode) {
		
		// All three cameras are created together in Begin, so a missing top view means Begin
		// stopped at the main camera check.
		if (cameraViewTop == null) return;
		cameraViewTop.gameObject.SetActive(false);
		cameraViewBottom.gameObject.SetActive(false);
		cameraScreenMask.gameObject.SetActive(false);

		if (screenMaskObj != null)
		{
			screenMaskObj.SetActive(false);
		}
	}
};

/*
 * We're trying to move away from all the custom camera lengths for the player test.
 * 
 * We can only do this is the FOV changes vertically or horizontally depending on the aspect of the game window. 
 */
public class CameraMode_NormalV2 : CameraLogicMode
{
	/// <summary>
	/// When true, LateUpdate drives the manager's zoom state from the route look-at and uses the
	/// maintain-FOV update.
	/// </summary>
	public bool canDolly;

	public CameraMode_NormalV2(CameraManager cameraManager, bool canDolly)
	{
		cm = cameraManager;
		this.canDolly = canDolly;
	}
	
	public override void Begin(int prevMode)
	{
		cm.InitialiseCommon();

		Camera mainCam = MonoSingleton<LevelComponents>.Instance.MainCamera();
		if(mainCam == null)  return;

		mainCam.gameObject.SetActive(true);

		// Resets the offset target to its source value; LateUpdate then changes only its y
		// component.
		cm.testCameraOffsetTarget = cm.testCameraOffsetSource;
	}
	
	public override void LateUpdate()
	{
		AIBrain leadHeroBrain = cm.GetLeadHeroBrain();
		if ( leadHeroBrain == null ) return;
		
		RouteHandler routeHandler = leadHeroBrain.GetRouteHandler();
		if ( routeHandler == null ) return;
		
		int numCrew;
		Vector3 crewCenter;
		cm.GetCrewCentroid(out crewCenter, out numCrew);
		
		if ( numCrew == 0 ) return;

		/* This is where we should be aiming - we need to know this for the dynamic scenery fogging to work. */
		Vector3 lookAt;
		routeHandler.LookAt.BlendTargets(out lookAt);
		
		// The camera height follows the active building relative to the crew; with no active
		// building the target keeps whatever y it last had.
		BuildingController b = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
		if(b != null) 
		{
			float camDeltaY = b.transform.position.y - crewCenter.y;
			
			// HACK because building heights are currently all over the place
			camDeltaY = ZALVATIA.Math.Limit(camDeltaY, -2.0f, 2.0f);
			
			// camDeltaY should now fall in the range {-2 to 2}
			
			float t = (camDeltaY - -2.0f) / (2.0f - -2.0f);
			
			// A delta of -2 maps to t 0 and height 7, and +2 to t 1 and height 4; e.g. a building
			// 1 unit above the crew gives t 0.75 and height 4.75.
			cm.testCameraOffsetTarget.y = Mathf.Lerp(7.0f, 4.0f, t);
		}	
		
		// The route look-at fade moves the offset from source toward this target; fade 0 leaves
		// the source offset.
		cm.testCameraOffset = Vector3.Lerp(cm.testCameraOffsetSource, cm.testCameraOffsetTarget, routeHandler.LookAt.LookAt.Fade);
		
		if(canDolly)
		{		
			// Unlike the Normal mode, no UpdateZooming call is made: zoom state is set directly
			// each frame, with the look-at fade as blend and the look-at point and radii as
			// target.
			cm.zooming = true;
			cm.zoomBlend = routeHandler.LookAt.LookAt.Fade;
			cm.zoomTargetPos = lookAt;
			routeHandler.LookAt.BlendRadii( out cm.zoomTargetRadius, out cm.zoomTargetRadiusVertical);						
			cm.UpdateCameraTransformMaintainFOVTest(Camera.main, crewCenter, lookAt, cm.testCameraFOV_V2, cm.testCameraFOV_V2, true, true );
		}
		else
		{
			cm.UpdateCameraTransform( Camera.main, crewCenter, lookAt, cm.testCameraFOV_V2, false, true, cm.testCameraOffset, Vector3.zero);
		}
	}
	
	public override void End(int nextMode) 
	{
		// Restores the source offset; otherwise later modes reading testCameraOffset would keep
		// the building-adjusted value.
		cm.testCameraOffset = cm.testCameraOffsetSource;
	}
};

public class CameraMode_FollowRoute : CameraLogicMode
{
	public CameraMode_FollowRoute(CameraManager cameraManager)
	{
		cm = cameraManager;
	}
	
	public override void Begin(int prevMode) {
		
		cm.InitialiseCommon();

		// Swaps the level's main view for its game view; End turns the game view off again.
		cm.LevelCamera_mainView.gameObject.SetActive(false);
		cm.LevelCamera_gameView.gameObject.SetActive(true);
	
		
		cm.ActivateCameraSettingsBlend(1.0f);
	}
	
	public override void Update() {
		// Blocking cells are reactivated every frame while this mode runs.
		cm.BlockingCellsSetActive(true);
	}
	
	public override void LateUpdate()
	{
		if (!MonoSingletonAuto<GunSquadGameController>.ValidInstance()) return;
		
		RouteHandler cameraRouteHandler = MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler;
		if ( cameraRouteHandler == null ) return;
		
		GunSquadGameController.GameMode mode = MonoSingletonAuto<GunSquadGameController>.Instance.GetMode();
		// Once the game is complete, a fixed win shot replaces route following.
		if (mode == GunSquadGameController.GameMode.Complete)
		{
			int numCrew;
			Vector3 crewCenter;
			cm.GetCrewCentroid(out crewCenter, out numCrew);
			
			EnemyBaseController activeMember = MonoSingletonAuto<SquadController>.Instance.GetActiveSquadMember();
			if (activeMember != null)
			{
				Transform memberTransform = activeMember.transform;
				Vector3 winTarget = crewCenter + cm.winCamTargetOffset;
				// The camera sits at the win target plus winCamSourceOffset taken along the active
				// squad member's right, up and forward axes; e.g. (0,2,-5) places it 2 above and 5
				// behind that member.
				Vector3 winPos = winTarget
					+ memberTransform.right * cm.winCamSourceOffset.x
					+ memberTransform.up * cm.winCamSourceOffset.y
					+ memberTransform.forward * cm.winCamSourceOffset.z;
				cm.SetCameraSettings(winPos, winTarget, cm.testCameraFOV);
			}
			// Returns even with no active member, leaving the previous settings in place.
			return;
		}
		
		RouteLocation loc = new RouteLocation();
		cameraRouteHandler.UpdateRouteForCamera(ref loc);
		
		// The route's camera position and target go through the manager's lag, and the lagged pair
		// read back is used instead of the raw route values.
		cm.UpdateLaggedPosition(loc.pos, loc.target);
		
		Vector3 pos, target;
		cm.GetLaggedPosition(out pos, out target);
		
		// Aims at the midpoint between the lagged camera position and its target.
		Vector3 idealPosition = Vector3.Lerp( pos, target, 0.5f );
		
		cm.UpdateCameraSettings(pos, idealPosition, cm.testCameraFOV, false, false, cm.cameraOffsetPos_FollowRoute, cm.cameraOffsetTarget_FollowRoute );
	}
	
	public override void End(int nextMode) { 
		cm.LevelCamera_gameView.gameObject.SetActive(false);	
	}
};

public class CameraMode_Proxy : CameraLogicMode
{
	public CameraMode_Proxy(CameraManager cameraManager)
	{
		cm = cameraManager;
	}
	
	public override void Begin(int prevMode) {
		
		cm.InitialiseCommon();
		// Level cameras are toggled only outside the map editor, and each is checked for null
		// first.
		if ( !MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled()) {
			if (cm.LevelCamera_mainView) cm.LevelCamera_mainView.gameObject.SetActive(false);	
			if (cm.LevelCamera_gameView) cm.LevelCamera_gameView.gameObject.SetActive(true);
		}
		
		// Clears shake, lag and the settings blend left by the previous mode.
		cm.ResetShake();
		cm.ResetLag();
		cm.DeactivateCameraSettingsBlend();
	}
	
	public override void Update() {
		
		List<ZALVATIA.CameraProxy> cameraProxyList = ZALVATIA.CameraProxy.GlobalActiveList;
		if ( cameraProxyList.Count > 0 )
		{
			// Only the first entry of the global active proxy list drives the camera; others are
			// ignored while it is listed.
			ZALVATIA.CameraProxy cameraProxy = cameraProxyList[0];
			
			Vector3 pos = cameraProxy.transform.position;
			Quaternion rot = cameraProxy.transform.rotation;
			float fov = cameraProxy.FieldOfView;
			
			cm.SetCameraSettings(pos, rot, fov);
			
			return;
		}
		
		// With no proxy active, the None and Complete game modes keep this mode; any other game
		// mode leaves for Shooter at a pier, or FollowRoute otherwise.
		if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.None) {
			return;
		} else if (MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.Complete) {
			return;
		} else {
			BuildingController pier;
			bool showPierCam = MonoSingletonAuto<GunSquadGameController>.Instance.IsCurrentRouteSectionAtPier(out pier);
			if (showPierCam && pier != null) {
				// The pier's view type is stored on the manager before switching; Shooter mode
				// reads and compares it.
				MonoSingletonAuto<CameraManager>.Instance.ShooterCameraMode = pier.GetCameraViewType();
				CameraManager.SetMode(CameraManager.CameraMode.Shooter);
			} else {
				CameraManager.SetMode(CameraManager.CameraMode.FollowRoute);
			}
		}
	}
	
	public override void End(int nextMode) { 
		// Mirrors Begin: the game view is only turned off outside the map editor.
		if (!MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled() && cm.LevelCamera_gameView) cm.LevelCamera_gameView.gameObject.SetActive(false);	
	}
};

public class CameraMode_Shooter : CameraLogicMode
{
	/// <summary>
	/// Ramped from 0 toward 1 after each Begin.
	/// </summary>
	float cameraInfluence;
	float cameraTargetInfluence;
	
	public CameraMode_Shooter(CameraManager cameraManager)
	{
		cm = cameraManager;
	}
	
	public override void Begin(int prevMode) {
		
		cm.InitialiseCommon();

		cm.LevelCamera_mainView.gameObject.SetActive(false);
		cm.LevelCamera_gameView.gameObject.SetActive(true);

		cameraInfluence = 0.0f;
		cm.ActivateCameraSettingsBlend(2.0f);
	}
	
	public override void Update() {
		cm.BlockingCellsSetActive(true);
	}
	
	public override void LateUpdate()
	{
		// Rises by 0.05 per LateUpdate call, reaching 1 after 20 calls whatever the frame time.
		cameraInfluence = Mathf.Clamp(cameraInfluence + 0.05f, 0, 1.0f);
		
		if ( !MonoSingletonAuto<GunSquadGameController>.ValidInstance() ) return;
		
		RouteSection routeSection;
		RouteSectionAttack section;
		// Lag input comes from the nearest valid attack section, else the current route section;
		// with neither, the lag is not updated and the last lagged pair is reused.
		if (MonoSingletonAuto<GunSquadGameController>.Instance.GetNearestValidRouteSectionAttack(out routeSection, out section))
		{
			cm.UpdateLaggedPosition(section.positioner.pos, section.positioner.target);
		}
		else
		{
			routeSection = MonoSingletonAuto<GunSquadGameController>.Instance.GetCurrentRouteSection();
			if (routeSection != null)
			{
				cm.UpdateLaggedPosition(routeSection.positioner.pos, routeSection.positioner.target);
			}
		}

		Vector3 pos, target;
		cm.GetLaggedPosition(out pos, out target);
		
		Vector3 idealPosition = Vector3.Lerp( pos, target, 0.5f );
				
		float cameraSeperation = (pos - target).magnitude;
		
		// 0-object at min camera distance
		// 1-object at max camera distance
		
		float maxDistance = 10.0f;
		float minDistance = 1.0f;
		// Separation 1 gives 1 and separation 10 gives 0; e.g. 5.5 gives 0.5, and the clamp below
		// limits anything outside that range.
		cm.vOffsetInfluence = 1.0f - (cameraSeperation - minDistance) / (maxDistance - minDistance);
		cm.vOffsetInfluence = Mathf.Clamp(cm.vOffsetInfluence, 0, 1.0f);
		
		// The shooter FOV is turned into a vertical FOV for the game view's aspect.
		float VFOV = MonoSingletonAuto<CameraManager>.Instance.CalculateAspectCorrectedVFOV(cm.shooterFOV, cm.LevelCamera_gameView.aspect);
		
		Vector3 zoomPos = Vector3.Lerp( idealPosition, cm.zoomTargetPos, cm.zoomBlend );
		
		float aspectLerp = cm.GetAspectLerp();
		
		Vector3 sourceOffset = Vector3.zero;
		Vector3 targetOffset = Vector3.zero;
		
		BuildingController _cameraBuildingController = MonoSingletonAuto<GunSquadGameController>.Instance.GetSectionBuilding(true);
		if (_cameraBuildingController != null)
		{
			CameraManager.ShooterCamMode modeInQuestion = _cameraBuildingController.GetCameraViewType();
			// A change in the section building's view type switches the manager's shooter view and
			// restarts a 2-second blend.
			if ( cm.ShooterCameraMode != modeInQuestion )
			{
				cm.ShooterCameraMode = modeInQuestion;

				cm.ActivateCameraSettingsBlend(2.0f);
			}
		}
		
		// If the manager has no offsets for the current view type, the camera is not updated this
		// frame.
		if ( cm.GetCameraPositions(cm.ShooterCameraMode, aspectLerp, ref sourceOffset, ref targetOffset) )
		{
		    // Only the x components of the looked-up offsets are replaced, by
		    // dynamicCameraNormalised times the watch and position offsets; y and z stay as looked
		    // up.
		    targetOffset.x = cm.dynamicCameraNormalised * cm.dynamicCamera_WatchOffset;
            sourceOffset.x = cm.dynamicCameraNormalised * cm.dynamicCamera_PosOffset;
		
		    // The aim point is the zoom-blended midpoint shifted by vShooterLookAtPosition.
		    cm.UpdateCameraSettings(pos, zoomPos + cm.vShooterLookAtPosition, VFOV, true, false, sourceOffset, targetOffset);
        }
	}
	
	public override void End(int nextMode) { 
		cm.LevelCamera_gameView.gameObject.SetActive(false);	
	}
};
