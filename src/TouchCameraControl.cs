/*
 * Drives a 3D camera from up to two touches through a small state machine whose modes are
 * registered with a LogicControllerBase and advanced once per frame from Update. EasyTouch
 * callbacks fill two finger slots, and the mode update methods read those slots to choose between
 * selecting, dragging the view over a ground plane, pinch zooming with twist rotation, or timing
 * out into an automatic orbit. CameraBlendTo only records source and target poses and raises a
 * flag, which Update turns into the CameraBlendTo mode on the next frame, while CameraSetTo snaps
 * at once. After each controller update, except during Intro, the camera is pushed back so the
 * screen centre stays within the island radius reported by LevelBuilder. Selections and idle
 * timeouts are reported through static events shared by every instance.
 */
using UnityEngine;
using System;

//---------------------------------------------------------
//! \brief Touch camera control for dragging, zooming and selecting objects
//---------------------------------------------------------
public class TouchCameraControl : MonoBehaviour 
{
    /// <summary>
    /// Raised by SelectObject with the object found under the finger, which may be null when
    /// nothing selectable was hit.
    /// </summary>
    public delegate void TouchItemSelected(GameObject obj);
    public static event TouchItemSelected selectionEvent;

    /// <summary>
    /// Raised from Inactive mode each time the idle timer passes idleTimeout; while it has
    /// subscribers the automatic Idle orbit is never entered.
    /// </summary>
    public delegate void TouchIdleTimeout();
    public static event TouchIdleTimeout idleTimeoutEvent;

    //-----------------------------------------------------
    // Types
    //-----------------------------------------------------
    public enum InputMode
    {
        /// <summary>
        /// Each value is cast to int and used as the mode key registered in Awake; Inactive is 0.
        /// </summary>
        Inactive = 0,
        Intro,
        Idle,
        DetectIntent,
        DragView,
        ZoomView,
        CameraBlendTo
    };

    //-----------------------------------------------------
    // Private Variables 
    //-----------------------------------------------------
    private LogicControllerBase inputLogicController = new LogicControllerBase();
    /// <summary>
    /// Slot 0 and slot 1 hold the latest Gesture for finger 0 and finger 1, and a null slot means
    /// that finger is up. Fingers with higher indices are ignored.
    /// </summary>
    private Gesture[] inputGestures = new Gesture[2];
    private UnityEngine.Camera camera3D = null;

    private GameObject selectedObj = null;
    private ZALVATIA.EaseValue easeValue = new ZALVATIA.EaseValue();

    /// <summary>
    /// -1 means no intro tween has been started, so InputIntro_Update starts one on its first
    /// frame.
    /// </summary>
    private int introTweenID = -1;
    /// <summary>
    /// -1 means no release inertia is running; any other value lets Inactive mode keep moving the
    /// camera by dragVelocity until InputInactive_End cancels the tween.
    /// </summary>
    private int releaseInertiaTweenID = -1;
    /// <summary>
    /// Horizontal camera speed in world units per second, smoothed during drags and tweened to zero
    /// after release.
    /// </summary>
    private Vector3 dragVelocity = Vector3.zero;

    /// <summary>
    /// Seconds without input in Inactive mode before the timeout event fires or Idle mode starts.
    /// </summary>
    private float idleTimeout = 20.0f;
    /// <summary>
    /// Pose captured when Idle begins; the idle orbit blends away from it and InputIdle_End puts
    /// the camera back on it.
    /// </summary>
    private Vector3 inactiveCameraPosition = Vector3.zero;
    private Quaternion inactiveCameraRotation = Quaternion.identity;

    private float inactiveTime = 0.0f;
    private bool idleWaitRelease = false;
    private float idleWaitReleaseTimeout = 0.0f;
    /// <summary>
    /// Blend weight between the captured pose (0) and the orbit pose (1), driven by tweens in Idle
    /// mode.
    /// </summary>
    private float interpValue = 0.0f;

    /// <summary>
    /// Height of the horizontal plane that drags and zooms project touches onto when no selectable
    /// object is under the finger.
    /// </summary>
    private float groundLevel = (46.5f);
    /// <summary>
    /// Camera-to-anchor distance limits applied when zooming; the defaults allow 30 to 120 units.
    /// </summary>
    private float minCameraDistance = 30.0f;
    private float maxCameraDistance = (120.0f);
    private float minCameraDistanceAngle = 25.0f;
    private float maxCameraDistanceAngle = 45.0f;
    /// <summary>
    /// Current zoom distance, reset to the maximum in Start and recomputed by each pinch update.
    /// </summary>
    private float cameraDistance = 30.0f;

    /// <summary>
    /// Movement in screen units, divided by UIManager.DefinitionScalar, that a single touch must
    /// exceed before DetectIntent turns it into a drag.
    /// </summary>
    private float dragTolerance = 10.0f;
    private Vector2 touchPosition = Vector2.zero;
    /// <summary>
    /// World point that a drag or zoom is anchored to, taken from a selectable object or from the
    /// ground plane.
    /// </summary>
    private Vector3 touchTargetPosition = Vector3.zero;
    private Vector2 initialTouchPosition = Vector3.zero;
    private float touchTime = 0.0f;

    /// <summary>
    /// Zoom reference values captured in InputZoomView_Begin and compared against in each zoom
    /// update.
    /// </summary>
    private float initialZoomDistance = 0.0f;
    private float initialCameraDistance = 0.0f;
    private Vector3 initialCameraPosition = Vector3.zero;
    private float initialRotateAngle = 0.0f;

