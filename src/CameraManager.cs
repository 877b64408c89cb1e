/*
 * Runs the game's camera: it picks which camera logic mode is active, applies the resulting pose
 * to the right camera, and layers hit, recoil and motion shake on top. Camera modes are registered
 * with a logic controller keyed by CameraMode. Each frame, Update clears cameraSettings.valid and
 * runs the controller; modes and other callers then fill cameraSettings through SetCameraSettings
 * or UpdateCameraSettings. LateUpdate applies that pose only if it was set during the frame,
 * easing from a snapshot when a mode blend is active, and then adds shake. The same class also
 * tracks zoom state, a lagged camera position and on-screen view bounds. It lowers and fades grid
 * cells that sit between the camera and the building being attacked, and restores them afterwards.
 */
using ZALVATIA;
using System.Collections.Generic;
using UnityEngine;

/*
    This class exists to perform camera shaking, and controlling which camera system is currently active.
*/
public sealed class CameraManager : MonoSingletonAuto<CameraManager>
{
    /// <summary>
    /// Values are cast to int and used as logic-mode keys in RegisterLogicModes, and GetMode casts
    /// the controller's key back, so each member maps to one registered mode.
    /// </summary>
    public enum CameraMode
    {
        None,
        Editor,
        Normal,
        NormalZoom,
        NormalZoomDolly,
        Split,
        NormalV2,
        NormalV2Dolly,
        FollowRoute,
        Proxy,
        Shooter
    }

    /// <summary>
    /// The ordinal times two indexes a pair of entries in the two shooter offset arrays (see
    /// GetCameraPositions), so the member order must match the order of pairs in those arrays.
    /// </summary>
    public enum ShooterCamMode
    {
        TopDown,
        Shallow,
        TopDown1HEX,
        VehicleAir,
        VehicleGround,
    }

    /// <summary>
    /// Bit masks built from layer indices; sceneRenderLayerMask is every bit outside hudLayerMask
    /// and squadRenderLayerMask, so layer 26 stays in the scene mask even though
    /// nearRenderLayerMask includes it.
    /// </summary>
    public const int hudLayerMask = ((1 << 13)|(1 << 14)|(1 << 23)|(1 << 31));
    public const int screenMaskLayer = 19;
    public const int nearRenderLayerMask = ((1 << 25)|(1 << 26));
    public const int squadRenderLayerMask = (1 << 25);
    public const int sceneRenderLayerMask = ~(hudLayerMask | squadRenderLayerMask);

    public Vector3 cameraOffsetPos_FollowRoute = new Vector3(0.0f, 5.5f, -5.55f);
    public Vector3 cameraOffsetTarget_FollowRoute = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Holds two entries per ShooterCamMode, in enum order. GetCameraPositions lerps between the
    /// pair using a 0..1 aspect value, and both callers here pass GetAspectLerp, so the first entry
    /// of a pair serves the narrowest aspect and the second the widest. Values are offsets in the
    /// flattened right/up/forward frame built by ApplyCameraOffset.
    /// </summary>
    public Vector3[] cameraOffsetPos_ShooterArray =
    {
        new Vector3(0.0f, 25.0f, -13.5f),   // TopDown         - Xbox
        new Vector3(0.0f, 25.0f, -18.0f),   // TopDown         - X1

        new Vector3(0.0f, 10.0f, -30.0f),   // Shallow         - Xbox
        new Vector3(0.0f, 10.0f, -30.0f),   // Shallow         - X1

        new Vector3(0.0f, 25.0f, -6.5f),    // TopDown 1 HEX   - Xbox       
        new Vector3(0.0f, 25.0f, -6.5f),    // TopDown 1 HEX   - X1

        new Vector3(0.0f, 22.5f, -21.0f),   // VehicleAir      - Xbox
        new Vector3(0.0f, 22.5f, -30.0f),   // VehicleAir      - X1

        new Vector3(0.0f, 15.0f, -20.0f),   // VehicleGround   - Xbox
        new Vector3(0.0f, 17.0f, -25.0f)    // VehicleGround   - X1
    };

    /// <summary>
    /// Look-target offsets with the same two-per-mode layout and the same aspect blending as the
    /// position array above. They are applied to the look target instead of the camera position.
    /// </summary>
    public Vector3[] cameraOffsetTarget_ShooterArray =
    {
        new Vector3(0.0f, 3.0f,  -3.0f),    // TopDown         - Xbox
        new Vector3(0.0f, 3.0f,  -4.5f),    // TopDown         - X1

        new Vector3(0.0f, 3.0f,   0.0f),    // Shallow         - Xbox
        new Vector3(0.0f, 3.0f,   0.45f),   // Shallow         - X1

        new Vector3(0.0f, 3.0f,   1.5f),    // TopDown 1 HEX   - Xbox
        new Vector3(0.0f, 6.0f,  -0.5f),    // TopDown 1 HEX   - X1

        new Vector3(0.0f, 6.0f,  -3.5f),    // VehicleAir      - Xbox
        new Vector3(0.0f, 6.0f,  -6.5f),    // VehicleAir      - X1

        new Vector3(0.0f, 2.5f,  -4.0f),    // VehicleGround   - Xbox
        new Vector3(0.0f, 1.5f,  -3.0f)     // VehicleGround   - X1
    };

    /// <summary>
    /// The ordinal indexes recoilAmountAdd in Recoil, so that array needs one entry per member.
    /// </summary>
    public enum Weapon
    {
        SMG,
        Shotgun,
        Sniper,
    }

    // Logic Controller

    private LogicControllerBase logicController = new LogicControllerBase();

    private CameraManager.ShooterCamMode shooterCameraMode = CameraManager.ShooterCamMode.TopDown;
    public CameraManager.ShooterCamMode ShooterCameraMode
    {
        get    { return shooterCameraMode;   }
        set    { shooterCameraMode = value;  }
    }

    public float dynamicCameraNormalised = 0.0f;
    public float dynamicCamera_WatchOffset = 1.0f;
    public float dynamicCamera_PosOffset = 1.0f;

    [HideInInspector]
    public float vOffsetInfluence = 0.0f;
    /// <summary>
    /// Multiplies the 0..1 aspect lerp in CalculateAspectCorrectedAngleAdjust; at its default of 0
    /// that method returns 0 for every aspect.
    /// </summary>
    [HideInInspector]
    public float cameraAAAMult = 0.0f;

    /// <summary>
    /// Base vertical FOV that GetBuildingCameraSettings passes through CalculateAspectCorrectedVFOV
    /// before building its settings.
    /// </summary>
    public float shooterFOV = 32.0f;

    [HideInInspector]
    public Vector3 vShooterOffsetPosition = new Vector3(0, 10, 0);
    [HideInInspector]
    public Vector3 vShooterLookAtPosition = Vector3.zero;
    /// <summary>
    /// Floor applied with Mathf.Max to every computed zoom FOV, so a small zoom target never
    /// narrows the view below this. With limitFOV on and the default fovMax of 75, a zoomed FOV
    /// therefore ends up between 70 and 75.
    /// </summary>
    [HideInInspector]
    public float zoomFOVMin = 70.0f;
    [HideInInspector]
    public Vector3 vFocusPointAdjust = Vector3.zero;
    /// <summary>
    /// Offset used by UpdateCameraTransformMaintainFOVTest; its z component is the distance that
    /// method rescales to keep the framing when the FOV changes.
    /// </summary>
    [HideInInspector]
    public Vector3 testCameraOffset = new Vector3(0, 5.5f, -5.55f);
    [HideInInspector]
    public Vector3 testCameraOffsetSource = new Vector3(0.0f, 4.0f, -9.0f);
    [HideInInspector]
    public Vector3 testCameraOffsetTarget = new Vector3(0.0f, 4.0f, -9.0f);
    [HideInInspector]
    public float testCameraFOV = 60.0f;
    [HideInInspector]
    public float testCameraFOV_V2 = 50.0f;

    /// <summary>
    /// Clamp range applied to the final FOV only when a caller passes limitFOV = true.
    /// </summary>
    [HideInInspector]
    public float fovMin = 30.0f;
    [HideInInspector]
    public float fovMax = 75.0f;
    [HideInInspector]
    public Vector3 winCamSourceOffset = new Vector3(-0.5f, 2.0f, 7.5f);
    [HideInInspector]
    public Vector3 winCamTargetOffset = new Vector3(0.0f, 2.5f, 0.0f);

    /// <summary>
    /// Rate per second at which UpdateZooming moves zoomBlend; at 3, a full 0 to 1 zoom takes about
    /// a third of a second.
    /// </summary>
    [HideInInspector]
    public float zoomBlendRate = 3.0f;
    /// <summary>
    /// How long UpdateZooming keeps zooming after its criteria stop holding, so short gaps between
    /// shots do not drop the zoom.
    /// </summary>
    [HideInInspector]
    public float zoomPauseMaxTime = 0.5f;
    [HideInInspector]
    public float screenMaskScalar = 0.7f;

    /// <summary>
    /// These instances are kept in fields as well as being registered; GetMainCamera and
    /// GetSquadCamera read the split mode's cameras from splitLogicMode. The Normal and NormalV2
    /// variants differ only in their constructor flags.
    /// </summary>
    private CameraMode_Normal normalLogicMode;
    private CameraMode_Normal normalZoomLogicMode;
    private CameraMode_Normal normalZoomDollyLogicMode;
    private CameraMode_Split splitLogicMode;
    private CameraMode_NormalV2 normalV2LogicMode;
    private CameraMode_NormalV2 normalV2DollyLogicMode;
    private CameraMode_FollowRoute followLogicMode;
    private CameraMode_Proxy proxyLogicMode;
    private CameraMode_Shooter shooterLogicMode;

    // Last camera position

    public Vector3 sceneCameraLastPosition = Vector3.zero;
    /// <summary>
    /// Written at the end of ApplyCameraSettingsShake, after shake and motion have been added, so
    /// it holds the pose that was actually shown last frame.
    /// </summary>
    public Quaternion sceneCameraLastRotation = Quaternion.identity;

    // Camera handles

    private Camera levelCamera_sceneView = null;
    /// <summary>
    /// Level cameras are fetched from LevelComponents in OnLevelReady and nulled in OnLevelExit, so
    /// they are null between levels. editorCamera is not released there and is filled lazily by
    /// UpdateEditorCamera.
    /// </summary>
    private Camera levelCamera_squadView = null;
    private Camera levelCamera_mainView = null;
    private Camera levelCamera_gameView = null;
    private Camera editorCamera = null;

    public Camera LevelCamera_sceneView { get { return levelCamera_sceneView; } }
    public Camera LevelCamera_squadView { get { return levelCamera_squadView; } }
    public Camera LevelCamera_mainView { get { return levelCamera_mainView; } }
    public Camera LevelCamera_gameView { get { return levelCamera_gameView; } }
    public Camera EditorCamera { get { return editorCamera; } set { editorCamera = value; } }

    // Zooming effect
    
    [HideInInspector]
    public bool zooming = false;
    /// <summary>
    /// Fraction from 0 to 1 between the normal FOV and zoomFOV, used as the Lerp factor wherever
    /// the FOV is computed with canZoom.
    /// </summary>
    [HideInInspector]
    public float zoomBlend = 0.0f;
    /// <summary>
    /// Counts down from zoomPauseMaxTime once the zoom criteria in UpdateZooming fail; zooming
    /// stays on while it is positive.
    /// </summary>
    [HideInInspector]
    public float zoomPauseTimer = 0.0f;

    /// <summary>
    /// Screen position of the last left click, captured in UpdateZooming and
    /// CorrectScreenSpaceLookAt. It keeps its zero default until the first click.
    /// </summary>
    private Vector3 vMousePos;

    /// <summary>
    /// Zoom target centre and radii, refreshed from the route handler in UpdateZooming or from
    /// zoomLookAtHandler in UpdateZooming2, then read when the zoom FOV is computed.
    /// </summary>
    [HideInInspector]
    public Vector3 zoomTargetPos = Vector3.zero;
    [HideInInspector]
    public float zoomTargetRadius = 0.0f;
    [HideInInspector]
    public float zoomTargetRadiusVertical = 0.0f;
    /// <summary>
    /// Recomputed only while zooming. When zooming stops, the last value is kept, so the FOV blends
    /// back out from the final zoom framing while zoomBlend falls.
    /// </summary>
    [HideInInspector]
    public float zoomFOV = 0.0f;

    // Dynamic blocking cells

    bool blockingCellsActive = false;
    /// <summary>
    /// Cells currently lowered or faded for the camera. An entry leaves the list only in
    /// BlockingCellsUpdateExisting, once it is inactive and its blend has reached zero, and its
    /// materials and renderer state are restored at that point.
    /// </summary>
    private List<BlockingCell> blockingCells = new List<BlockingCell>();

    // Cached building per attack (reset after each leg, see BlockingCellsSetActive)
    BuildingController cachedBuilding = null;
    List<GridLocation> cachedBuildingLocations = null;
    /// <summary>
    /// Built on first request by GetMultiHexBuildingLocations and kept until
    /// BlockingCellsSetActive(false) nulls it together with the cached building.
    /// </summary>
    private List<List<GridLocation>> cachedMultiHexBuildingLocations;

    // Camera recoil

    private float distanceToPlayer = 5.0f;

    // Camera shaking
    private CamShake hitShake = new CamShake();
    /// <summary>
    /// Recoil offsets are summed into hitShake.vShake in UpdateShake, so hitShake.vShake carries
    /// the combined shake that ApplyShakeToCamera adds.
    /// </summary>
    private CamShake recoilShake = new CamShake();
    [HideInInspector]
    public float recoilAmountMax = 0.75f;
    /// <summary>
    /// Per-weapon recoil magnitude indexed by the Weapon ordinal. Recoil adds it to recoilAmount
    /// and caps the sum at recoilAmountMax; with recoilAmount at 0, a sniper shot gives min(0 +
    /// 0.25, 0.75) = 0.25.
    /// </summary>
    [HideInInspector]
    public float[] recoilAmountAdd =
    {
        0.75f,      // SMG
        0.75f,      // Shotgun
        0.25f       // Sniper
    };
    private float recoilAmount = 0.0f;
    [HideInInspector]
    public float recoilSubTime = 0.5f;
    private float recoilSubTimer = 0.0f;
    [HideInInspector]
    public float recoilAmountSub = 5.0f;
    [HideInInspector]
    public float rotMagnitude = -1.66f;
    [HideInInspector]
    public float posMagnitude = -0.37f;
    /// <summary>
    /// Shake multipliers at FOV 15, 60 and 75; UpdateShake interpolates between them piecewise, so
    /// wide views shake more than narrow ones.
    /// </summary>
    [HideInInspector]
    public float minShakeFOVScalar = 0.75f;
    [HideInInspector]
    public float midShakeFOVScalar = 1.0f;
    [HideInInspector]
    public float maxShakeFOVScalar = 1.5f;
    /// <summary>
    /// Scales the CamShake offsets before they are turned into a world-space position shift along
    /// the camera's right and up axes.
    /// </summary>
    [HideInInspector]
    public float shakeRotToPosScalar = 0.3f;

    // Camera targeting weighting

    [HideInInspector]
    public float cameraTargetingWeightRiseRate = 5.0f;
    [HideInInspector]
    public float cameraTargetingWeightDropRate = 1.0f;

    // Lag the camera behind the player position

    private bool laggedCameraInitialised = false;
    /// <summary>
    /// The lagged pose trails the non-lagged one through UpdateLaggedPosition; the non-lagged pair
    /// always holds the latest raw input, and GetLagDistance measures the gap between them.
    /// </summary>
    private Vector3 laggedCameraPos;
    private Vector3 laggedCameraTarget;
    private Vector3 nonlaggedCameraPos;
    private Vector3 nonlaggedCameraTarget;
    /// <summary>
    /// Fraction of the gap closed per second. At 10 and 60 fps each frame closes about a sixth of
    /// the remaining gap; at 10 fps or slower the Lerp factor reaches 1 and the lag disappears.
    /// </summary>
    [HideInInspector]
    public float laggedCameraLerp = 10.0f;
    /// <summary>
    /// Used only by UpdateZooming2; InitialiseCommon replaces it with a fresh handler.
    /// </summary>
    private LookAtHandler zoomLookAtHandler = new LookAtHandler();

    // Camera settings

    private CameraSettings cameraSettingsPrevMode;
    /// <summary>
    /// Pose for the current frame. valid is cleared at the start of Update and again at the end of
    /// LateUpdate, so a pose is applied only if something sets it between those two points in the
    /// same frame.
    /// </summary>
    private CameraSettings cameraSettings;
    /// <summary>
    /// While cameraSettingsBlend is true, ApplyCameraSettings eases from the snapshot in
    /// cameraSettingsPrevMode to cameraSettings over cameraSettingsBlendTimeMax seconds.
    /// </summary>
    private bool cameraSettingsBlend = false;
    private float cameraSettingsBlendTime = 0.0f;
    private float cameraSettingsBlendTimeMax = 0.0f;

    /// <summary>
    /// A radius of float.MaxValue marks the bounds as not computed; GetViewBounds returns false in
    /// that case.
    /// </summary>
    private Vector3 viewBoundsCentre = Vector3.zero;
    private float viewBoundsRadius = float.MaxValue;
    /// <summary>
    /// Motion shake state. motionShakeTimer counts down from motionShakeHold, and each time it runs
    /// out AddMotion picks new target angles (the T fields) from the matching Mag values.
    /// </summary>
    public float motionShakeTimer = 0.0f;
    public float motionShakeHold = 0.4f;
    public float motionShakeVMag = 8.0f;
    public float motionShakeHMag = 8.0f;
    public float motionShakeZMag = 16.0f;

    /// <summary>
    /// Current motion shake angles in degrees about the camera's local x, y and z; AddMotion lerps
    /// them toward the T targets each frame.
    /// </summary>
    public float motionShakeV = 0.0f;
    public float motionShakeH = 0.0f;
    public float motionShakeZ = 0.0f;
    public float motionShakeVT = 0.0f;
    public float motionShakeHT = 0.0f;
    public float motionShakeZT = 0.0f;

    /// <summary>
    /// A value type, so assigning it copies every field; ActivateCameraSettingsBlend relies on this
    /// to take a snapshot of the pose in cameraSettingsPrevMode.
    /// </summary>
    public struct CameraSettings
    {
        /// <summary>
        /// initialised stays true from the first Set until Reset, while valid is cleared every
        /// frame by the manager, so the two flags mean different things.
        /// </summary>
        public bool initialised;
        public bool valid;
        public Vector3 pos;
        public Quaternion rot;
        public float fov;

        /// <summary>
        /// Clears only the two flags; pos, rot and fov keep their old values, which later blends
        /// may still read.
        /// </summary>
        public void Reset()
        {
            initialised = false;
            valid = false;
        }

        /// <summary>
        /// Builds the rotation from the pos-to-target direction with world up, so the camera never
        /// rolls.
        /// </summary>
        public void Set(Vector3 pos, Vector3 target, float fov)
        {
            Vector3 dir = (target - pos).normalized;
            Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);

            initialised = true;
            valid = true;
            this.pos = pos;
            this.rot = rot;
            this.fov = fov;
        }