    /// <summary>
    /// Set by CameraBlendTo and consumed by Update on the next frame, so several calls in one frame
    /// keep only the last poses.
    /// </summary>
    private bool blendRequested = false;
    private Vector3 blendSourcePos = Vector3.zero;
    private Vector3 blendTargetPos = Vector3.zero;
    private Quaternion blendSourceRot = Quaternion.identity;
    private Quaternion blendTargetRot = Quaternion.identity;
    /// <summary>
    /// Look-at points the blend pivots through; the camera sits the matching Dist units behind them
    /// along its forward direction.
    /// </summary>
    private Vector3 blendSourcePosEnd = Vector3.zero;
    private Vector3 blendTargetPosEnd = Vector3.zero;
    private float blendSourceDist = 0.0f;
    private float blendTargetDist = 0.0f;
    private float cameraBlendTime = 0.0f;
    /// <summary>
    /// Length of a camera blend in seconds.
    /// </summary>
    private float cameraBlendTimeMax = 0.5f;
    /// <summary>
    /// Set when a drag or zoom moves the camera and cleared by CameraSetTo and CameraBlendTo, so a
    /// user-moved view can be told apart from a scripted one.
    /// </summary>
    private bool cameraUserModified = false;

    //-----------------------------------------------------
    // Properties
    //-----------------------------------------------------
    public UnityEngine.Camera Camera3D
    {
        get { return camera3D; }
        set { camera3D = value; }
    }

    public float CameraMinDistance 
    {
        get { return minCameraDistance; }
        set { minCameraDistance = value; }
    }

    public float CameraMaxDistance 
    {
        get { return maxCameraDistance; }
        set { maxCameraDistance = value; }
    }

    public bool CameraUserModified
    {
        get { return cameraUserModified; }
        set { cameraUserModified = value; }
    }

    //-----------------------------------------------------
    // Logic Mode Controls
    //-----------------------------------------------------
    public void SetLogicMode(TouchCameraControl.InputMode mode)
    {
        // Forwards the mode as an int; with no controller the call does nothing.
        if (inputLogicController != null)
        {
            inputLogicController.SetLogicMode((int)mode);
        }
    }

    public TouchCameraControl.InputMode GetLogicMode()
    {
        if (inputLogicController != null)
        {
            return (TouchCameraControl.InputMode)inputLogicController.GetLogicMode();
        }

        // Without a controller the mode reads as Inactive.
        return TouchCameraControl.InputMode.Inactive;
    }
    
    //-----------------------------------------------------
    // Initialise
    //-----------------------------------------------------
    void Awake()
    {
        // Each mode gets begin, update and end callbacks. The begin and end callbacks receive the
        // other mode's id, which Inactive and DetectIntent use to react to where they came from or
        // where they go next.
        inputLogicController.RegisterLogicMode(
            (int)TouchCameraControl.InputMode.Inactive,
            InputInactive_Begin,
            InputInactive_Update,
            InputInactive_End
        );

        inputLogicController.RegisterLogicMode(
            (int)TouchCameraControl.InputMode.Intro,
            InputIntro_Begin,
            InputIntro_Update,
            InputIntro_End
        );

        inputLogicController.RegisterLogicMode(
            (int)TouchCameraControl.InputMode.Idle,
            InputIdle_Begin,
            InputIdle_Update,
            InputIdle_End
        );

        inputLogicController.RegisterLogicMode(
            (int)TouchCameraControl.InputMode.DetectIntent,
            InputDetectIntent_Begin,
            InputDetectIntent_Update,
            InputDetectIntent_End
        );

        inputLogicController.RegisterLogicMode(
            (int)TouchCameraControl.InputMode.DragView,
            InputDragView_Begin,
            InputDragView_Update,
            InputDragView_End
        );

        inputLogicController.RegisterLogicMode(
            (int)TouchCameraControl.InputMode.ZoomView,
            InputZoomView_Begin,
            InputZoomView_Update,
            InputZoomView_End
        );

        inputLogicController.RegisterLogicMode(
            (int)TouchCameraControl.InputMode.CameraBlendTo,
            InputCameraBlendTo_Begin,
            InputCameraBlendTo_Update,
            InputCameraBlendTo_End
        );

        easeValue.SetType(ZALVATIA.EasingFunctions.EaseType.QuintEaseOut);
        // Starting in Inactive means the idle timer runs from the first frame.
        SetLogicMode(TouchCameraControl.InputMode.Inactive);
    }

	// Use this for initialization
	void Start () 
    {
        selectedObj = null;
        // Starts at the farthest zoom until a pinch sets a new distance.
        cameraDistance = maxCameraDistance;
	}

    void OnEnable()
    {
        // Clearing both slots drops any finger left over from before the component was disabled,
        // so TouchCount starts at zero.
        inputGestures[0] = null;
        inputGestures[1] = null;
        // Start and Down both store the newest Gesture for the finger and Up clears it, so the
        // slots show the fingers currently held.
        EasyTouch.On_TouchStart += OnTouchStart;
        EasyTouch.On_TouchDown += OnTouchDown;
        EasyTouch.On_TouchUp += OnTouchUp;
        SetLogicMode(TouchCameraControl.InputMode.Inactive);
    }

    void OnDisable()
    {
        inputGestures[0] = null;
        inputGestures[1] = null;
        // Removing a handler that is not attached leaves a C# event unchanged, so running both
        // OnDisable and OnDestroy is harmless.
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_TouchDown -= OnTouchDown;
        EasyTouch.On_TouchUp -= OnTouchUp;
    }

    void OnDestroy()
    {
        inputGestures[0] = null;
        inputGestures[1] = null;
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_TouchDown -= OnTouchDown;
        EasyTouch.On_TouchUp -= OnTouchUp;
    }

    void OnTouchStart(Gesture gesture)
    {
        // A finger index of 2 or higher would fall outside the two slots, so those touches are
        // ignored.
        if (gesture.fingerIndex < inputGestures.Length)
        {
            inputGestures[gesture.fingerIndex] = gesture;
        }
    }

    void OnTouchDown(Gesture gesture)
    {
        if (gesture.fingerIndex < inputGestures.Length)
        {
            inputGestures[gesture.fingerIndex] = gesture;
        }
    }

    void OnTouchUp(Gesture gesture)
    {
        if (gesture.fingerIndex < inputGestures.Length)
        {
            inputGestures[gesture.fingerIndex] = null;
        }
    }

    /// <summary>
    /// Counts occupied slots, so the result is 0, 1 or 2. A lone second finger counts even though
    /// GetTouch(0) is then null.
    /// </summary>
    int TouchCount()
    {
        int count = 0;
        for (int index = 0; index < inputGestures.Length; ++index)
        {
            if (inputGestures[index] != null)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns null for an out-of-range index as well as for a finger that is up.
    /// </summary>
    Gesture GetTouch(int fingerIndex)
    {
        if ((fingerIndex >= 0)
        &&  (fingerIndex < inputGestures.Length))
        {
            return inputGestures[fingerIndex];
        }
        return null;
    }

    /// <summary>
    /// Sums the held positions and divides only when two are held. Fingers at (100,200) and
    /// (300,400) give (200,300); one finger gives its own position; none gives zero.
    /// </summary>
    Vector2 GetAverageTouchPosition()
    {
        Vector2 outPosition = Vector2.zero;
        int count = 0;
        for (int index = 0; index < inputGestures.Length; ++index)
        {
            if (inputGestures[index] != null)
            {
                outPosition += inputGestures[index].position;
                ++count;
            }
        }
        if (count > 1)
        {
            outPosition /= count;
        }
        return outPosition;
    }

    /// <summary>
    /// Only Inactive and CameraBlendTo move to DetectIntent, so a press during a blend cancels it,
    /// while presses during drag, zoom, idle or intro change nothing.
    /// </summary>
    void OnClick(Vector2 clickPosition)
    {
        switch (GetLogicMode())
        {
            case TouchCameraControl.InputMode.Inactive:
            case TouchCameraControl.InputMode.CameraBlendTo:
                SetLogicMode(TouchCameraControl.InputMode.DetectIntent);
                break;
            default:
                break;
        }
    }

    void OnRelease(Vector2 releasePosition)
    {

    }
	
	// Update is called once per frame
	void Update () 
    {
        if (camera3D == null)
        {
            return;
        }

        // A pending blend is applied before the controller update. If a blend is already running
        // it is restarted, so the new poses begin from time zero.
        if (blendRequested)
        {
            if (GetLogicMode() != InputMode.CameraBlendTo)
            {
                SetLogicMode(InputMode.CameraBlendTo);
            }
            else
            {
                inputLogicController.RestartLogicMode();
            }

            blendRequested = false;
        }

        // Runs the current mode's update, which may switch modes.
        inputLogicController.UpdateController();

        // Skipped during Intro so the scripted descent is not pulled back.
        if (GetLogicMode() != TouchCameraControl.InputMode.Intro)
        {
            // Clamp the min distance the camera can pan to the outer edge of the island radius
            float radius;
            Vector3 localPos;
            MonoSingletonAuto<LevelBuilder>.Instance.GetIslandCentreRadiusRough(out localPos, out radius, false, 1.0f);
            Vector3 closestIslandPoint = localPos;

            Vector3 pointInView = Vector3.zero;

            // A horizontal plane at the island centre's height, hit by a ray through the screen
            // centre, gives the ground point the camera is looking at.
            Plane scenePlane = new Plane(Vector3.up, closestIslandPoint);
            Ray ray3d = Camera3D.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));
            float distance = 0.0f;
            if (scenePlane.Raycast(ray3d, out distance))
            {
                pointInView = ray3d.GetPoint(distance);
                Vector3 closetToViewCentre = (pointInView - closestIslandPoint);
                float magnitude = closetToViewCentre.magnitude;

                // don't clamp until we get out of the island
                float diff = Mathf.Max(0.0f, magnitude - radius);
                if (diff > 0.0f)
                {
                    // Moves the camera horizontally back toward the centre by the excess. With a
                    // radius of 100 and the view point 130 units out, diff is 30, and the camera
                    // shifts 30 units inward so the view point sits on the rim.
                    closetToViewCentre = (-closetToViewCentre.normalized) * diff;
                    Camera3D.transform.localPosition += closetToViewCentre;
                }
            }
        }
    }

    /// <summary>
    /// Stores the selection and notifies subscribers, so a null result is reported as well.
    /// </summary>
    public void SelectObject(GameObject obj)
    {
        this.selectedObj = obj;
        if (selectionEvent != null)
        {
            selectionEvent(obj);
        }
    }