        public void Set(Vector3 pos, Quaternion rot, float fov)
        {
            initialised = true;
            valid = true;
            this.pos = pos;
            this.rot = rot;
            this.fov = fov;
        }
    }

    //
    // Initialisation
    //

    public bool IsBlending()
    {
        // Reports the same flag as IsBlendingBetweenModes.
        return cameraSettingsBlend;
    }

    /// <summary>
    /// Modes are registered before the event listeners, so the controller already has every mode,
    /// and Editor is active, when a level event arrives.
    /// </summary>
    public void Start()
    {
        RegisterLogicModes();

        RegisterEventListeners();
    }

    private void RegisterLogicModes()
    {
        // The boolean flags passed to the constructors are the only difference between the three
        // Normal variants and between the two NormalV2 variants.
        normalLogicMode = new CameraMode_Normal(this, false, false);
        normalZoomLogicMode = new CameraMode_Normal(this, true, false);
        normalZoomDollyLogicMode = new CameraMode_Normal(this, true, true);
        splitLogicMode = new CameraMode_Split(this);
        normalV2LogicMode = new CameraMode_NormalV2(this, false);
        normalV2DollyLogicMode = new CameraMode_NormalV2(this, true);
        followLogicMode = new CameraMode_FollowRoute(this);
        proxyLogicMode = new CameraMode_Proxy(this);
        shooterLogicMode = new CameraMode_Shooter(this);

        // Keys are the enum values cast to int. Registering every CameraMode member here is what
        // lets SetMode and GetMode round-trip any member.
        logicController.RegisterLogicMode((int)CameraMode.None, new CameraMode_None(this));
        logicController.RegisterLogicMode((int)CameraMode.Editor, new CameraMode_Editor(this));
        logicController.RegisterLogicMode((int)CameraMode.Normal, normalLogicMode);
        logicController.RegisterLogicMode((int)CameraMode.NormalZoom, normalZoomLogicMode);
        logicController.RegisterLogicMode((int)CameraMode.NormalZoomDolly, normalZoomDollyLogicMode);
        logicController.RegisterLogicMode((int)CameraMode.Split, splitLogicMode);
        logicController.RegisterLogicMode((int)CameraMode.NormalV2, normalV2LogicMode);
        logicController.RegisterLogicMode((int)CameraMode.NormalV2Dolly, normalV2DollyLogicMode);
        logicController.RegisterLogicMode((int)CameraMode.FollowRoute, followLogicMode);
        logicController.RegisterLogicMode((int)CameraMode.Proxy, proxyLogicMode);
        logicController.RegisterLogicMode((int)CameraMode.Shooter, shooterLogicMode);

        // Set the camera mode
        SetMode(CameraMode.Editor);
    }

    private void RegisterEventListeners()
    {
        // A single delegate variable is reused; each AddListener receives the lambda assigned just
        // before it.
        EventSet.EventDelegate callback;

        callback = (obj, args) => { OnLevelReady(); };
        EventManager.AddListener("OnLevelReady", callback);

        callback = (obj, args) => { OnLevelExit(); };
        EventManager.AddListener("OnLevelExit", callback);

        callback = (obj, args) => { OnFrontEndExit(); };
        EventManager.AddListener("OnFrontEndExit", callback);

        callback = (obj, args) => { OnBootResourcesLoaded(); };
        EventManager.AddListener("OnBootResourcesLoaded", callback);
    }

    //
    // Mode
    //

    public static CameraMode GetMode()
    {
        // Goes through the static Instance, so callers need no reference to the manager.
        return (CameraMode)Instance.logicController.GetLogicMode();
    }

    /// <summary>
    /// Passes on the controller's result for the switch.
    /// </summary>
    public static bool SetMode(CameraMode mode)
    {
        return Instance.logicController.SetLogicMode((int)mode);
    }

    // Reset the camera
    public static void ResetMode(CameraMode mode)
    {
        // If the requested mode is already active the controller restarts it; otherwise it
        // switches to it. In the switching case the controller's result is discarded.
        if (GetMode() == mode)
        {
            Instance.logicController.RestartLogicMode();
        }
        else
        {
            // Reset to the target mode
            Instance.logicController.SetLogicMode((int)mode);
        }
    }

    //
    // Callbacks
    //

    // Aspect ratio lerp value (standard aspects, 0-1)

    public float GetAspectLerp()
    {
        // Maps width/height to 0..1 between 9/16 and 3/4. For example, 1080x1920 gives 0.5625,
        // which maps to 0; 1200x1920 gives 0.625, which maps to (0.625 - 0.5625) / 0.1875 = 0.33;
        // 1536x2048 gives 0.75, which maps to 1. Landscape ratios are above 3/4 and clamp to 1.
        float s = 9.0f / 16.0f;     // Xbox1 (minimum)
        float t = 3.0f / 4.0f;      // iPad (maximum)

        float a = Screen.width / (float)Screen.height;
        a = a - s;
        a = a / (t - s);
        a = Mathf.Clamp(a, 0.0f, 1.0f);

        return a;
    }

    public bool GetCameraPositions(ShooterCamMode cameraMode, float interpValue, ref Vector3 LookFrom, ref Vector3 LookAt)
    {
        // Each mode owns two consecutive entries; VehicleAir (3) uses entries 6 and 7. If the
        // target array is too short, LookFrom has already been written before the method returns
        // false.
        int index = (int)cameraMode * 2;
        Vector3 offset = Vector3.zero;

        if (index + 1 < cameraOffsetPos_ShooterArray.Length)
            LookFrom = Vector3.Lerp(cameraOffsetPos_ShooterArray[index], cameraOffsetPos_ShooterArray[index + 1], interpValue);
        else
            return false;

        if (index + 1 < cameraOffsetTarget_ShooterArray.Length)
            LookAt = Vector3.Lerp(cameraOffsetTarget_ShooterArray[index], cameraOffsetTarget_ShooterArray[index + 1], interpValue);
        else
            return false;

        return true;
    }

    private void OnLevelReady()
    {
        BindLevelCameras();

        // Clearing both the current and the previous settings, plus any running blend, means
        // ActivateCameraSettingsBlend ignores requests until a pose is set in the new level, so
        // the first view never eases in from the last level's camera.
        cameraSettings.Reset();
        cameraSettingsPrevMode.initialised = false;
        cameraSettingsPrevMode.valid = false;
        cameraSettingsBlend = false;
    }

    private void OnLevelExit()
    {
        // Disable camera logic first
        logicController.SetLogicMode((int)CameraMode.Editor);

        // editorCamera is left bound, so GetMainCamera can still return it in Editor mode after
        // the level cameras are gone.
        ReleaseLevelCameras();
    }

    private void OnBootResourcesLoaded()
    {
        
    }

    private void OnFrontEndExit()
    {
    }

    //
    // LateUpdate
    //

    // Update is called once per frame
    void Update()
    {
        // Invalidate camera settings
        cameraSettings.valid = false;

        // The controller runs after the invalidation, so a mode that sets a pose during this
        // update keeps it valid through LateUpdate.
        logicController.UpdateController();
    }

    void LateUpdate()
    {
        // Execute main controller update
        logicController.LateUpdateController();

        // Apply camera settings to the camera
        if (cameraSettings.valid)
        {
            // GetMainCamera returns null for modes outside its switch, such as NormalZoom or
            // NormalV2, unless the map editor is enabled; then both apply calls return at once.
            // The shake is added after ApplyCameraSettings writes an absolute pose, so shake
            // offsets never build up from frame to frame. BlockingCellsUpdate runs even without a
            // valid pose and reads the last cameraSettings.pos. The final invalidation means a
            // pose set between here and the next Update is also discarded.
            Camera camera = GetMainCamera();
            ApplyCameraSettings(camera);

            // Screen shake effect
            ApplyCameraSettingsShake(camera);
        }

        // Update blocking cells
        BlockingCellsUpdate();

        // Invalidate camera settings
        cameraSettings.valid = false;
    }

    // Game camera persists through a mission - both levels and front-end
    // We find it again when entering or re-entering a level
    // We lose level cameras when exiting the level
    void BindLevelCameras()
    {
        levelCamera_sceneView = MonoSingleton<LevelComponents>.Instance.SceneCamera();
        levelCamera_squadView = MonoSingleton<LevelComponents>.Instance.SquadCamera();
        levelCamera_mainView = MonoSingleton<LevelComponents>.Instance.MainCamera();
        levelCamera_gameView = MonoSingleton<LevelComponents>.Instance.GameCamera();
    }

    void ReleaseLevelCameras()
    {
        levelCamera_sceneView = null;
        levelCamera_squadView = null;
        levelCamera_mainView = null;
        levelCamera_gameView = null;
    }

    public void InitialiseCommon()
    {
        // Clears the zoom state and gives UpdateZooming2 a new look-at handler;
        // zoomTargetRadiusVertical is left as it was.
        zooming = false;
        zoomBlend = 0.0f;
        zoomPauseTimer = 0.0f;
        zoomTargetPos = Vector3.zero;
        zoomTargetRadius = 0.0f;
        zoomFOV = 0.0f;

        zoomLookAtHandler = new LookAtHandler();
    }

    //
    // Utilities
    //

    public AIBrain GetLeadHeroBrain()
    {
        // Returns null when there is no active squad member or that member has no brain.
        EnemyBaseController hero = SquadController.Instance.GetActiveSquadMember();
        if (hero != null && hero.aiBrain != null)
        {
            return hero.aiBrain;
        }
        return null;
    }

    public void GetCrewCentroid(out Vector3 crewCentre, out int numInCrew)
    {
        // Averages the squad member positions; members at x = 0 and x = 4 give x = 2 with a count
        // of 2. An empty squad leaves a zero vector and a count of 0, so callers can check the
        // count before using the centre.
        crewCentre = Vector3.zero;
        numInCrew = 0;

        List<EnemyBaseController> squad = SquadController.Instance.GetSquad();
        for (int i = 0; i < squad.Count; i++)
        {
            crewCentre += squad[i].transform.position;
            numInCrew++;
        }
        if (numInCrew == 0)
            return;
        // Scaling by the reciprocal runs only after the zero-count return, so there is no divide
        // by zero.
        crewCentre *= 1.0f / numInCrew;
    }

    //
    // Attack zoom
    //

    // 2.0 update the target positions every frame
    public void UpdateZooming(AIBrain mainBrain)
    {
        // The route handler supplies the override state and the blended zoom targets, and the
        // building supplies the destruction state. With no brain, the route handler is null.
        RouteHandler routeHandler = (mainBrain != null) ? mainBrain.GetRouteHandler() : null;
        BuildingController building = GunSquadGameController.Instance.GetActiveBuilding(true);

        // Only zoom while facing
        bool zoomCriteriaA = false;
        // Defaults to 100 seconds, well outside the 0.5 second window below, so criterion B fails
        // whenever there is no brain or no squad-fire module.
        float squadFireTimer = 100.0f;
        if (mainBrain != null)
        {
            ALM_SquadFire squadFireALM = mainBrain.GetSquadFireALM();
            if (squadFireALM != null)
            {
                squadFireTimer = squadFireALM.timeSinceLastFire;

                ALM_SquadFire.SquadFireMode squadFireMode = squadFireALM.mode;
                // Only the Fire mode sets criterion A; Reload and Abort leave it false.
                switch (squadFireMode)
                {
                case ALM_SquadFire.SquadFireMode.Fire:
                    zoomCriteriaA = true;
                    break;

                case ALM_SquadFire.SquadFireMode.Reload:
                    break;

                case ALM_SquadFire.SquadFireMode.Abort:
                    break;
                }
            }
        }

        // We have fired recently
        bool zoomCriteriaB = squadFireTimer < 0.5f;

        // Override is active
        bool zoomCriteriaC = false;

        // Building is not destroying/destroyed
        bool zoomCriteriaD = true;
        // Without a route handler, criterion C stays false and no zoom can start, while criterion
        // D is tested only when a handler exists. A null building passes D.
        if (routeHandler != null)
        {
            zoomCriteriaC = routeHandler.LookAt2.OverrideThisFrame;
            zoomCriteriaD = (building != null && (building.Destroying || building.Destroyed)) ? false : true;
        }

        // All zoom criteria must be met
        bool zoomCriteria = zoomCriteriaA && zoomCriteriaB && zoomCriteriaC && zoomCriteriaD;

        // Do not zoom if we are interacting with UI
        if (HUD_3DPressHandling.mouseOverButton())
        {
            zoomCriteria = false;
        }

        // Zoom state logic
        if (zoomCriteria)
        {
            // While the criteria hold, the pause timer is refilled to zoomPauseMaxTime. After they
            // fail, zooming continues until the timer runs out; at the default 0.5 seconds and 60
            // fps that is about 30 frames. The click position is captured here for
            // CorrectScreenSpaceLookAt.
            zooming = true;

            if (Input.GetMouseButtonDown(0))
            {
                vMousePos = Input.mousePosition;
            }

            zoomPauseTimer = zoomPauseMaxTime;
        }
        else if (zoomPauseTimer > 0.0f)
        {
            zooming = true;
            zoomPauseTimer -= Time.deltaTime;
        }
        else
        {
            zooming = false;
        }

        // Zoom blend logic
        if (zooming)
        {
            // zoomBlend climbs while zooming and falls otherwise. Targets are refreshed only while
            // zooming and with a route handler, so zooming out keeps the last target and radius.
            zoomBlend += zoomBlendRate * Time.deltaTime;

            // Use blended position and radius as zoom target
            if (routeHandler != null)
            {
                routeHandler.LookAt2.BlendTargets(out zoomTargetPos);
                routeHandler.LookAt2.BlendRadii(out zoomTargetRadius, out zoomTargetRadiusVertical);
            }
        }
        else
        {
            zoomBlend -= zoomBlendRate * Time.deltaTime;
        }
        // The clamp keeps zoomBlend within 0..1 however long zooming lasts; at rate 3 it saturates
        // after about 0.33 seconds either way.
        zoomBlend = ZALVATIA.Math.Limit(zoomBlend, 0.0f, 1.0f);
    }

    public void UpdateZooming2(AIBrain mainBrain, Vector3 normalTargetPos)
    {
        // Unlike UpdateZooming, no fire state is checked here: the only criterion is a live
        // building, and a null building blocks the override.
        BuildingController building = GunSquadGameController.Instance.GetActiveBuilding(true);

        // Building is not destroying/destroyed
        bool zoomCriteriaA = (building != null && !building.Destroying && !building.Destroyed);

        // All zoom criteria must be met
        bool zoomCriteria = zoomCriteriaA;

        // Do not zoom if we are interacting with UI
        if (HUD_3DPressHandling.mouseOverButton())
        {
            zoomCriteria = false;
        }

        // Zoom lookat handler
        {
            // Set lookat target
            zoomLookAtHandler.LookAtTargetPos = normalTargetPos;

            // Building info
            Vector3 buildingOriginPos = Vector3.zero;
            float buildingRadius = 0.0f;
            int buildingPriority = 0;
            if (building != null)
                building.GetLookAtTargetInfo(ref buildingOriginPos, ref buildingRadius, ref buildingPriority);

            // Enemy bounds info
            Vector3 enemyOriginPos = Vector3.zero;
            float enemyRadiusH = 0.0f;
            float enemyRadiusV = 0.0f;
            int enemyPriority = 0;
            EnemyTargetGroup enemyTargetGroup = EnemyTargetManager.Instance.GetEnemyTargetGroup(EnemyTargetManager.Loyalty.Defender);
            // A non-zero groupTargetID means the defender group has a target, and the ID itself
            // becomes the enemy priority.
            if (enemyTargetGroup.groupTargetID != 0)
            {
                enemyOriginPos = enemyTargetGroup.groupTargetPos;
                enemyRadiusH = enemyTargetGroup.groupTargetRadius;
                enemyRadiusV = enemyTargetGroup.groupTargetRadiusVertical;
                enemyPriority = enemyTargetGroup.groupTargetID;
            }
            Bounds bestBounds;
            int bestBoundsPriority;
            float bestBoundsBlend;
            // When best bounds exist, the enemy target moves toward the bounds centre and
            // half-extents by bestBoundsBlend, or takes them whole if there is no group target.
            // For example, a blend of 0.25, a group radius of 4 and a bounds extent of 8 give 5.
            // The bounds priority then replaces the group's.
            if (enemyTargetGroup.GetBestEnemyBounds(out bestBounds, out bestBoundsPriority, out bestBoundsBlend))
            {
                Vector3 boundsCentroid = bestBounds.center;
                float boundsSizeH = Mathf.Abs(bestBounds.extents.x);
                float boundsSizeV = Mathf.Abs(bestBounds.extents.y);
                if (enemyTargetGroup.groupTargetID != 0)
                {
                    enemyOriginPos = Vector3.Lerp(enemyOriginPos, boundsCentroid, bestBoundsBlend);
                    enemyRadiusH = Mathf.Lerp(enemyRadiusH, boundsSizeH, bestBoundsBlend);
                    enemyRadiusV = Mathf.Lerp(enemyRadiusV, boundsSizeV, bestBoundsBlend);
                }
                else
                {
                    enemyOriginPos = boundsCentroid;
                    enemyRadiusH = boundsSizeH;
                    enemyRadiusV = boundsSizeV;
                }
                enemyPriority = bestBoundsPriority;
            }

            // Wall specialisations
            if (building != null && building.BuildingSubType() == BuildingCardDefinition.buildingSubTypeWall)
            {
                // For a wall, when both an enemy and a building target exist, the two are merged
                // into one box. Both targets take its centre and the length of its extents vector
                // as radius, for example about 5.2 for extents (3,3,3), so either override branch
                // below frames the enemies and the wall together.
                if (enemyPriority != 0 && buildingPriority != 0)
                {
                    Bounds bounds1 = new Bounds(enemyOriginPos, new Vector3(enemyRadiusH, enemyRadiusH, enemyRadiusH));
                    Bounds bounds2 = new Bounds(buildingOriginPos, new Vector3(buildingRadius, buildingRadius, buildingRadius));
                    bounds1.Encapsulate(bounds2);

                    // The two priorities are combined with a bitwise OR.
                    int priority = enemyPriority | buildingPriority;

                    enemyOriginPos = bounds1.center;
                    enemyRadiusH = bounds1.extents.magnitude;
                    enemyRadiusV = enemyRadiusH;
                    enemyPriority = priority;

                    buildingOriginPos = bounds1.center;
                    buildingRadius = bounds1.extents.magnitude;
                    buildingPriority = priority;
                }
            }

            // Update zoom handler overrides
            if (zoomCriteria)
            {
                // The enemy target wins whenever it has a priority; the building is used only when
                // no enemy target is set. With zoomCriteria false, no override is supplied this
                // frame.
                if (enemyPriority != 0)
                {
                    // Prioritise enemy
                    zoomLookAtHandler.UpdateOverride(enemyOriginPos, enemyRadiusH, enemyRadiusV, enemyPriority);
                }
                else if (buildingPriority != 0)
                {
                    // Secondary
                    zoomLookAtHandler.UpdateOverride(buildingOriginPos, buildingRadius, buildingRadius, buildingPriority);
                }
            }

            // Update zoom handler
            zoomLookAtHandler.Update();

            // Disable zoom handler
            zoomLookAtHandler.Disable();
        }

        // Zoom state logic
        {
            // zooming is forced true and zoomBlend is read from the handler's fade, so in this
            // path the FOV blend follows the handler instead of zoomBlendRate.
            zooming = true;
            zoomBlend = zoomLookAtHandler.LookAt.Fade;
        }

        // Blend to zoom handler position/fade/radius
        if (zoomLookAtHandler != null)
        {
            zoomLookAtHandler.BlendTargets(out zoomTargetPos);
            zoomLookAtHandler.BlendRadii(out zoomTargetRadius, out zoomTargetRadiusVertical);
        }
    }

    public bool IsZoomingIn()
    {
        // IsZoomingIn is true below 0.99 and IsFullyZoomedIn above it, so a blend of exactly 0.99
        // satisfies neither.
        if (zooming)
        {
            return (zoomBlend < 0.99f);
        }

        return false;
    }

    public bool IsFullyZoomedIn()
    {
        if (zooming)
        {
            return (zoomBlend > 0.99f);
        }

        return false;
    }

    // Correct the camera's rotation to the aim position inside the 3D viewport during zoom
    private void CorrectScreenSpaceLookAt(Camera cam)
    {
        // The only caller is UpdateCameraTransformMaintainFOVTest; this runs after that method
        // sets the rotation and replaces it.
        if (cam == null)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            vMousePos = Input.mousePosition;
        }

        if (IsZoomingIn())
        {
            Vector3 lookPos = vMousePos;
            // Mirrors the click through the screen centre. On 1920x1080, a click at (1500, 700)
            // becomes (420, 380), and the camera turns to face the ray through that point. Before
            // any click, vMousePos is zero and mirrors to the (width, height) corner. The halves
            // use integer division.
            lookPos.x = Screen.width / 2 + (Screen.width / 2 - lookPos.x);
            lookPos.y = Screen.height / 2 + (Screen.height / 2 - lookPos.y);

            Ray lookRay = cam.ScreenPointToRay(lookPos);
            Quaternion lookRot = Quaternion.LookRotation(lookRay.direction, Vector3.up);
            cam.transform.rotation = lookRot;
        }
    }

    //
    // Camera settings
    //

    public void ApplyCameraOffset(ref Vector3 pos, ref Vector3 target, Vector3 posOffset, Vector3 targetOffset)
    {
        // Builds a frame from the view direction with its height removed: forward is target minus
        // pos with y dropped, and right is up cross forward. For forward (0,0,1) that gives right
        // (1,0,0). If target is straight above or below pos, forward normalises to zero and only
        // the y offsets have any effect.
        Vector3 vUp = Vector3.up;
        Vector3 vForward = target - pos;
        vForward.y = 0.0f;
        vForward.Normalize();
        Vector3 vRight = Vector3.Cross(vUp, vForward);
        vRight.Normalize();

        // Both points use the frame computed before either is moved. For example, pos (0,0,0),
        // target (0,0,10) and posOffset (0,25,-13.5) give pos (0,25,-13.5).
        pos = pos + posOffset.x * vRight + posOffset.y * vUp + posOffset.z * vForward;
        target = target + targetOffset.x * vRight + targetOffset.y * vUp + targetOffset.z * vForward;
    }

    public void UpdateCameraSettings(Vector3 cameraPos, Vector3 cameraTarget, float normalFOV, bool canZoom, bool limitFOV, Vector3 posOffset, Vector3 targetOffset)
    {
        // Writes into the manager's own cameraSettings, so LateUpdate will apply the result this
        // frame.
        UpdateCameraSettings(cameraPos, cameraTarget, normalFOV, canZoom, limitFOV, posOffset, targetOffset, ref cameraSettings);
    }

    /// <summary>
    /// Shared by the public overload and GetBuildingCameraSettings; the settings target is passed
    /// by reference so a caller can fill its own copy. Zoom state is still read, and zoomFOV is
    /// still written, whichever copy is filled.
    /// </summary>
    void UpdateCameraSettings(Vector3 cameraPos, Vector3 cameraTarget, float normalFOV, bool canZoom, bool limitFOV, Vector3 posOffset, Vector3 targetOffset, ref CameraSettings settings)
    {
        ApplyCameraOffset(ref cameraPos, ref cameraTarget, posOffset, targetOffset);

        // The FOV starts from normalFOV and, with canZoom, is lerped toward zoomFOV by zoomBlend;
        // normal 32, zoom 70 and a blend of 0.5 give 51.
        float fov = normalFOV;
        if (canZoom)
        {
            // Zoom FOV
            if (zooming)
            {
                // The larger of the two radii is framed, measured from the offset camera position,
                // so the zoom covers the taller or wider dimension of the target.
                float radius = Mathf.Max(zoomTargetRadius, zoomTargetRadiusVertical);
                zoomFOV = EnemyTargetGroup.GetRequiredZoomFOV(cameraPos, zoomTargetPos, radius);
                zoomFOV = Mathf.Max(zoomFOV, zoomFOVMin);
            }

            // Blend FOV on zoom
            fov = Mathf.Lerp(normalFOV, zoomFOV, zoomBlend);
        }
        else
        {
            fov = normalFOV;
        }

        // The clamp is applied after the zoom blend, so it bounds the final blended value.
        if (limitFOV)
        {
            fov = ZALVATIA.Math.Limit(fov, fovMin, fovMax);
        }

        // Set derives the rotation from the offset position toward the offset target.
        settings.Set(cameraPos, cameraTarget, fov);
    }

    //
    // Camera transforms
    //

    // Apply look transform, FOV control and clip plane contol for narrow near clipping
    public void UpdateCameraTransform(Camera camera, Vector3 pos, Vector3 target, float normalFOV, bool canZoom, bool limitFOV, Vector3 posOffset, Vector3 targetOffset)
    {
        // Repeats the offset and FOV steps of UpdateCameraSettings inline, then both stores the
        // pose and applies it at once. Each ApplyCameraSettings call also advances an active mode
        // blend, so calling this before LateUpdate's own apply advances the blend twice in one
        // frame.
        if (camera == null)
            return;

        // Transform offsets calculations
        Vector3 vUp = Vector3.up;
        Vector3 vForward = target - pos;
        vForward.y = 0.0f;
        vForward.Normalize();
        Vector3 vRight = Vector3.Cross(vUp, vForward);
        vRight.Normalize();

        // Final transformed position and target
        Vector3 cameraPos = pos + posOffset.x * vRight + posOffset.y * vUp + posOffset.z * vForward;
        Vector3 cameraTar = target + targetOffset.x * vRight + targetOffset.y * vUp + targetOffset.z * vForward;

        // Final FOV calculations
        float fov = normalFOV;
        if (canZoom)
        {
            // Zoom FOV
            if (zooming)
            {
                float radius = Mathf.Max(zoomTargetRadius, zoomTargetRadiusVertical);
                zoomFOV = EnemyTargetGroup.GetRequiredZoomFOV(cameraPos, zoomTargetPos, radius);
                zoomFOV = Mathf.Max(zoomFOV, zoomFOVMin);
            }

            // Blend FOV on zoom
            fov = Mathf.Lerp(normalFOV, zoomFOV, zoomBlend);
        }
        else
        {
            fov = normalFOV;
        }

        if (limitFOV)
        {
            fov = ZALVATIA.Math.Limit(fov, fovMin, fovMax);
        }

        // Update camera transform
        SetCameraSettings(cameraPos, cameraTar, fov);
        // Applies to the given camera immediately; LateUpdate will also apply the stored pose to
        // GetMainCamera if the pose is still valid then.
        ApplyCameraSettings(camera);
    }

    /// <summary>
    /// Writes the camera directly, bypassing cameraSettings and the mode blend. Only
    /// zoomTargetRadius is framed here, not the larger of the two radii.
    /// </summary>
    public void UpdateCameraTransformMaintainFOVTest(Camera camera, Vector3 pos, Vector3 target, float normalFOV, float targetFOV, bool canZoom, bool limitFOV)
    {
        if (camera == null)
            return;

        // Expand from the target transform
        Vector3 vUp = Vector3.up;
        Vector3 vForward = target - pos;
        vForward.y = 0.0f;
        vForward.Normalize();
        Vector3 vRight = Vector3.Cross(vUp, vForward);
        vRight.Normalize();

        // Correct FOV for the test offset 
        Vector3 off = testCameraOffset;
        Vector3 corrPos = pos + off.x * vRight + off.y * vUp + off.z * vForward;

        // Final FOV calculations
        float fov = normalFOV;
        if (canZoom)
        {
            // Zoom FOV
            if (zooming)
            {
                zoomFOV = EnemyTargetGroup.GetRequiredZoomFOV(corrPos, zoomTargetPos, zoomTargetRadius);
                zoomFOV = Mathf.Max(zoomFOV, zoomFOVMin);
            }

            // Blend FOV on zoom
            fov = Mathf.Lerp(normalFOV, zoomFOV, zoomBlend);
        }
        else
        {
            // Without canZoom the output FOV is targetFOV, not normalFOV, and the distance is then
            // rescaled between the two.
            fov = targetFOV;
        }
        if (limitFOV)
        {
            fov = ZALVATIA.Math.Limit(fov, fovMin, fovMax);
        }

        // Correct position along the ideal FOV
        // tan(fov / 2) = sy / 2f
        // sy = 2f tan(fov / 2)
        float inFOV = normalFOV * Mathf.Deg2Rad;
        // Keeps the visible height at the look point constant: z' = z * tan(normal/2) /
        // tan(fov/2). For example, z = -5.55, normal 60 and fov 30 give -5.55 * 0.577 / 0.268,
        // about -11.96, so a narrower FOV pulls the camera farther back. The sign of z is kept.
        float outFOV = fov * Mathf.Deg2Rad;
        float distance = off.z;
        float scale = (distance * Mathf.Tan(inFOV * 0.5f)) / Mathf.Tan(outFOV * 0.5f);
        off.z = scale;

        // Correct position
        corrPos = pos + off.x * vRight + off.y * vUp + off.z * vForward;

        Vector3 dir = (target - corrPos).normalized;
        Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);

        // The rotation looks at the raw target from the corrected position; no target offset is
        // applied in this path.
        camera.transform.position = corrPos;
        camera.transform.rotation = rot;
        camera.fieldOfView = fov;
        
        // The fixed near plane matches ApplyCameraSettings; CorrectScreenSpaceLookAt can then
        // replace the rotation while zooming in.
        camera.nearClipPlane = 0.2f;
        CorrectScreenSpaceLookAt(camera);
    }

    /// <summary>
    /// The map editor takes precedence over every mode: it lazily binds editorCamera and returns
    /// it. Otherwise the active mode picks the camera.
    /// </summary>
    public static Camera GetMainCamera()
    {
        // Editor mode?
        if (MonoSingletonAuto<MapEditorManager>.ValidInstance() && MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled())
        {
            MonoSingletonAuto<CameraManager>.Instance.UpdateEditorCamera();
            return MonoSingletonAuto<CameraManager>.Instance.editorCamera;
        }

        // Mode mode?
        switch (GetMode())
        {
            case CameraMode.Split:
                return Instance.splitLogicMode.cameraViewTop;
            case CameraMode.Normal:
            case CameraMode.FollowRoute:
            case CameraMode.Shooter:
                return Instance.levelCamera_gameView;
            case CameraMode.Proxy:
                return Instance.levelCamera_gameView;
            case CameraMode.Editor:
                return Instance.editorCamera;
        }

        // NormalZoom, NormalZoomDolly, NormalV2, NormalV2Dolly and None reach this point, as does
        // any mode whose camera is not bound.
        return null;
    }

    public static Camera GetSquadCamera()
    {
        // Same mapping as GetMainCamera, except that Split returns the bottom view and the map
        // editor is not checked.
        switch (GetMode())
        {
            case CameraMode.Split:
                return Instance.splitLogicMode.cameraViewBottom;
            case CameraMode.Normal:
            case CameraMode.FollowRoute:
            case CameraMode.Shooter:
                return Instance.levelCamera_gameView;
            case CameraMode.Proxy:
                return Instance.levelCamera_gameView;
            case CameraMode.Editor:
                return Instance.editorCamera;
        }

        return null;
    }

    public static Camera GetSceneCamera()
    {
        // Same mapping as GetMainCamera, but without the map editor check.
        switch (GetMode())
        {
            case CameraMode.Split:
                return Instance.splitLogicMode.cameraViewTop;
            case CameraMode.Normal:
            case CameraMode.FollowRoute:
            case CameraMode.Shooter:
                return Instance.levelCamera_gameView;
            case CameraMode.Proxy:
                return Instance.levelCamera_gameView;
            case CameraMode.Editor:
                return Instance.editorCamera;
        }

        return null;
    }

    //
    // Aspect ratio compensation
    //

    static float AspectCorrectVtoH(float verticalFOV)
    {
        // Reads Camera.main's aspect; the two-argument overload takes the aspect explicitly
        // instead.
        float vrad = Mathf.Deg2Rad * verticalFOV;
        float aspect = Camera.main.aspect;
        // Converts vertical to horizontal FOV with h = 2 * atan(tan(v/2) * aspect). For v = 60 and
        // aspect 16/9: 0.577 * 1.778 = 1.026, atan gives 45.7 degrees, so h is about 91.5.
        float hrad = 2.0f * Mathf.Atan(Mathf.Tan(vrad / 2.0f) * aspect);
        return Mathf.Rad2Deg * hrad;
    }

    static float AspectCorrectVtoH(float verticalFOV, float aspect)
    {
        float vrad = Mathf.Deg2Rad * verticalFOV;
        float hrad = 2.0f * Mathf.Atan(Mathf.Tan(vrad / 2.0f) * aspect);
        return Mathf.Rad2Deg * hrad;
    }

    public float CalculateAspectCorrectedVFOV(float vfov, float Aspect)
    {
        // Scales vfov by the horizontal FOV at 9/16 divided by the horizontal FOV at the given
        // aspect, so an aspect of 9/16 returns vfov unchanged and wider aspects get a smaller
        // vertical FOV. For vfov 32: the horizontal FOV is about 18.3 at 9/16 and about 24.3 at
        // 3/4, which gives 32 * 0.755, about 24.2.
        float normalAspect = 9.0f / 16.0f;

        // Convert from vertical to horizontal field of view, so we can do something with it - bearing in mind we are using vertical as the baseline
        float propOftabletView = AspectCorrectVtoH(vfov, normalAspect);
        // Calculate the horizontal fov for a given aspect ratio and decide its proportion against the tablet aspect
        float propOfWidescreenView = AspectCorrectVtoH(vfov, Aspect);
        // Decide what proportion the horizontal fov is of the tablet aspect horizontal fov
        float angleProp = propOftabletView / propOfWidescreenView;

        // Use that propotion to scale the vertical view

        return vfov * angleProp;
    }

    public float CalculateAspectCorrectedAngleAdjust(float aspect)
    {
        // Maps the aspect onto 0..1 between 9/16 and 2/3 and scales by cameraAAAMult; an aspect of
        // 0.6146 gives (0.6146 - 0.5625) / 0.1042 = 0.5.
        float normalAspect = 9.0f / 16.0f;
        float maxAspect = 2.0f / 3.0f;

        // Calculate and clamp aspect adjustment lerp
        float lerp = (aspect - normalAspect);
        lerp = lerp / (maxAspect - normalAspect);
        lerp = Mathf.Clamp(lerp, 0.0f, 1.0f);

        float angleAdjust = lerp * cameraAAAMult;

        return angleAdjust;
    }

    //
    // Shake effects
    //

    public static void TakeHit(HitInfo hitInfo)
    {
        // Shake
        if (hitInfo.damageType == HitInfo.DamageType.Explosion)
        {
            // Going by SetShake's argument order, explosions shake for 1.5 with magnitude 2 and
            // every other damage type for 1 with magnitude 1.
            Instance.hitShake.ActivateShake(1.5f, 2.0f);
        }
        else
        {
            Instance.hitShake.ActivateShake(1.0f, 1.0f);
        }

        // Calculate the angle of the hit direction based only on the x and z axes
        
        // Begin by assuming that the hit approached directly from the front
        Vector3 hitDir = Instance.gameObject.transform.forward;

        // If this is not the case reorient
        if (hitInfo.attackingObject)
        {
            // Unity's bool conversion is false for a null or destroyed attacker, and the manager's
            // own forward is kept then. The angle is atan2(-x, z) + PI/2: forward (0,0,1) gives
            // PI/2, and forward (1,0,0) gives 0. The attacker's facing is used, not the direction
            // from attacker to camera.
            hitDir = hitInfo.attackingObject.transform.forward;
        }

        // Use arctan to calucllate the appropriate angle value (flipping x to transition from sinous to cosinous)
        Instance.hitShake.shakeAngle = Mathf.Atan2(-hitDir.x, hitDir.z) + (Mathf.PI / 2);
    }

    public static void TakeExplosion(float duration, float magnitude)
    {
        // Forwards to SetShake, so explosions set up this way always use a shake angle of 0.
        SetShake(duration, magnitude);
    }

    public static void SetShake(float duration, float magnitude)
    {
        // Shake
        Instance.hitShake.ActivateShake(duration, magnitude);
        // Resets any direction left over from TakeHit.
        Instance.hitShake.shakeAngle = 0.0f;
    }

    public static void Recoil(Weapon weapon = 0)
    {
        // Recoil lasts recoilSubTime. Its strength is recoilAmount plus the weapon's entry, capped
        // at recoilAmountMax; the default argument 0 is SMG.
        Instance.recoilShake.ActivateShake(Instance.recoilSubTime, Mathf.Min(Instance.recoilAmount + Instance.recoilAmountAdd[(int)weapon],Instance.recoilAmountMax));
    }

    /// <summary>
    /// Returns both shakes to a 1/1 reset state and zeroes the accumulated recoil and its timer.
    /// </summary>
    public void ResetShake()
    {
        // Hit shake
        hitShake.ResetShake(1.0f, 1.0f);

        // Recoil shake
        recoilShake.ResetShake(1.0f, 1.0f);

        // Reset recoil amount
        recoilAmount = 0.0f;
        recoilSubTimer = 0.0f;
    }

    /// <summary>
    /// Returns early for a null camera, leaving vShake as it was.
    /// </summary>
    public void UpdateShake(Camera camera)
    {
        if (camera == null)
            return;

        // Fov influences shake
        float minFov = 15.0f;
        float midFov = 60.0f;
        float maxFov = 75.0f;
        // The FOV is clamped to 15..75 and mapped piecewise: 60 gives midShakeFOVScalar and 75
        // gives maxShakeFOVScalar. Below 60 it lerps from the minimum; for example, FOV 32 gives
        // lambda (32 - 15) / 45 = 0.378 and a multiplier of 0.75 + 0.25 * 0.378, about 0.84.
        float limitedFov = ZALVATIA.Math.Limit(camera.fieldOfView, minFov, maxFov);
        float shakeMult = 1.0f;

        if (limitedFov >= midFov)
        {
            float lambda = Mathf.InverseLerp(midFov, maxFov, limitedFov);
            shakeMult = Mathf.Lerp(midShakeFOVScalar, maxShakeFOVScalar, lambda);
        }
        else
        {
            float lambda = Mathf.InverseLerp(minFov, midFov, limitedFov);
            shakeMult = Mathf.Lerp(minShakeFOVScalar, midShakeFOVScalar, lambda);
        }

        // vShake is rebuilt from zero each call, so it holds only this frame's shake.
        hitShake.vShake = Vector3.zero;

        if (hitShake.UpdateShake())
        {
            // Only the x and y of the shake offset are used, along the camera's current right and
            // up axes, which ApplyCameraSettings has just set; z is ignored.
            Vector3 hitOffset = hitShake.shakeOffset * shakeMult * shakeRotToPosScalar;
            hitShake.vShake += hitOffset.x * camera.transform.right;
            hitShake.vShake += hitOffset.y * camera.transform.up;
        }

        if (recoilShake.UpdateShake())
        {
            Vector3 recoilOffset = recoilShake.shakeOffset * shakeMult * shakeRotToPosScalar;
            // Recoil is added into the same hitShake.vShake, so one vector carries both effects to
            // ApplyShakeToCamera.
            hitShake.vShake += recoilOffset.x * camera.transform.right;
            hitShake.vShake += recoilOffset.y * camera.transform.up;
        }
    }

    void ApplyShakeToCamera(Camera camera)
    {
        // Has no null check; ApplyCameraSettingsShake reaches it only after its own check on the
        // camera.
        camera.transform.position += hitShake.vShake;
    }

    //
    // Blocking cells (hide when blocking attack cameras)
    //

    public void BlockingCellsSetActive(bool active)
    {
        // Detection must be re-armed with true every frame, because BlockingCellsUpdate clears
        // this flag after each pass.
        blockingCellsActive = active;

        // With false, BlockingCellsUpdateExisting(true) runs in this same call: every cell's blend
        // goes to 0, heights return to their originals, materials and renderer states are restored
        // and every entry is removed. The caches are cleared so the next attack rebuilds them.
        if (!active)
        {
            // Blend out and remove all blocking cells
            BlockingCellsUpdateExisting(true);

            // Cached building - reset here so that we renew the cache per attack info
            cachedBuilding = null;
            cachedBuildingLocations = null;
            cachedMultiHexBuildingLocations = null;
        }
    }

    public void BlockingCellsUpdate()
    {
        // A single frame without a true call is enough to tear down every cell through
        // BlockingCellsSetActive(false).
        if (!blockingCellsActive)
        {
            if (blockingCells != null && blockingCells.Count > 0)
            {
                BlockingCellsSetActive(false);
            }

            return;
        }

        // Calculate new blocking cells
        BlockingCellsMarkUnused();
        // Cells found again this frame are re-marked active by BlockingCellAdd after the
        // mark-unused pass; cells not found stay inactive and begin fading back in.
        BlockingCellsDetectAndAdd();

        // Update existing blocking cells
        BlockingCellsUpdateExisting();

        // Switch off the toggle each frame
        blockingCellsActive = false;
    }

    public void BlockingCellsMarkUnused()
    {
        if (blockingCells == null)
            return;

        // Only clears the active flags; nothing is removed until BlockingCellsUpdateExisting.
        for (int i = 0; i < blockingCells.Count; i++)
        {
            blockingCells[i].active = false;
        }
    }

    /// <summary>
    /// Finds the cells between the attack camera and the attacked cell, plus route decorations
    /// during section transitions, and registers each through BlockingCellAdd. Any missing
    /// building, grid, section, attack, cell or camera offset ends the pass without adding
    /// anything.
    /// </summary>
    public void BlockingCellsDetectAndAdd()
    {
        // Current building and locations
        BuildingController building;
        List<GridLocation> buildingLocations;
        // Uses the cached building and its locations, re-fetched only when the section building
        // changes.
        GetActiveBuilding(out building, out buildingLocations);
        if (building == null || buildingLocations == null)
            return;

        // Grid information
        Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
        if (grid == null)
            return;
        // Positions are taken relative to the world position of cell (0,0), and z is negated
        // before each Hex.PointToHex call in this method.
        Vector3 gridPosition = grid.transform.position + grid.CalculateCellPos(new GridLocation(0, 0));
        float cellRadius = grid.info.radius;

        // Current section and attack
        RouteSection section;
        RouteSectionAttack attack;
        MonoSingletonAuto<GunSquadGameController>.Instance.GetCurrentRouteSectionAndAttack(out section, out attack);
        if (section == null || attack == null)
            return;

        // Projected on grid direction of travel
        Vector3 target = attack.positioner.pos;
        Vector3 travel = target - gridPosition;
        // The attacked cell is the one under the attack positioner's position. Its transform later
        // serves as the building position and as the base cell every blocking cell is lowered to.
        Hex targetHex = Hex.PointToHex(new Vector2(travel.x, -travel.z), cellRadius);
        GridLocation targetGridLocation = targetHex.ToGridLocation();
        GridCell targetGridCell = grid.Cell(targetGridLocation);
        if (targetGridCell == null)
            return;

        // Current attack camera settings - position and look target
        ShooterCamMode currentCameraMode = building.GetCameraViewType();
        Vector3 sourcePos = attack.positioner.pos;
        Vector3 targetPos = attack.positioner.target;
        Vector3 cameraLookFrom = Vector3.zero;
        Vector3 cameraLookAt = Vector3.zero;
        float aspect = GetAspectLerp();
        if (!GetCameraPositions(currentCameraMode, aspect, ref cameraLookFrom, ref cameraLookAt))
            return;

        // Building attack area
        ApplyCameraOffset(ref sourcePos, ref targetPos, cameraLookFrom, cameraLookAt);
        // cameraTravel runs from the attacked cell to the camera and sets the direction for both
        // passes below.
        Vector3 buildingPosition = targetGridCell.transform.position;
        Vector3 cameraPositon = sourcePos;
        Vector3 cameraTravel = cameraPositon - buildingPosition;

        // Routing turning points pass
        {
            List<GridLocation> cameraLocations = new List<GridLocation>();
            Vector3 cameraTravelNoY = cameraTravel;
            cameraTravelNoY.y = 0.0f;
            cameraTravelNoY.Normalize();
            // 2r * cos(30 degrees) = r * sqrt(3), the centre-to-centre spacing of adjacent hexes
            // with circumradius r; for r = 1 that is about 1.732, so each probe lands on a
            // neighbouring cell.
            float dist = 2.0f * cellRadius * Mathf.Cos(Mathf.Deg2Rad * 30.0f);  // 30 (degress)" = angle between normalized vector of Vector3(radius | 0 | 0) and Vector3.right
            int viewAngle = 60; // 60 degrees to either size of the adjusted direction vector
            // Three probes at -60, 0 and +60 degrees, one hex step from the attacked cell toward
            // the flattened camera direction, pick the up to three neighbours that face the
            // camera. Cells belonging to the building itself are skipped.
            for (int i = -viewAngle; i <= viewAngle; i += viewAngle)
            {
                Quaternion offset = Quaternion.AngleAxis(i, Vector3.up);
                cameraPositon = buildingPosition + offset * cameraTravelNoY * dist;
                Vector3 cameraTravelGridSpace = cameraPositon - gridPosition;
                Hex cameraHex = Hex.PointToHex(new Vector2(cameraTravelGridSpace.x, -cameraTravelGridSpace.z), cellRadius);
                GridLocation cameraGridLocation = cameraHex.ToGridLocation();
                if (!buildingLocations.Contains(cameraGridLocation))
                {
                    cameraLocations.AddUnique(cameraGridLocation);
                }
            }
            // The second sweep uses the full, unflattened camera vector at -15, 0 and +15 degrees;
            // only its x and z reach the hex conversion.
            Vector3 cameraTravelNormNoQ = cameraTravel.normalized;
            float cameraTravelMagnitude = cameraTravel.magnitude;
            viewAngle = 15; // 15 degrees to either size of the adjusted direction vector
            for (int i = -viewAngle; i <= viewAngle; i += viewAngle)
            {
                Quaternion offset = Quaternion.AngleAxis(i, Vector3.up);
                cameraPositon = buildingPosition + offset * cameraTravelNormNoQ * cameraTravelMagnitude;
                Vector3 buildingTravelGridSpace = buildingPosition - gridPosition;
                Vector3 cameraTravelGridSpace = cameraPositon - gridPosition;
                Hex buildingHex = Hex.PointToHex(new Vector2(buildingTravelGridSpace.x, -buildingTravelGridSpace.z), cellRadius);
                Hex cameraHex = Hex.PointToHex(new Vector2(cameraTravelGridSpace.x, -cameraTravelGridSpace.z), cellRadius);
                // Every hex on the line from the attacked cell to each swept camera point is
                // collected, except the building's own cells.
                List<Hex> hexes = Hex.Line(buildingHex, cameraHex);
                for (int hi = 0; hi < hexes.Count; hi++)
                {
                    GridLocation cameraGridLocation = hexes[hi].ToGridLocation();
                    if (!buildingLocations.Contains(cameraGridLocation))
                    {
                        cameraLocations.AddUnique(cameraGridLocation);
                    }
                }
            }
            // Expands the set to whole multi-hex buildings, so a large building that is only
            // partly in the line of sight is hidden as one piece.
            CheckForMultiHexBuildingBlockingCells(cameraLocations, buildingLocations);
            for (int i = 0; i < cameraLocations.Count; i++)
            {
                GridCell cameraCell = grid.Cell(cameraLocations[i]);
                if (cameraCell != null)
                {
                    // Cells outside the grid are skipped; each remaining one is tagged OnAttack
                    // and lowered toward the attacked cell.
                    BlockingCellAdd(cameraCell, targetGridCell, BlockingCell.BlockingType.OnAttack);
                }
            }
        }
        
        // Travel along the route pass
        {
            // This pass collects only decoration cells on the route, tagged OnRoute so they fade
            // by distance from the camera instead.
            List<GridLocation> cameraLocations = new List<GridLocation>();

            // Decoration positions only
            CheckForDecorationBlockingCells(cameraLocations, buildingLocations);
            for (int i = 0; i < cameraLocations.Count; i++)
            {
                GridCell cameraCell = grid.Cell(cameraLocations[i]);
                if (cameraCell != null)
                {
                    BlockingCellAdd(cameraCell, targetGridCell, BlockingCell.BlockingType.OnRoute);
                }
            }
        }
    }

    public void CheckForMultiHexBuildingBlockingCells(List<GridLocation> gls, List<GridLocation> exclude)
    {
        List<List<GridLocation>> multiHexBuildings = GetMultiHexBuildingLocations();
        if (multiHexBuildings == null)
            return;

        // Each building's footprint is added whole when any of its hexes is already in gls, minus
        // the excluded cells. gls grows as it goes, so one building's added cells can pull in a
        // building checked later in the loop.
        for (int mhi = 0; mhi < multiHexBuildings.Count; mhi++)
        {
            List<GridLocation> multiHexBuildingLocations = multiHexBuildings[mhi];

            // Does the multi-hex building have a hex that alligns with each blocking location test cell?
            bool add = false;
            for (int m = 0; m < multiHexBuildingLocations.Count; m++)
            {
                if (gls.Contains(multiHexBuildingLocations[m]))
                {
                    add = true;
                    break;
                }
            }

            // Add to the view pass
            if (add)
            {
                // AddUnique keeps a cell shared by several footprints from appearing twice.
                for (int m = 0; m < multiHexBuildingLocations.Count; m++)
                {
                    GridLocation loc = multiHexBuildingLocations[m];
                    if (!exclude.Contains(loc))
                    {
                        gls.AddUnique(loc);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds decoration cells lying on the route between the previous attack's building and the
    /// current one, excluding the given cells. It runs only mid-transition and returns without
    /// adding in any other case.
    /// </summary>
    public void CheckForDecorationBlockingCells(List<GridLocation> gls, List<GridLocation> exclude)
    {
        // Grid info
        Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
        if (grid == null)
            return;

        // Safe query of section transition blending

        // Gun squad game controller
        if (!MonoSingletonAuto<GunSquadGameController>.ValidInstance() || MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler == null)
            return;

        // Section transition blend
        float sectionTransitionBlend = MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler.SectionBlend;
        // Only strictly between 0 and 1; at the start or end of a transition no decorations are
        // collected.
        if (sectionTransitionBlend <= 0.0f || sectionTransitionBlend >= 1.0f)
            return;

        // Route section and attack information
        RouteSectionAttack sectionAttackPrev;
        RouteSectionAttack sectionAttackCurr;
        if (!MonoSingletonAuto<GunSquadGameController>.Instance.GetRouteSectionAttackPrevCurr(out sectionAttackPrev, out sectionAttackCurr))
            return;

        // Level route controller
        if (MonoSingletonAuto<LevelBuilder>.Instance.Route == null || MonoSingletonAuto<LevelBuilder>.Instance.Route.CurrentRoute == null)
            return;

        // Level route cells
        List<GridLocation> levelRoute = MonoSingletonAuto<LevelBuilder>.Instance.Route.CurrentRoute.route;
        if (levelRoute == null)
            return;

        // Go through the route locations from the previous attack building up to the current one

        bool found = false;
        // Walks the route in order and starts collecting at the previous attack's building
        // location, or from the first cell when there is no previous attack. If that location
        // never appears, nothing is collected.
        for (int locationIndex = 0; locationIndex < levelRoute.Count; locationIndex++)
        {
            if (!found)
            {
                if (sectionAttackPrev == null || levelRoute[locationIndex] == sectionAttackPrev.buildingLocation)
                {
                    found = true;
                }
            }
            // Stops at the current attack's building location, so that cell is never added; with
            // no current attack, the loop stops on the first cell before adding anything.
            if (sectionAttackCurr == null || levelRoute[locationIndex] == sectionAttackCurr.buildingLocation)
            {
                break;
            }
            if (found)
            {
                GridLocation decorationLoc = levelRoute[locationIndex];
                GridCell decorationCell = grid.Cell(decorationLoc);
                if (decorationCell != null)
                {
                    BuildingController building = decorationCell.BuildingController;
                    if (building != null)
                    {
                        BuildingCardDefinition bcd = building.GetBuildingCardDefinition();
                        // Only cells whose building definition has buildingType "Decoration" are
                        // added.
                        if (bcd != null && bcd.buildingType == "Decoration")
                        {
                            if (!exclude.Contains(decorationLoc))
                            {
                                gls.AddUnique(decorationLoc);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lists the footprint of every multi-hex building card in the active mission. The result is
    /// cached even when empty, while a null result is not cached, so a failed lookup is retried on
    /// the next call.
    /// </summary>
    public List<List<GridLocation>> GetMultiHexBuildingLocations()
    {
        if (cachedMultiHexBuildingLocations != null)
        {
            return cachedMultiHexBuildingLocations;
        }

        if (MissionManager.ActiveMissionInstance == null)
            return null;

        IslandCards islandCards = MissionManager.ActiveMissionInstance.islandCards;
        if (islandCards == null)
            return null;

        MetaCard[] buildingCards = islandCards.Cards("building");
        if (buildingCards == null)
            return null;

        cachedMultiHexBuildingLocations = new List<List<GridLocation>>();
        for (int i = 0; i < buildingCards.Length; i++)
        {
            // Get building type
            MetaCard card = buildingCards[i];
            if (card == null)
            {
                continue;
            }
            BuildingCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(card.FID);
            if (cardDef == null)
            {
                continue;
            }
            // A layout with more than one entry marks a multi-hex building; entries with no card
            // or no definition are skipped.
            if (cardDef.layout == null || cardDef.layout.Length <= 1)      // Most buildings have layout name - 1hex. Multi-hex buildings have more layout definitions
            {
                continue;
            }

            // Get building locations
            List<GridLocation> buildingLocations = MonoSingletonAuto<LevelBuilder>.Instance.GetBuildingLocations(card, cardDef);

            // Add
            cachedMultiHexBuildingLocations.Add(buildingLocations);
        }

        return cachedMultiHexBuildingLocations;
    }

    /// <summary>
    /// Both outputs are null unless a section building exists and its locations were resolved.
    /// </summary>
    public void GetActiveBuilding(out BuildingController building, out List<GridLocation> buildingLocations)
    {
        building = null;
        buildingLocations = null;

        BuildingController buildingController = GunSquadGameController.Instance.GetSectionBuilding(false);
        if (buildingController == null)
            return;

        // Locations are recomputed only when the section building object changes. If the card
        // lookups fail for a new building, the outputs stay null and the old cache is kept.
        if (buildingController != cachedBuilding)
        {
            if (MissionManager.ActiveMissionInstance == null)
                return;

            IslandCards islandCards = MissionManager.ActiveMissionInstance.islandCards;
            if (islandCards == null)
                return;

            MetaCard buildingCard = islandCards.Card(buildingController.BuildingCardMetaID());
            BuildingCardDefinition buildingCardBuildCard = buildingController.GetBuildingCardDefinition();
            if (buildingCard == null || buildingCardBuildCard == null)
                return;

            // The cache is written only after both lookups succeed, so a failed attempt is retried
            // on the next call.
            cachedBuilding = buildingController;
            cachedBuildingLocations = MonoSingletonAuto<LevelBuilder>.Instance.GetBuildingLocations(buildingCard, buildingCardBuildCard);
        }

        building = cachedBuilding;
        buildingLocations = cachedBuildingLocations;
    }

    /// <summary>
    /// Registers a cell to be lowered and faded, or refreshes it if it is already listed. Null
    /// cells, or cells without a ground object, are ignored.
    /// </summary>
    public void BlockingCellAdd(GridCell blockingCell, GridCell baseCell, BlockingCell.BlockingType blockingType)
    {
        if (blockingCell == null || baseCell == null)
            return;

        if (blockingCell.GroundObj == null || baseCell.GroundObj == null)
            return;

        Vector3 baseGroundPos = baseCell.GroundObj.transform.position;
        Vector3 blockingGroundPos = blockingCell.GroundObj.transform.position;
        Vector3 blockingHeightPos = blockingGroundPos;
        // The lowered height is the lower of the two ground levels, so a blocking cell drops to
        // the attacked cell's ground but is never raised. Ground at 2 with a base at 0.5 gives
        // 0.5, while ground at 0.2 stays at 0.2.
        if (blockingHeightPos.y > baseGroundPos.y)
            blockingHeightPos.y = baseGroundPos.y;

        // Check for duplicate
        for (int i = 0; i < blockingCells.Count; i++)
        {
            BlockingCell oldCell = blockingCells[i];
            // A cell already in the list is updated in place instead of being added twice.
            if (oldCell.cell == blockingCell)
            {
                oldCell.baseCell = baseCell;

                // A new target height starts a height blend from the current lowered height,
                // unless a blend is already running; BlockingCellsUpdateExisting ends it once
                // newAlpha reaches 1.
                if (oldCell.newHeight != blockingHeightPos.y && !oldCell.destHeightBlend)
                {
                    oldCell.destHeightBlendSrc = oldCell.newHeight;
                    oldCell.destHeightBlendDst = blockingHeightPos.y;
                    oldCell.destHeightBlend = true;
                }

                // Adds this blocking type's bit to the cell's set, so a cell can be both OnAttack
                // and OnRoute. The mask of 31 keeps the shift inside an int.
                oldCell.blockingTypes |= (1 << ((int)blockingType & 31));
                oldCell.active = true;
                return;
            }
        }

        // Shader switch
        List<BlockingCellShaderSwitch> shaderSwitches = new List<BlockingCellShaderSwitch>();
        // Default tint used for materials without a _TintColor property, so the restored tint is
        // opaque white.
        Color defaultColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        // Maps the hash of a shader name to its fading replacement. A name missing from the map
        // falls back to the default blocking shader, while the particle entry maps to null, so
        // that material keeps its shader but still gets its tint faded.
        Dictionary<int, Shader> nameHashToShaderMap = new Dictionary<int, Shader>();
        nameHashToShaderMap["ZALVATIA/TTB_Buildings".GetHashCode()] = MonoSingleton<LevelComponents>.Instance.BlockingShaderBuilding();
        nameHashToShaderMap["ZALVATIA/TTB_GunsAlt".GetHashCode()] = MonoSingleton<LevelComponents>.Instance.BlockingShaderGuns();
        nameHashToShaderMap["ZALVATIA/Diffuse/DiffuseTextureSpecular".GetHashCode()] = MonoSingleton<LevelComponents>.Instance.BlockingShaderSpecular();
        nameHashToShaderMap["ZALVATIA/PointLights/DiffusePointLightsSway".GetHashCode()] = MonoSingleton<LevelComponents>.Instance.BlockingShaderSpecularSway();
        nameHashToShaderMap["ZALVATIA/Particles/Additive  + glow screen mask + flashing".GetHashCode()] = null;
        // Materials using this shader are flagged invalid: their shader and tint are left alone,
        // and only the renderer's enabled state is switched.
        int invisibleShadowCasterShaderHash = "ZALVATIA/PointLights/InvisibleShadowCaster".GetHashCode();
        int TintColorId = Shader.PropertyToID("_TintColor");
        Shader blockingShaderDefault = MonoSingleton<LevelComponents>.Instance.BlockingShaderDefault();
        // Without a default blocking shader no cell is added at all. Otherwise one switch record
        // is built for each material slot of every renderer under the building and placement
        // objects, and the new cell is stored with its current ground height as the original
        // height, the lowered height, and this type's bit.
        if (blockingShaderDefault == null)
            return;
        {
            Shader blockingShader = null;
            bool validShader = false;
            Color oldColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            // Building meshes
            if (blockingCell.BuildingObj != null)
            {
                MeshRenderer[] renderers = blockingCell.BuildingObj.GetComponentsInChildren<MeshRenderer>();

                for (int r = 0; r < renderers.Length; r++)
                {
                    MeshRenderer renderer = renderers[r];
                    Material[] materials = renderer.materials;

                    for (int i = 0; i < materials.Length; i++)
                    {
                        Material material = materials[i];

                        int shaderHash = material.shader.name.GetHashCode();
                        // Unmapped shaders take the default replacement.
                        if (!nameHashToShaderMap.TryGetValue(shaderHash, out blockingShader))
                        {
                            blockingShader = blockingShaderDefault;
                        }
                        validShader = (shaderHash != invisibleShadowCasterShaderHash) ? true : false;
                        // The material's current tint is saved so the opacity can be faded on it
                        // and the colour restored on removal.
                        if (material.HasProperty(TintColorId))
                        {
                            oldColour = material.GetColor(TintColorId);
                        }
                        else
                        {
                            oldColour = defaultColour;
                        }

                        shaderSwitches.Add(new BlockingCellShaderSwitch(renderer, i, blockingShader, validShader, oldColour));
                    }
                }
            }

            // Placement (Platform) meshes
            if (blockingCell.PlacementObj != null)
            {
                // Placement meshes get the same per-material records as building meshes.
                MeshRenderer[] renderers = blockingCell.PlacementObj.GetComponentsInChildren<MeshRenderer>();

                for (int r = 0; r < renderers.Length; r++)
                {
                    MeshRenderer renderer = renderers[r];
                    Material[] materials = renderer.materials;

                    for (int i = 0; i < materials.Length; i++)
                    {
                        Material material = materials[i];

                        int shaderHash = material.shader.name.GetHashCode();
                        if (!nameHashToShaderMap.TryGetValue(shaderHash, out blockingShader))
                        {
                            blockingShader = blockingShaderDefault;
                        }
                        validShader = (shaderHash != invisibleShadowCasterShaderHash) ? true : false;
                        if (material.HasProperty(TintColorId))
                        {
                            oldColour = material.GetColor(TintColorId);
                        }
                        else
                        {
                            oldColour = defaultColour;
                        }

                        shaderSwitches.Add(new BlockingCellShaderSwitch(renderer, i, blockingShader, validShader, oldColour));
                    }
                }
            }
        }

        // New cell
        blockingCells.Add(new BlockingCell(blockingCell, baseCell, blockingGroundPos.y, blockingHeightPos.y, shaderSwitches, (1 << (int)blockingType)));
    }

    // Update existing blocking cells
    public void BlockingCellsUpdateExisting(bool killAll = false)
    {
        // killAll forces every blend to zero, which restores and removes every cell in a single
        // pass.
        if (blockingCells == null)
            return;

        // Set up active blend
        float activeBlend = 0.0f;
        if (MonoSingletonAuto<GunSquadGameController>.ValidInstance() && MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler != null)
        {
            activeBlend = MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler.SectionBlend;
            // Maps the section blend from 0.5..1 onto 0..1 and snaps the ends. A section blend of
            // 0.75 gives 0.5, anything up to about 0.505 gives 0, and without a game controller
            // the value stays 0.
            activeBlend = activeBlend * 2.0f - 1.0f;
            if (activeBlend < 0.01f)
                activeBlend = 0.0f;
            else if (activeBlend > 0.99f)
                activeBlend = 1.0f;
        }

        // Hide
        int TintColorId = Shader.PropertyToID("_TintColor");
        // Iterating backwards lets RemoveAt drop the current entry without skipping the next one.
        for (int i = blockingCells.Count - 1; i >= 0; i--)
        {
            BlockingCell blockingCell = blockingCells[i];

            // Error - ignore
            if (blockingCell == null)
            {
                continue;
            }

            // Decodes the cell's type bits: OnAttack uses the activity blend and OnRoute the
            // distance blend.
            bool blendActive = (blockingCell.blockingTypes & (1 << (int)BlockingCell.BlockingType.OnAttack)) == 0 ? false : true;
            bool blendDist = (blockingCell.blockingTypes & (1 << (int)BlockingCell.BlockingType.OnRoute)) == 0 ? false : true;

            // Activity active blend
            float newAlpha;
            if (blockingCell.active)
            {
                // While a cell is active its alpha never decreases, since it is the larger of last
                // frame's value and activeBlend.
                newAlpha = Mathf.Max(blockingCell.lastAttackBlend, activeBlend);
            }
            else
            {
                // An inactive cell follows 1 - activeBlend, so it returns to view as the section
                // blend rises toward 1. With activeBlend at 0 it stays fully hidden.
                newAlpha = 1.0f - activeBlend;
            }
            // Remembered so the active branch can hold the highest value reached.
            blockingCell.lastAttackBlend = newAlpha;

            // Distance blend
            float distAlpha = 0.0f;
            if (blendDist)
            {
                if (blockingCell.cell != null)
                {
                    // Horizontal distance to the camera position set this frame: 15 or less gives
                    // 1 (hidden), 20 or more gives 0, and 17.5 gives 0.5.
                    float distance = ZALVATIA.Math.magnitudeXZ(blockingCell.cell.transform.position - cameraSettings.pos);
                    float t = (distance - 15.0f) / 5.0f;
                    distAlpha = 1.0f - ZALVATIA.Math.Limit(t, 0.0f, 1.0f);
                }
            }

            float alpha = 0.0f;
            // A cell of both types uses whichever blend hides it more; a cell of neither type gets
            // 0.
            if (blendActive && blendDist)
            {
                alpha = Mathf.Max(newAlpha, distAlpha);
            }
            else if (blendActive)
            {
                alpha = newAlpha;
            }
            else if (blendDist)
            {
                alpha = distAlpha;
            }

            // Kill level
            if (killAll)
            {
                // newAlpha is zeroed as well, so the height blend and the blocking height below
                // return the cell to its original height this pass.
                blockingCell.active = false;
                blockingCell.blend = 0.0f;
                newAlpha = 0.0f;
            }
            else
            {
                blockingCell.blend = alpha;
            }

            // Height blend
            if (blockingCell.destHeightBlend)
            {
                // Moves the lowered height toward its new destination in step with the activity
                // blend.
                blockingCell.newHeight = Mathf.Lerp(blockingCell.destHeightBlendSrc, blockingCell.destHeightBlendDst, newAlpha);
                if (newAlpha >= 1.0f)
                {
                    blockingCell.destHeightBlend = false;
                }
            }

            // Blocking height
            float height = Mathf.Lerp(blockingCell.originalHeight, blockingCell.newHeight, newAlpha);
            // Height follows the activity blend only, not the combined alpha, and is applied to
            // the ground and building objects; placement objects are not moved.
            if (blockingCell.cell != null)
            {
                if (blockingCell.cell.GroundObj != null)
                {
                    Transform transform = blockingCell.cell.GroundObj.transform;
                    Vector3 pos = transform.position;
                    if (pos.y != height)
                    {
                        pos.y = height;
                        transform.position = pos;
                    }
                }
                if (blockingCell.cell.BuildingObj != null)
                {
                    Transform transform = blockingCell.cell.BuildingObj.transform;
                    Vector3 pos = transform.position;
                    if (pos.y != height)
                    {
                        pos.y = height;
                        transform.position = pos;
                    }
                }
            }

            // Blocking alpha
            float invAlpha = 1.0f - blockingCell.blend;

            // Shader switch / alpha
            if (blockingCell.shaderSwitch != null)
            {
                // The opacity used below is 1 minus the cell's blend; at 0 the renderer is
                // disabled.
                for (int s = 0; s < blockingCell.shaderSwitch.Count; s++)
                {
                    BlockingCellShaderSwitch switchInfo = blockingCell.shaderSwitch[s];
                    if (switchInfo == null)
                    {
                        continue;
                    }

                    // The saved tint is reused with the opacity put into its alpha.
                    Color oldColour = switchInfo.oldColour;
                    oldColour.a = invAlpha;

                    if (switchInfo.renderer != null && switchInfo.renderer.materials != null && switchInfo.materialIndex < switchInfo.renderer.materials.Length)
                    {
                        // The first time opacity drops below 1, the original shader is saved and
                        // replaced (valid materials with a replacement only), and the renderer's
                        // enabled state is recorded for restoring later.
                        if (invAlpha < 1.0f && !switchInfo.shaderSwitched)
                        {
                            if (switchInfo.validShader && switchInfo.newShader != null)
                            {
                                switchInfo.oldShader = switchInfo.renderer.materials[switchInfo.materialIndex].shader;
                                switchInfo.renderer.materials[switchInfo.materialIndex].shader = switchInfo.newShader;
                            }
                            switchInfo.rendererActive = switchInfo.renderer.enabled;
                            switchInfo.shaderSwitched = true;
                        }
                        if (switchInfo.shaderSwitched)
                        {
                            if (switchInfo.validShader)
                            {
                                switchInfo.renderer.materials[switchInfo.materialIndex].SetColor(TintColorId, oldColour);
                            }
                            // Renderers are only disabled at full transparency, so a fully hidden
                            // cell costs no drawing.
                            switchInfo.renderer.enabled = (invAlpha > 0.0f) ? true : false;
                        }
                    }
                }
            }

            // If not active and alpha expired - remove
            if (!blockingCell.active && blockingCell.blend <= 0.0f)
            {
                // Removal happens only once the cell is inactive and fully visible again; the
                // original shader, tint and enabled state are restored before the entry is
                // dropped.
                if (blockingCell.shaderSwitch != null)
                {
                    // Shader switch / alpha reset
                    for (int s = 0; s < blockingCell.shaderSwitch.Count; s++)
                    {
                        BlockingCellShaderSwitch switchInfo = blockingCell.shaderSwitch[s];
                        if (switchInfo == null)
                        {
                            continue;
                        }
                        if (switchInfo.renderer != null && switchInfo.renderer.materials != null && switchInfo.materialIndex < switchInfo.renderer.materials.Length && switchInfo.shaderSwitched)
                        {
                            if (switchInfo.validShader)
                            {
                                if (switchInfo.newShader != null)
                                {
                                    switchInfo.renderer.materials[switchInfo.materialIndex].shader = switchInfo.oldShader;
                                }
                                switchInfo.renderer.materials[switchInfo.materialIndex].SetColor(TintColorId, switchInfo.oldColour);
                            }
                            // The recorded state is restored rather than simply enabling the
                            // renderer, so renderers that were already off stay off.
                            switchInfo.renderer.enabled = switchInfo.rendererActive;
                        }
                    }
                }
                blockingCells.RemoveAt(i);
            }
        }
    }

    //
    // Camera lagging
    //

    public void ResetLag()
    {
        // The next UpdateLaggedPosition call snaps the lag to its input instead of easing.
        laggedCameraInitialised = false;
    }

    public void UpdateLaggedPosition(Vector3 sourcePos, Vector3 targetPos)
    {
        // The raw pose is always stored, so GetLagDistance measures against the latest input.
        nonlaggedCameraPos = sourcePos;
        nonlaggedCameraTarget = targetPos;

        if (laggedCameraInitialised)
        {
            // Frame-rate dependent exponential easing toward the raw pose; Vector3.Lerp clamps the
            // factor to 1.
            laggedCameraPos = Vector3.Lerp(laggedCameraPos, nonlaggedCameraPos, laggedCameraLerp * Time.deltaTime);
            laggedCameraTarget = Vector3.Lerp(laggedCameraTarget, nonlaggedCameraTarget, laggedCameraLerp * Time.deltaTime);
        }
        else
        {
            laggedCameraPos = nonlaggedCameraPos;
            laggedCameraTarget = nonlaggedCameraTarget;
            laggedCameraInitialised = true;
        }
    }

    public void GetLaggedPosition(out Vector3 sourcePos, out Vector3 targetPos)
    {
        // Returns whatever was last computed, which is zero before the first UpdateLaggedPosition.
        sourcePos = laggedCameraPos;
        targetPos = laggedCameraTarget;
    }

    public float GetLagDistance()
    {
        // Zero until the lag has been initialised.
        if (laggedCameraInitialised)
        {
            return (laggedCameraPos - nonlaggedCameraPos).magnitude;
        }
        return 0.0f;
    }

    //
    // Camera transform
    //

    public void ResetCameraSettings()
    {
        // Clears initialised as well, so ActivateCameraSettingsBlend does nothing until a pose is
        // set again.
        cameraSettings.Reset();
    }

    public void SetCameraSettings(Vector3 pos, Vector3 target, float fov)
    {
        // Marks the settings valid for this frame; LateUpdate applies them only if this happens
        // after Update's invalidation.
        cameraSettings.Set(pos, target, fov);
    }

    public void SetCameraSettings(Vector3 pos, Quaternion rot, float fov)
    {
        cameraSettings.Set(pos, rot, fov);
    }

    public void ApplyCameraSettings(Camera camera)
    {
        // Returns early for a null camera, so a mode blend does not advance that frame.
        if (camera == null)
            return;

        // Blend time advances on each call and is clamped to the maximum, which also ends the
        // blend.
        if (cameraSettingsBlend)
        {
            cameraSettingsBlendTime += Time.deltaTime;
            if (cameraSettingsBlendTime >= cameraSettingsBlendTimeMax)
            {
                cameraSettingsBlendTime = cameraSettingsBlendTimeMax;
                cameraSettingsBlend = false;
            }

            // Standard quadratic ease in and out: 0 at the start, 0.5 at half time and 1 at the
            // end. The blended pose is written back into cameraSettings, so later readers see the
            // shown pose and a new blend snapshots it.
            float t = EasingFunctions.QuadEaseInOut(cameraSettingsBlendTime, 0.0f, 1.0f, cameraSettingsBlendTimeMax);
            cameraSettings.pos = Vector3.Lerp(cameraSettingsPrevMode.pos, cameraSettings.pos, t);
            cameraSettings.rot = Quaternion.Slerp(cameraSettingsPrevMode.rot, cameraSettings.rot, t);
            cameraSettings.fov = Mathf.Lerp(cameraSettingsPrevMode.fov, cameraSettings.fov, t);
        }

        // Writes an absolute pose, which clears last frame's shake and motion offsets.
        camera.transform.position = cameraSettings.pos;
        camera.transform.rotation = cameraSettings.rot;
        camera.fieldOfView = cameraSettings.fov;
        // The near plane is fixed at 0.2 every time a pose is applied.
        camera.nearClipPlane = 0.2f;

        UpdateViewBounds(camera);
    }

    private void ApplyCameraSettingsShake(Camera camera)
    {
        // Order matters: the shake offset is added to the applied pose, then motion rotation, then
        // the result is recorded.
        if (camera == null)
            return;

        // Update shake camera position and orientation
        UpdateShake(camera);
        ApplyShakeToCamera(camera);

        // Motion shake during section transitions
        float damping = 0.0f;
        // Motion shake runs only during a section transition, weighted by the section blend
        // through derivativeWarpTime; otherwise damping stays 0 and AddMotion does nothing.
        if (MonoSingletonAuto<GunSquadGameController>.ValidInstance() && MonoSingletonAuto<GunSquadGameController>.Instance.GetMode() == GunSquadGameController.GameMode.SectionTransition && MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler != null)
        {
            float sectionBlend = MonoSingletonAuto<GunSquadGameController>.Instance.CameraRouteHandler.SectionBlend;
            damping = derivativeWarpTime(sectionBlend);
        }
        AddMotion(camera, damping);

        // Record the last position the camera was updated to, so we can calculate the
        // Camera translation delta in the Update, to calculate velocity influenced effects
        sceneCameraLastPosition = camera.transform.position;
        sceneCameraLastRotation = camera.transform.rotation;
    }

    /// <summary>
    /// Trapezoid weight over 0..1: it rises from 0 at 0 to 1 at 0.25, stays at 1 until 0.75, then
    /// falls back to 0 at 1. Both 0.1 and 0.9 give 0.4.
    /// </summary>
    float derivativeWarpTime(float x)
    {
        // 0.0-0.25
        if (x < 0.25f)
        {
            return 1.0f - (0.25f - x) * 4.0f;
        }

        // 0.25f-0.75f
        else if (x < 0.75f)
        {
            return 1.0f;
        }

        // 0.75f-1.0f
        return 1.0f - (x - 0.75f) * 4.0f;
    }


    //
    // Camera blending between modes
    //

    public void ActivateCameraSettingsBlend(float blendTime)
    {
        // A pose must have been set at least once since the last reset; otherwise there is nothing
        // to blend from.
        if (!cameraSettings.initialised)
        {
            return;
        }

        if (blendTime <= 0.0f)
        {
            return;
        }

        // A struct copy, so this snapshot stays fixed while cameraSettings keeps changing.
        cameraSettingsPrevMode = cameraSettings;
        cameraSettingsBlend = true;
        cameraSettingsBlendTime = 0.0f;
        cameraSettingsBlendTimeMax = blendTime;
    }

    public void DeactivateCameraSettingsBlend()
    {
        // Stops blending immediately, so the next apply shows the target pose directly.
        cameraSettingsBlend = false;
    }

    public bool IsBlendingBetweenModes()
    {
        // Same flag as IsBlending.
        return cameraSettingsBlend;
    }

    //
    // Viewport bounds
    //

    public void UpdateViewBounds(Camera c)
    {
        // Calculate viewing radius centred round the reference squad member, to the edge of the screen at the height of the target
        viewBoundsCentre = Vector3.zero;
        // Starts in the unavailable state, so any early return leaves GetViewBounds returning
        // false.
        viewBoundsRadius = float.MaxValue;

        // Needs an active squad member; the floor plane is horizontal at that member's height.
        if (!MonoSingletonAuto<SquadController>.ValidInstance())
            return;
        EnemyBaseController reference = MonoSingletonAuto<SquadController>.Instance.GetActiveSquadMember();
        if (reference == null)
            return;

        // Reference plane representing the floor
        Plane floorPlane = new Plane(Vector3.up, reference.transform.position);

        // Corner coordinates
        int w = Screen.width;
        // The four screen corners are cast onto that floor plane.
        int h = Screen.height;
        Vector3[] screenPos = new Vector3[4];
        Vector3[] worldPos = new Vector3[4];
        screenPos[0] = new Vector3(0, 0, 0);
        screenPos[1] = new Vector3(0, h, 0);
        screenPos[2] = new Vector3(w, 0, 0);
        screenPos[3] = new Vector3(w, h, 0);

        // Cast the corner coordinates to the floor plane using the camera
        Vector3 centroid = Vector3.zero;
        for (int i = 0; i < 4; i++)
        {
            // If any corner ray misses the plane, for example when part of the view looks above
            // the horizon, the bounds stay unavailable.
            if (!MapScreenPosToWorldPos(c, floorPlane, screenPos[i], out worldPos[i]))
                return;
            centroid += worldPos[i];
        }
        // The centre is the corners' centroid, not the squad member's position.
        centroid = centroid * (1.0f / 4.0f);

        // Corners radius from reference position
        float radius = float.MinValue;
        // The radius is the farthest corner from that centroid, widened by onScreenTolerance; a
        // farthest corner 20 away gives 22.
        for (int i = 0; i < 4; i++)
        {
            float rl = (worldPos[i] - centroid).magnitude;
            if (rl > radius)
                radius = rl;
        }

        viewBoundsCentre = centroid;
        viewBoundsRadius = radius * onScreenTolerance;
    }

    private bool MapScreenPosToWorldPos(Camera c, Plane floorPlane, Vector3 screenPos, out Vector3 worldPos)
    {
        // Returns false with a zero position when the camera is null or the ray does not hit the
        // plane in front of it.
        worldPos = Vector3.zero;

        if (c == null)
            return false;

        Ray ray = c.ScreenPointToRay(screenPos);

        float enter;
        // Plane.Raycast returns false for rays parallel to the plane or pointing away from it.
        if (!floorPlane.Raycast(ray, out enter))
            return false;

        worldPos = ray.origin + ray.direction * enter;
        return true;
    }

    const float onScreenTolerance = 1.1f;
    public bool GetViewBounds(out Vector3 centre, out float radius)
    {
        centre = viewBoundsCentre;
        radius = viewBoundsRadius;
        // True only after UpdateViewBounds has completed every corner.
        return radius < float.MaxValue;
    }

    //
    // Motion shake
    //

    private void AddMotion(Camera camera, float damp)
    {
        // With damping at or below zero the motion state is frozen and the camera is left
        // untouched.
        if (damp > 0.0f)
        {
            // At most 0.4 of the angles is applied; a current angle of 8 at full damping turns the
            // camera 3.2 degrees.
            damp *= 0.4f;
            // When the timer runs out it is refilled to motionShakeHold and new targets are
            // chosen.
            if (motionShakeTimer <= 0.0f)
            {
                motionShakeTimer = motionShakeHold;
                // Each target is a RandomFastFloat draw on its magnitude, shifted down by half
                // that magnitude.
                motionShakeVT = ZALVATIA.Rand.RandomFastFloat(motionShakeVMag) - (motionShakeVMag * 0.5f);
                motionShakeHT = ZALVATIA.Rand.RandomFastFloat(motionShakeHMag) - (motionShakeHMag * 0.5f);
                motionShakeZT = ZALVATIA.Rand.RandomFastFloat(motionShakeZMag) - (motionShakeZMag * 0.5f);
            }

            // A local rotation on top of the pose ApplyCameraSettings set this frame, so it does
            // not accumulate between frames.
            camera.transform.Rotate(motionShakeV * damp, motionShakeH*damp, motionShakeZ*damp, Space.Self);

            // The Lerp rate grows from 0 as the timer falls, so the angles move slowly at first
            // and faster as the hold runs out.
            float rate = (motionShakeHold - motionShakeTimer);
            motionShakeV = Mathf.Lerp(motionShakeV, motionShakeVT, rate);
            motionShakeH = Mathf.Lerp(motionShakeH, motionShakeHT, rate);
            motionShakeZ = Mathf.Lerp(motionShakeZ, motionShakeZT, rate);
            
            // The timer runs at double speed, so the default hold of 0.4 lasts about 0.2 seconds
            // of real time.
            motionShakeTimer -= Time.deltaTime * 2.0f;
        }
    }

    //
    // Editor camera (meant only for use within the editor)
    //

    public void UpdateEditorCamera()
    {
        // Fetches the camera only while none is bound; a destroyed camera compares equal to null,
        // so it is fetched again.
        if (editorCamera != null)
            return;

        if (!MonoSingleton<UIGame>.ValidInstance(false))
            return;

        // The camera comes from UIGame's Camera3D once that instance is valid.
        editorCamera = MonoSingleton<UIGame>.Instance.Camera3D;
    }

    //
    // Utility
    //

    public bool GetBuildingCameraSettings(BuildingController building, out CameraSettings settings)
    {
        // Fills its own settings copy and leaves the manager's cameraSettings alone; it returns
        // false with reset settings whenever a lookup fails.
        settings = new CameraSettings();
        settings.Reset();

        if (building == null)
            return false;

        MetaID metaId = building.BuildingCardMetaID();
        if (metaId == null)
            return false;

        MissionInstance mi = MissionManager.ActiveMissionInstance;
        if (mi == null)
            return false;

        MetaCard metaCard = mi.islandCards.Card(metaId);
        if (metaCard == null)
            return false;

        List<RouteSection> routeSections = MonoSingletonAuto<LevelBuilder>.Instance.RouteSections;
        if (routeSections == null)
            return false;

        // The grid location is built from the card's GridY first, then GridX.
        GridLocation gridLocation = new GridLocation(metaCard.GridY, metaCard.GridX);
        RouteSection routeSection = null;
        RouteSectionAttack attackLocation = null;
        for (int j = 0; j < routeSections.Count; j++)
        {
            // Only route sections that require an attack are checked, and only their first attack
            // entry; the first match wins.
            if (routeSections[j].attackRequired && routeSections[j].attackInfo.Count > 0 && routeSections[j].attackInfo[0].buildingLocation == gridLocation)
            {
                routeSection = routeSections[j];
                attackLocation = routeSections[j].attackInfo[0];
                break;
            }
        }
        if (routeSection == null || attackLocation == null)
            return false;

        // Attack camera settings
        if (LevelCamera_gameView == null)
            return false;
        Vector3 sourcePos = attackLocation.positioner.pos;
        Vector3 targetPos = attackLocation.positioner.target;
        // The look target is the midpoint between the positioner's position and target.
        targetPos = Vector3.Lerp(sourcePos, targetPos, 0.5f);
        ShooterCamMode currentCameraMode = building.GetCameraViewType();
        // The shooter FOV is corrected for the game camera's aspect before the zoom blend is
        // applied.
        float aspectShooterFOV = MonoSingletonAuto<CameraManager>.Instance.CalculateAspectCorrectedVFOV(shooterFOV, LevelCamera_gameView.aspect);
        float aspect = GetAspectLerp();
        Vector3 cameraLookFrom = Vector3.zero;
        Vector3 cameraLookAt = Vector3.zero;
        if (!GetCameraPositions(currentCameraMode, aspect, ref cameraLookFrom, ref cameraLookAt))
            return false;
        // canZoom is true and limitFOV is false, so the current zoom state shapes the result and
        // zoomFOV may be recomputed as a side effect.
        UpdateCameraSettings(sourcePos, targetPos, aspectShooterFOV, true, false, cameraLookFrom, cameraLookAt, ref settings);

        return true;
    }
}