    /// <summary>
    /// Casts up to 1000 units against the GridCell and Default layers. Returns the nearest hit that
    /// has a GridCell or UIIndexer on itself or a parent, or null when none does.
    /// </summary>
    private GameObject ScreenPointToSelectableObject(Vector2 clickPosition)
    {
        Ray rayCast = Camera3D.ScreenPointToRay(clickPosition);
        int layerMask = (1 << LayerMask.NameToLayer("GridCell")) | (1 << LayerMask.NameToLayer("Default"));
        RaycastHit[] hits = Physics.RaycastAll(rayCast, 1000.0f, layerMask);

        // RaycastAll returns hits in no guaranteed order, so they are sorted nearest first before
        // searching.
        Array.Sort(hits, delegate(RaycastHit x, RaycastHit y)
        { return x.distance.CompareTo(y.distance); });

        for (int index = 0; index < hits.Length; ++index)
        {
            if (hits[index].collider)
            {
                Transform currentTransform = hits[index].collider.transform;
                // Walks up the parents, checking GridCell before UIIndexer on each transform; the
                // first match ends the whole search.
                while (currentTransform)
                {
                    GridCell gridcell = currentTransform.GetComponent<GridCell>();
                    if (gridcell != null)
                    {
                        return gridcell.gameObject;
                    }

                    UIIndexer uiIndexer = currentTransform.GetComponent<UIIndexer>();
                    if (uiIndexer != null)
                    {
                        return uiIndexer.gameObject;
                    }

                    currentTransform = currentTransform.parent;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Intersects the screen ray with a horizontal plane at groundHeight. Returns false with
    /// position zero when the ray is parallel to the plane or points away from it.
    /// </summary>
    public static bool ScreenPointToTargetPlanePositionCamera(UnityEngine.Camera camera, Vector2 clickPosition, float groundHeight, out Vector3 position)
    {
        Plane sceneGroundPlane = new Plane(Vector3.up, Vector3.up * groundHeight);
        Ray ray = camera.ScreenPointToRay(new Vector3(clickPosition.x, clickPosition.y, 0.0f));
        float distance = 0.0f;
        if (sceneGroundPlane.Raycast(ray, out distance))
        {
            position = ray.GetPoint(distance);
            return true;
        }
        position = Vector3.zero;
        return false;
    }

    private bool ScreenPointToTargetPlanePosition(Vector2 clickPosition, float groundHeight, out Vector3 position)
    {
        return ScreenPointToTargetPlanePositionCamera(Camera3D, clickPosition, groundHeight, out position);
    }

    /// <summary>
    /// Same as the ground-plane version, but for any plane given by a normal and a point on it.
    /// </summary>
    private bool ScreenPointToTargetPlanePosition(Vector2 clickPosition, Vector3 normal, Vector3 origin, out Vector3 position)
    {
        Plane plane = new Plane(normal, origin);
        Ray ray = Camera3D.ScreenPointToRay(new Vector3(clickPosition.x, clickPosition.y, 0.0f));
        float distance = 0.0f;
        if (plane.Raycast(ray, out distance))
        {
            position = ray.GetPoint(distance);
            return true;
        }
        position = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Snaps the camera without blending, marks the view as not user-modified and returns to
    /// Inactive, which also resets the idle timer.
    /// </summary>
    public void CameraSetTo(Vector3 pos, Quaternion rot)
    {
        if (Camera3D == null)
        {
            return;
        }

        Camera3D.transform.position = pos;
        Camera3D.transform.rotation = rot;

        cameraUserModified = false;

        SetLogicMode(InputMode.Inactive);
    }

    /// <summary>
    /// Finds s and t for the closest points linePoint1 + s*lineVec1 and linePoint2 + t*lineVec2.
    /// denom is |v1|²|v2|² minus (v1·v2)², which nears zero for parallel lines; then both stay 0
    /// and false is returned. Example: (0,0,0) along (1,0,0) and (2,1,0) along (0,-1,0) give s = 2
    /// and t = 1, both meeting at (2,0,0).
    /// </summary>
    public bool ClosestPointsOnTwoLines(Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2, out float s, out float t)
    {
        s = 0.0f;
        t = 0.0f;
        float a = Vector3.Dot(lineVec1, lineVec1);
        float b = Vector3.Dot(lineVec1, lineVec2);
        float c = Vector3.Dot(lineVec2, lineVec2);
        float denom = a*c - b*b;

        if (Mathf.Abs(denom) > 0.00001f)
        {   
            Vector3 p = linePoint1 - linePoint2;
            float e = Vector3.Dot(lineVec1, p);
            float f = Vector3.Dot(lineVec2, p);
            s = (b*f - e*c)/denom;
            t = (a*f - e*b)/denom;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds pivot points 200 units ahead of the current and target poses and stores them for
    /// InputCameraBlendTo_Update. The mode itself is entered by Update on the next frame.
    /// </summary>
    public void CameraBlendTo(Vector3 pos, Quaternion rot)
    {
        if (Camera3D == null)
        {
            return;
        }

        Vector3 cameraSourcePos = Camera3D.transform.position;
        Quaternion cameraSourceRot = Camera3D.transform.rotation;
        Vector3 cameraSourceDir = cameraSourceRot * Vector3.forward;
        Vector3 cameraSourcePosEnd = cameraSourcePos + cameraSourceDir * 200.0f;

        Vector3 cameraTargetPos = pos;
        Quaternion cameraTargetRot = rot;
        Vector3 cameraTargetDir = cameraTargetRot * Vector3.forward;
        Vector3 cameraTargetPosEnd = cameraTargetPos + cameraTargetDir * 200.0f;

        // Calculate an adjusted look direction that will bring the source
        // and target close together in the middle
        float s, t;
        Vector3 linePoint1 = cameraSourcePos;
        Vector3 lineVec1 = cameraSourcePosEnd - cameraSourcePos;
        Vector3 linePoint2 = cameraTargetPos;
        Vector3 lineVec2 = cameraTargetPosEnd - cameraTargetPos;
        bool rc = ClosestPointsOnTwoLines(linePoint1, lineVec1, linePoint2, lineVec2, out s, out t);
        // The adjustment is used only when the lines are not near parallel and both closest points
        // lie within twice the 200-unit look vector, i.e. 0 to 400 units in front of each camera.
        if (rc && (s > 0.0f) && (s < 2.0f) && (t > 0.0f) && (t < 2.0f))
        {
            cameraSourcePosEnd = cameraSourcePos + lineVec1 * s;
            cameraTargetPosEnd = cameraTargetPos + lineVec2 * s;
        }

        blendRequested = true;
        blendSourcePos = cameraSourcePos;
        blendSourcePosEnd = cameraSourcePosEnd;
        // Distances from each camera to its pivot; with no adjustment both are 200.
        blendSourceDist = (cameraSourcePosEnd - cameraSourcePos).magnitude;
        blendSourceRot = cameraSourceRot;

        blendTargetPos = cameraTargetPos;
        blendTargetPosEnd = cameraTargetPosEnd;
        blendTargetDist = (cameraTargetPosEnd - cameraTargetPos).magnitude;
        blendTargetRot = cameraTargetRot;

        cameraUserModified = false;
    }

    //-----------------------------------------------------
    // Intro Mode
    //-----------------------------------------------------
    private void InputIntro_Begin(int prevMode)
    {
        // Resetting the id makes each entry into Intro restart the descent.
        introTweenID = -1;
    }

    private void InputIntro_Update()
    {
        if (Camera3D == null)
        {
            return;
        }

        // The tween is started only once. Later frames leave the camera to LeanTween until its
        // completion callback switches to Inactive.
        if (introTweenID == -1)
        {
            Camera3D.transform.position = new Vector3(6.73f, 200.0f, -300.0f);
            Camera3D.transform.rotation = Quaternion.Euler(45.0f, 0.0f, 0.0f);

            // Go top down to angled view
            LTDescr tween = LeanTween.move(Camera3D.gameObject, new Vector3(6.73f, 130.0f, -230.0f), 1.5f);
            tween.setEase(LeanTweenType.easeOutExpo);
            tween.setDelay(0.1f);
            tween.setOnComplete(() => 
            {
                SetLogicMode(InputMode.Inactive);
            });
            if (tween != null)
            {
                introTweenID = tween.id;
            }
        }
    }

    private void InputIntro_End(int nextMode)
    {

    }

    //-----------------------------------------------------
    // Inactive Mode
    //-----------------------------------------------------
    private void InputInactive_Begin(int prevMode)
    {
        // Only a release from a drag starts inertia: dragVelocity eases to zero over 0.75 s while
        // InputInactive_Update keeps adding it to the camera position.
        if (prevMode == (int)InputMode.DragView)
        {
            LTDescr tween = LeanTween.value(base.gameObject, (Vector3 x) => { dragVelocity = x; }, dragVelocity, Vector3.zero, 0.75f);
            tween.setEase(LeanTweenType.easeOutCubic);

            if (tween != null)
            {
                releaseInertiaTweenID = tween.id;
            }
        }

        // Any entry into Inactive restarts the idle timer.
        inactiveTime = 0.0f;
    }

    private void InputInactive_Update()
    {
        if (Camera3D == null)
        {
            return;
        }

        inactiveTime += Time.deltaTime;
        // With subscribers, the event fires and the timer restarts, so it repeats every
        // idleTimeout seconds while no input changes the mode. Without subscribers, Idle mode
        // takes over.
        if (inactiveTime > idleTimeout)
        {
            if (idleTimeoutEvent != null)
            {
                idleTimeoutEvent();
                inactiveTime = 0.0f;
            }
            else
            {
                SetLogicMode(TouchCameraControl.InputMode.Idle);
            }
        }

        // The id stays set until Inactive ends. After the tween finishes, dragVelocity is zero and
        // the camera stops moving.
        if (releaseInertiaTweenID != -1)
        {
            Camera3D.transform.position += dragVelocity * Time.deltaTime; 
        }
    }

    private void InputInactive_End(int nextMode)
    {
        // Cancels the inertia tween if another mode starts before it finishes.
        if (releaseInertiaTweenID != -1)
        {
            LeanTween.cancel(base.gameObject, releaseInertiaTweenID);
            releaseInertiaTweenID = -1;
        }
    }

    //-----------------------------------------------------
    // Idle Mode
    //-----------------------------------------------------
    private void InputIdle_Begin(int prevMode)
    {
        if (Camera3D == null)
        {
            return;
        }

        // The pose saved here is both the start of the blend into the orbit and the pose restored
        // in InputIdle_End.
        inactiveCameraPosition = Camera3D.transform.position;
        inactiveCameraRotation = Camera3D.transform.rotation;
        idleWaitRelease = false;

        // Fades interpValue from 0 to 1 over 0.75 s, so the camera eases from the saved pose onto
        // the orbit.
        LTDescr tween = LeanTween.value(base.gameObject, (float x) => { interpValue = x; }, 0.0f, 1.0f, 0.75f);
        tween.setEase(LeanTweenType.easeOutCubic);
    }

    private void InputIdle_Update()
    {
        if (Camera3D == null)
        {
            return;
        }

        // inactiveTime keeps counting from just past idleTimeout, so angle starts near 0 and grows
        // by 0.2 radians per second, about one turn in 31 s.
        inactiveTime += Time.deltaTime;
        Vector3 paninTo = new Vector3(6.72f, groundLevel, -140.9f);
        float angle = (inactiveTime - idleTimeout) * 0.2f;
        // maxCameraDistanceAngle in radians sets the orbit's elevation. The offset is 80 units
        // long, so at 45 degrees it is about (0, 56.6, -56.6) before being turned about the
        // vertical axis by angle.
        float rad = (0.017453292f * maxCameraDistanceAngle);
        Vector3 distance = new Vector3(0, Mathf.Cos(rad), -Mathf.Sin(rad)) * 80.0f;
        Vector3 rotatedDistance;
        rotatedDistance = new Vector3();
        rotatedDistance.x = distance.x * Mathf.Cos(angle) - distance.z * Mathf.Sin(angle);
        rotatedDistance.y = distance.y;
        rotatedDistance.z = distance.z * Mathf.Cos(angle) + distance.x * Mathf.Sin(angle);
        Camera3D.transform.position = Vector3.Lerp(inactiveCameraPosition, paninTo + rotatedDistance, interpValue);
        // The orbit rotation pitches by the same elevation in degrees and yaws by minus angle,
        // which keeps the camera facing the orbit centre as it circles.
        Camera3D.transform.rotation = Quaternion.Slerp(inactiveCameraRotation, Quaternion.Euler(57.29578f * rad, 57.29578f * -angle, 0.0f), interpValue);

        // A touch does not leave Idle at once; it only sets idleWaitRelease. After all fingers
        // have been up for over 0.2 s, the fade-in is complete and no tween runs on this object,
        // interpValue fades back to 0 and Inactive is entered.
        if (idleWaitRelease == true)
        {
            if (TouchCount() == 0)
            {
                idleWaitReleaseTimeout += Time.deltaTime;
                if ((idleWaitReleaseTimeout > 0.2f) 
                &&  (interpValue == 1.0f)
                &&  (LeanTween.isTweening(base.gameObject) == false))
                {
                    // The isTweening check above keeps this from starting a new fade every frame
                    // once one is running.
                    LTDescr tween = LeanTween.value(base.gameObject, (float x) => { interpValue = x; }, interpValue, 0.0f, 0.75f);
                    tween.setEase(LeanTweenType.easeOutCubic);
                    tween.setOnComplete(() =>
                    {
                        SetLogicMode(TouchCameraControl.InputMode.Inactive);
                    });
                }
            }
        }
        else
        {
            if (TouchCount() != 0)
            {
                idleWaitRelease = true;
                idleWaitReleaseTimeout = 0.0f;
            }
        }
    }

    private void InputIdle_End(int nextMode)
    {
        if (Camera3D == null)
        {
            return;
        }

        // Puts the camera back on the saved pose. After a full fade-out it is already there; if
        // Idle is left another way, this snaps it back.
        Camera3D.transform.position = inactiveCameraPosition;
        Camera3D.transform.rotation = inactiveCameraRotation;
    }

    //-----------------------------------------------------
    // Detect Intent Mode
    //-----------------------------------------------------
    private void InputDetectIntent_Begin(int prevMode)
    {
        // Times how long a single touch stays without moving far.
        touchTime = 0.0f;
    }

    private void InputDetectIntent_Update()
    {
        // Every exit to Inactive from here triggers a selection in InputDetectIntent_End, whether
        // the finger was lifted or held still for more than 0.5 s.
        int touchCount = TouchCount();
        if (touchCount == 0)
        {
            SetLogicMode(TouchCameraControl.InputMode.Inactive);
        }
        else if (touchCount == 1)
        {
            // Only finger 0 is read. If the single touch is finger 1, GetTouch(0) is null and this
            // frame does nothing.
            Gesture gesture = GetTouch(0);
            if (gesture != null)
            {
                touchPosition = gesture.position;
                touchTime += Time.deltaTime;

                // Example: with dragTolerance 10 and a DefinitionScalar of 2, moving more than 5
                // units from the start position becomes a drag.
                if ((gesture.position - gesture.startPosition).magnitude > (dragTolerance / UIManager.DefinitionScalar))
                {
                    SetLogicMode(TouchCameraControl.InputMode.DragView);
                }
                else if (touchTime > 0.5f)
                {
                    SetLogicMode(TouchCameraControl.InputMode.Inactive);
                }
            }
        }
        else if (touchCount == 2)
        {
            SetLogicMode(TouchCameraControl.InputMode.ZoomView);
        }
    }

    private void InputDetectIntent_End(int nextMode)
    {
        if (nextMode == (int)InputMode.Inactive)
        {
            // touchPosition holds the last position seen in DetectIntent, so the selection is made
            // where the finger was last reported. This local shadows the field; the field is set
            // through SelectObject.
            GameObject selectedObj = ScreenPointToSelectableObject(touchPosition);
            SelectObject(selectedObj);
        }
    }

    //-----------------------------------------------------
    // Drag View Mode
    //-----------------------------------------------------
    private void InputDragView_Begin(int prevMode)
    {
        if (Camera3D == null)
        {
            return;
        }

        // The drag is anchored at the height of a selectable object under the finger if there is
        // one, otherwise at groundLevel. With neither, the drag is abandoned.
        GameObject obj = ScreenPointToSelectableObject(touchPosition);
        bool validIntent = false;
        if (obj != null)
        {
            touchTargetPosition = obj.transform.position;

            initialCameraPosition = Camera3D.transform.position;
            initialTouchPosition = touchPosition;
            validIntent = true;
        }
        else
        {
            Vector3 clickPosition = Vector3.zero;
            if (ScreenPointToTargetPlanePosition(touchPosition, groundLevel, out clickPosition))
            {
                touchTargetPosition = clickPosition;

                initialCameraPosition = Camera3D.transform.position;
                initialTouchPosition = touchPosition;
                validIntent = true;
            }
        }

        if (!validIntent)
        {
            SetLogicMode(TouchCameraControl.InputMode.Inactive);
        }
    }

    private void InputDragView_Update()
    {
        if (Camera3D == null)
        {
            return;
        }

        int touchCount = TouchCount();

        if (touchCount == 0)
        {
            SetLogicMode(TouchCameraControl.InputMode.Inactive);
        }
        else if (touchCount == 1)
        {
            Vector3 initialPosition, currentPosition;
            // The start and current touches are projected onto the same horizontal plane at the
            // anchor's height, so the world point under the finger stays under it. If the
            // projected point shifts by (5,0,2), the camera target becomes initialCameraPosition
            // minus (5,0,2).
            if (ScreenPointToTargetPlanePosition(initialTouchPosition, touchTargetPosition.y, out initialPosition))
            {
                if (ScreenPointToTargetPlanePosition(GetAverageTouchPosition(), touchTargetPosition.y, out currentPosition))
                {
                    Vector3 currentCameraPosition = Camera3D.transform.position;
                    Vector3 inputCameraPosition = initialCameraPosition - (currentPosition - initialPosition);
                    // Eases toward that target by 20 times deltaTime per frame, capped at 1; at 60
                    // fps each frame covers a third of the remaining gap.
                    inputCameraPosition = Vector3.Lerp(currentCameraPosition, inputCameraPosition, Mathf.Min(1.0f, 20.0f * Time.deltaTime));
                    Camera3D.transform.position = inputCameraPosition;

                    Vector3 frameTotalVelocity = new Vector3(inputCameraPosition.x - currentCameraPosition.x, 0.0f, inputCameraPosition.z - currentCameraPosition.z);
                    // Only horizontal motion feeds inertia, and it is divided by deltaTime to give
                    // units per second. Frames with a deltaTime of zero are skipped.
                    if (Time.deltaTime > 0.0f)
                    {
                        frameTotalVelocity /= Time.deltaTime;
                        // Exponential smoothing: a frame moving 0.5 units in 1/60 s gives 30 units
                        // per second, and from rest dragVelocity becomes 7.5.
                        dragVelocity = (dragVelocity * 0.75f) + (frameTotalVelocity * 0.25f);
                    }
                    cameraUserModified = true;
                }
            }
        }
        else if (touchCount >= 2)
        {
            // A second finger turns the drag into a zoom without lifting the first.
            SetLogicMode(TouchCameraControl.InputMode.ZoomView);
        }
    }

    private void InputDragView_End(int nextMode)
    {

    }

    //-----------------------------------------------------
    // Zoom View Mode
    //-----------------------------------------------------
    private void InputZoomView_Begin(int prevMode)
    {
        if (Camera3D == null)
        {
            return;
        }

        Vector2 averageTouchPosition = GetAverageTouchPosition();
        bool validIntent = false;
        Vector3 viewPosition = Vector3.zero;
        // Reversed ray through the finger midpoint, used as the normal of a plane facing the
        // camera through the anchor point.
        Vector3 dragDirection = -Camera3D.ScreenPointToRay(averageTouchPosition).direction;

        GameObject obj = ScreenPointToSelectableObject(averageTouchPosition);

        initialCameraPosition = Camera3D.transform.position;
        initialTouchPosition = averageTouchPosition;

        if (obj != null)
        {
            // Anchor height comes from a selectable object under the midpoint, else groundLevel.
            // The return values are ignored, so a miss leaves touchTargetPosition at zero.
            ScreenPointToTargetPlanePosition(averageTouchPosition, obj.transform.position.y, out touchTargetPosition);
        }
        else
        {
            ScreenPointToTargetPlanePosition(averageTouchPosition, groundLevel, out touchTargetPosition);
        }

        // The starting distance is clamped to the zoom limits; with the defaults, a camera 150
        // units away starts at 120.
        initialCameraDistance = Mathf.Clamp((initialCameraPosition - touchTargetPosition).magnitude, minCameraDistance, maxCameraDistance);
        cameraDistance = initialCameraDistance;

        // initialZoomDistance is how far finger 0 projects from the anchor on that camera-facing
        // plane. Later zoom updates scale against this spread.
        if (ScreenPointToTargetPlanePosition(GetTouch(0).position, dragDirection, touchTargetPosition, out viewPosition))
        {
            initialZoomDistance = (viewPosition - touchTargetPosition).magnitude;
            validIntent = true;
        }

        // Angle of finger 0 around the midpoint, minus the camera's starting yaw in radians, so
        // later twists are measured against both. If the fingers coincide, the angle falls back to
        // 0.
        Vector2 tv = (GetTouch(0).position - GetAverageTouchPosition());
        if (tv.magnitude > 0.01f)
        {
            initialRotateAngle = Mathf.Atan2(tv.y, tv.x);
        }
        else
        {
            initialRotateAngle = 0.0f;
        }
        initialRotateAngle = ZALVATIA.Math.MakeAngleBiPolar(initialRotateAngle - (Camera3D.transform.localEulerAngles.y * Mathf.Deg2Rad));

        if (!validIntent)
        {
            SetLogicMode(TouchCameraControl.InputMode.Inactive);
        }
    }

    private void InputZoomView_Update()
    {
        if (Camera3D == null)
        {
            return;
        }

        int touchCount = TouchCount();
        if (touchCount == 0)
        {
            SetLogicMode(TouchCameraControl.InputMode.Inactive);
        }
        else if (touchCount == 1)
        {
            // Lifting one finger hands over to DragView, starting from the remaining finger's
            // position.
            touchPosition = GetAverageTouchPosition();
            SetLogicMode(TouchCameraControl.InputMode.DragView);
        }
        else if (touchCount >= 2)
        {
            Vector2 averageTouchPosition = GetAverageTouchPosition();

            Ray camRay = Camera3D.ScreenPointToRay(averageTouchPosition);
            Vector3 viewPosition = Vector3.zero;

            Vector3 dragDirection = -camRay.direction;
            // Point initialCameraDistance along the midpoint ray; finger 0's ray is intersected
            // with the plane through it facing the camera.
            Vector3 cameraPointInView = Camera3D.transform.position + (camRay.direction * initialCameraDistance);

            if (ScreenPointToTargetPlanePosition(GetTouch(0).position, dragDirection, cameraPointInView, out viewPosition))
            {
                float distance = (Camera3D.transform.position - viewPosition).magnitude;
                float initialDistance = (Camera3D.transform.position - cameraPointInView).magnitude;

                // initialDistance over distance is the cosine of the angle between the midpoint
                // ray and finger 0's ray. Its tangent is finger 0's offset on that plane divided
                // by initialCameraDistance. Spreading the fingers raises it, so zoomDistance falls
                // and the camera moves in.
                float zoomDot = ZALVATIA.Math.Limit(initialDistance / distance, -1, 1);
                float inputAngle = Mathf.Acos(zoomDot);
                float inputDistance = Mathf.Tan(inputAngle);

                // Fingers on the same point give a tangent of 0. The tiny value avoids dividing by
                // zero, and the clamp then caps the distance.
                if (inputDistance == 0.0f)
                {
                    inputDistance = 0.000001f;
                }

                float zoomDistance = initialZoomDistance / inputDistance;
                cameraDistance = zoomDistance;
                // Example: initialZoomDistance 20 and a tangent of 0.5 give 40; spreading to a
                // tangent of 1 gives 20, which the default limits raise to 30.
                cameraDistance = Mathf.Clamp(zoomDistance, minCameraDistance, maxCameraDistance);

                float inputRotateY = 0.0f;
                Vector2 touchVector = (GetTouch(0).position - GetAverageTouchPosition());
                float touchAngle = 0.0f;
                // Rotation and repositioning only run when the fingers are more than 0.01 apart,
                // since the twist angle is undefined otherwise.
                if (touchVector.magnitude > 0.01f)
                {
                    touchAngle = Mathf.Atan2(touchVector.y, touchVector.x);
                    // inputRotateY is the target yaw in degrees: the starting yaw plus how far the
                    // fingers have twisted since the zoom began.
                    inputRotateY = ZALVATIA.Math.MakeAngleBiPolar(touchAngle - initialRotateAngle) * Mathf.Rad2Deg;

                    Matrix4x4 rotationMatrix = new Matrix4x4();
                    // Turns the midpoint ray about the vertical axis by the gap between the target
                    // yaw and the current yaw, so the orbit position is computed for the target
                    // heading.
                    rotationMatrix.SetTRS(Vector3.zero, Quaternion.Euler(0.0f, inputRotateY - Camera3D.transform.eulerAngles.y, 0.0f), Vector3.one);
                    camRay.direction = rotationMatrix * camRay.direction;

                    // Places the camera cameraDistance back from the anchor along that turned ray,
                    // easing by 20 times deltaTime capped at 1.
                    Camera3D.transform.position = Vector3.Lerp(Camera3D.transform.position, touchTargetPosition - camRay.direction * cameraDistance, Mathf.Min(1.0f, 20.0f * Time.deltaTime));
                    float cameraPitch = (cameraDistance - minCameraDistance) / (maxCameraDistance - minCameraDistance);

                    Vector3 conservePos = Camera3D.transform.forward * cameraDistance;
                    Vector3 e = Camera3D.transform.eulerAngles;
                    // Yaw eases toward the target at the same rate; LerpAngle takes the shorter
                    // way round across 0/360.
                    e.y = Mathf.LerpAngle(e.y, inputRotateY, Mathf.Min(1.0f, 20.0f * Time.deltaTime));
                    Camera3D.transform.position -= Camera3D.transform.forward * cameraDistance - conservePos;
                    Camera3D.transform.eulerAngles = e;
                    cameraUserModified = true;
                }
            }
        }
    }

    private void InputZoomView_End(int nextMode)
    {

    }

    //-----------------------------------------------------
    // Camera Blend To
    //-----------------------------------------------------
    private void InputCameraBlendTo_Begin(int prevMode)
    {
        // Each blend starts from time zero.
        cameraBlendTime = 0.0f;
    }

    private void InputCameraBlendTo_Update()
    {
        UnityEngine.Camera cam = this.Camera3D;
        if (cam == null)
        {
            return;
        }

        // Increment blend time
        cameraBlendTime += Time.deltaTime;
        // Clamped so the final frame lands exactly on the target.
        cameraBlendTime = Mathf.Min(cameraBlendTime, cameraBlendTimeMax);

        // Interpolation member vars
        float blendInterp = ZALVATIA.EasingFunctions.QuadEaseInOut(cameraBlendTime, 0.0f, 1.0f, cameraBlendTimeMax);
        // The eased weight moves the pivot from the source look-at point to the target one and
        // blends distance and rotation. The camera is then placed that distance behind the pivot
        // along the blended forward. At weight 0 this gives blendSourcePos, so the blend starts
        // without a jump, and the camera swings around the pivot rather than sliding in a straight
        // line.
        Vector3 cameraSourcePosEnd = Vector3.Lerp(blendSourcePosEnd, blendTargetPosEnd, blendInterp);
        float cameraTargetDist = Mathf.Lerp(blendSourceDist, blendTargetDist, blendInterp);
        Quaternion cameraTargetRot = Quaternion.Slerp(blendSourceRot, blendTargetRot, blendInterp);

        Vector3 cameraTargetEyeDir = cameraTargetRot * Vector3.forward;

        cam.transform.position = cameraSourcePosEnd - cameraTargetEyeDir * cameraTargetDist;
        cam.transform.rotation = cameraTargetRot;

        // Reaching the full blend time returns to Inactive, which resets the idle timer.
        if (cameraBlendTime >= cameraBlendTimeMax)
        {
            SetLogicMode(TouchCameraControl.InputMode.Inactive);
        }
    }

    private void InputCameraBlendTo_End(int nextMode)
    {

    }
}
