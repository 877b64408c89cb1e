/*
 * Drives a zoomed sniper-scope view through four modes held in a LogicControllerBase that Update
 * ticks every frame. ActivateScopeCamera moves Inactive to Entering, where the camera's pose, FOV
 * and culling mask are saved and the camera is snapped to a fire point and narrowed toward
 * targetFOV. Entering switches to Active once the FOV is close enough. DeactivateScopeCamera
 * starts Exiting, which widens the FOV back and then restores the saved state. While entering,
 * active or exiting, the camera rotation is rebuilt each frame from a starting rotation, a sine
 * wobble, an accumulated aim adjustment and a blended recoil animation.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0168

public sealed class ScopeCamera : MonoBehaviour 
{
  //
  // Modes
  //
  enum ScopeMode
  {
    Inactive,
    Entering,
    Active,
    Exiting
  }

  /// <summary>
  /// Each ScopeMode value is registered with this controller alongside its start, update and end
  /// handlers.
  /// </summary>
  public LogicControllerBase logicController = new LogicControllerBase();

  //
  // Handy camera
  //
  public Camera           camera;

  //
  // Position
  //
  public Vector3          vInitialWorldLookAtPosition = Vector3.zero;

  // 
  // camera settings
  //
  private Vector3						vPreviousCamPos;
  /// <summary>
  /// These four values are captured in Entering_Start and written back in
  /// HandleDeactivateScopeCamera.
  /// </summary>
  private Quaternion				qPreviousCamRot;
  private float							vPreviousFOV;
  private int								previousCullingMask;

  //
  // Zoom settings
  //
  public float              targetFOV                 = 4.0f;
  /// <summary>
  /// The tolerance is relative to the goal FOV: with a targetFOV of 4 and 0.05, anything within 0.2
  /// degrees counts as reached.
  /// </summary>
  public float              reachedFOVTolerance       = 0.05f;
  /// <summary>
  /// This is the fraction of the remaining gap closed per frame, not per second; going from 60
  /// toward 4 at 0.1, the first frame moves to 54.4.
  /// </summary>
  public float              FOVInterpRate             = 0.1f;
  public float              FOVInterpRateOut          = 0.1f;
  /// <summary>
  /// Passed to LogicModeTimeElapsed in Exiting_Update before the FOV starts returning.
  /// </summary>
  public float              zoomOutInitialDelay       = 0.5f;

  //
  // Deceleration
  // (on movement)
  //
  public bool               resetOnStart              = false;
  /// <summary>
  /// Over decelerateDuration seconds the wobble rate slides from 1 down to decelerateMinSpeed;
  /// halfway through, with a minimum of 0.1, it is 0.55.
  /// </summary>
  public float              decelerateDuration        = 1.0f;
  private float             decelerationTime;
  public float              decelerateMinSpeed        = 0.1f;

  //
  // Stability
  //
  public float              stabilityDuration         = 0.0f;
  /// <summary>
  /// A stabilityDuration of 0 turns off the amplitude falloff.
  /// </summary>
  private float             stabilityTime;
  public float              stabilityMin              = 0.1f;

  //
  // Camera recoil
  //
  public Animation[]				recoilCameraAnim;
  /// <summary>
  /// Start overwrites both arrays with empty two-element arrays, so any values set before then are
  /// discarded.
  /// </summary>
  public string[]           recoilClipName;
  /// <summary>
  /// This is the Slerp weight between the two recoil clones. Fire moves it by 0.25 to 0.75 and
  /// wraps it, so 1.0 plus 0.5 becomes 0.5.
  /// </summary>
  public float              recoilRandomator          = 1.0f;
  public float              recoilAmount              = 1.0f;

  //
  // Checker variable
  //
  bool                     readyToFire               = false;

  //
  // Wobble settings
  //
  public bool               useWobble                = true;
  public float              amplitudeScale            = 1.0f;
  public float              rateScale                 = 1.0f;

  //
  // Aimer machine
  //
  public float              aimAdjustMaxAmount        = 5.0f;
  public float              aimAdjustSpeed            = 0.1f;
  /// <summary>
  /// Captured once on entry; the wobble, aim and recoil rotations are multiplied onto it every
  /// frame.
  /// </summary>
  private Quaternion        qStartingRot;
  private Quaternion        qWobble;
  private Quaternion        qRecoil;
  private Quaternion        qAimAdjust;

  //
  // Wobble settings
  //
  public List<WobbleWave>   wobbleUD                  = new List<WobbleWave>();
  public List<WobbleWave>   wobbleLR                  = new List<WobbleWave>();

  //
  // Main player position, so we can check bounding range when we want to
  //
  public GameObject         mainPlayer;

  /// <summary>
  /// Set in Entering_Start and cleared in HandleDeactivateScopeCamera; while it is set,
  /// ActivateScopeCamera refuses to activate.
  /// </summary>
  bool                      inZoom                    = false;

  public float              autoExitTime              = 5.0f;

  public bool IsReadyToFire()
  {
    return readyToFire;
  }

  //
  // Adds all the modes
  //
  private void RegisterLogicModes()
  {
    if (logicController != null)
    {
      logicController.RegisterLogicMode((int)ScopeMode.Inactive, Inactive_Start, Inactive_Update, Inactive_End, null);
      logicController.RegisterLogicMode((int)ScopeMode.Entering, Entering_Start, Entering_Update, Entering_End, null);
      logicController.RegisterLogicMode((int)ScopeMode.Active, Active_Start, Active_Update, Active_End, null);
      logicController.RegisterLogicMode((int)ScopeMode.Exiting, Exiting_Start, Exiting_Update, Exiting_End, null);
    }
  }

  //
  //
  //
  void Start() 
  {
    // Modes must be registered before the first SetLogicMode call.
    inZoom                = false;

    RegisterLogicModes();

    logicController.SetLogicMode((int)ScopeMode.Inactive);

    // create our recoil slots
    recoilCameraAnim = new Animation[2];
    recoilClipName = new string[2];
  }

  //
  // Grab our camera
  //
  void Awake()
  {
    // Awake runs before Start, so the camera is resolved before any mode is set; if this object
    // has no Camera component, Camera.main is used.
    camera = transform.GetComponent<Camera>();
    if (camera == null)
      camera = Camera.main;
  }

  //
  //
  //
  void Update ()
  {
    logicController.UpdateController();
  }

  //
  // just copies the settings, doesn't do anything weird
  //
  public void SetCameraRecoilAnimations(Animation recoilAnim)
  {
    // Only the first call takes effect; once slot 0 holds a clone, later calls return early.
    if (recoilCameraAnim[0] != null)
      return;

    int counter = 0;
    // Copies the names of the first two animation states, which Fire plays on slots 0 and 1.
    foreach(AnimationState curState in recoilAnim)
    {
      if (counter == 0 || counter == 1)
        recoilClipName[counter] = curState.name;
      ++counter;
    }

    if (recoilAnim)
    {
      // 0 = from resting
      // 1 = from other recoil

      for (int i = 0; i < 2; ++i)
      {
        // Each clone is parented to this transform with an identity local pose, so its
        // localRotation reflects only the animation.
        recoilCameraAnim[i] = Animation.Instantiate(recoilAnim);
        if (recoilCameraAnim[i])
        {
          recoilCameraAnim[i].transform.parent              = transform;
          recoilCameraAnim[i].transform.rotation            = Quaternion.identity;
          recoilCameraAnim[i].transform.position            = Vector3.zero;
          recoilCameraAnim[i].transform.localRotation       = Quaternion.identity;
          recoilCameraAnim[i].transform.localPosition       = Vector3.zero;
        }
      }
    }
  }

  //
  // plays the anim
  //
  private void UpdateCameraRecoil()
  {
    Quaternion restingRot = Quaternion.identity;
    // With no recoil clone, the recoil rotation is identity.
    if (recoilCameraAnim[0] == null)
    {
      qRecoil = restingRot;
      return;
    }

    qRecoil = recoilCameraAnim[0].transform.localRotation;
    if (recoilCameraAnim[1])
      qRecoil = Quaternion.Slerp(qRecoil, recoilCameraAnim[1].transform.localRotation, recoilRandomator);

    // Scales the blended recoil from identity: a recoilAmount of 0 removes it and 1 applies it
    // fully.
    qRecoil = Quaternion.Slerp(restingRot, qRecoil, recoilAmount);
  }

  //
  // moves the camera around very slightly
  //
  private void UpdateCameraWobble()
  {
    // we shouldn't wobble at all :)
    if (!useWobble)
      return;

    // This point is reached only when useWobble is on; otherwise the method returns before any of
    // this, and the camera rotation, including aim and recoil, is not rewritten here.
    UpdateCameraRecoil();

    //
    // Work out deceleration
    //
    float decelerationSpeedModifier = 1.0f;
    if (decelerateDuration > 0.0f)
    {
      float decelerateRatio = decelerationTime / decelerateDuration;
      decelerateRatio                   = Mathf.Clamp(decelerateRatio, 0.0f, 1.0f);
      // The ratio is read before decelerationTime advances, so the first frame after activation
      // runs at full speed.
      decelerationSpeedModifier         = Mathf.Lerp(1.0f, decelerateMinSpeed, decelerateRatio);

      decelerationTime += Time.deltaTime;
    }
    
    //
    // work out our stability
    //
    float stabilitySpeedModifier = 1.0f;
    if (stabilityDuration > 0)
    {
      float stabilityRatio = stabilityTime / stabilityDuration;
      stabilityRatio = Mathf.Clamp(stabilityRatio, 0, 1);
      stabilitySpeedModifier = Mathf.Lerp(1.0f, stabilityMin, stabilityRatio);

      stabilityTime += Time.deltaTime;
    }

    //
    // up/down
    //
    float UDAdjustment = 0.0f;
    if (wobbleUD != null)
    {
      foreach(var wave in wobbleUD)
      {
        // The wave outputs are summed, and deceleration slows each wave's phase advance without
        // changing its amplitude.
        UDAdjustment += wave.Update(rateScale * decelerationSpeedModifier);
      }
    }

    //
    // left/right
    //
    float LRAdjustment = 0.0f;
    if (wobbleLR != null)
    {
      foreach(var wave in wobbleLR)
      {
        LRAdjustment += wave.Update(rateScale * decelerationSpeedModifier);
      }
    }

    //
    // now just make sure our speeds drop off as we go
    //
    qWobble = Quaternion.LookRotation(new Vector3(LRAdjustment * amplitudeScale * stabilitySpeedModifier,
                                                  UDAdjustment * amplitudeScale * stabilitySpeedModifier,
                                                  100));

    // The wobble offsets sit against a forward value of 100, so they stay small angles; an LR of 1
    // tilts by about 0.57 degrees. Each factor applies in the frame of the one before it.
    camera.transform.rotation = qStartingRot * 
                                qWobble * 
                                qAimAdjust * 
                                qRecoil;
  }

  //
  // Justs rotates the aiming thing better hopefully
  //
  public void AdjustAiming(Vector3 vAimDirectionNormalised)
  {
    // Negating y turns upward input into a negative X rotation, which pitches the camera up.
    vAimDirectionNormalised *= aimAdjustSpeed;

    qAimAdjust *= Quaternion.Euler(-vAimDirectionNormalised.y, vAimDirectionNormalised.x, 0);
    // This clamps the accumulated offset: at 10 degrees with a maximum of 5, a Slerp at 0.5 pulls
    // it back to 5 degrees.
    float returnedAngle = Mathf.Abs(Quaternion.Angle(qAimAdjust, Quaternion.identity));
    if (returnedAngle > aimAdjustMaxAmount)
    {
      float clippedAngle = aimAdjustMaxAmount / returnedAngle;
      qAimAdjust = Quaternion.Slerp(Quaternion.identity, qAimAdjust, clippedAngle);
    }
  }

  //
  // Turns our camera on with our settings
  //
  public bool ActivateScopeCamera(Camera activeCamera = null)
  {
    readyToFire                 = false;

    // A camera passed in replaces the stored one even when activation then fails.
    if (activeCamera != null)
      camera = activeCamera;

    if (camera == null)
      return false;

    //
    // are we already in zoom?
    // to be safe, we fudge it for now until we only call this on our main character
    //
    if (inZoom)
      return false;

    //
    // if we don't have a player, we can't do this
    //
    if (mainPlayer == null)
      return false;

    // Entering_Start reads vInitialWorldLookAtPosition, so that value, for example from
    // CalculateDefaultInitialLookAtPosition, needs to be set before this call.
    logicController.SetLogicMode((int)ScopeMode.Entering);

    // reset our wobblers
    //
    if (resetOnStart)
    {
      if (wobbleUD != null)
      {
        foreach(var wave in wobbleUD)
        {
          wave.ResetTimer();
        }
      }

      if (wobbleLR != null)
      {
        foreach(var wave in wobbleLR)
        {
          wave.ResetTimer();
        }
      }
    }

    // our deceleration and stability time
    decelerationTime            = 0.0f;
    // Zeroing these restarts the deceleration and stability ramps, so each entry begins with full
    // wobble.
    stabilityTime               = 0.0f;

    return true;
  }

  bool HandleDeactivateScopeCamera()
  {
    // Returning here skips restoring the camera and clearing inZoom.
    if (camera == null)
      return false;

    // turn off reticule
    HUDManager.Show("HUD_ScopeReticule", false, true);

    // turn off exit button
    HUDManager.Show("HUD_SniperExitButton", false, true);

    // switch back our old values
    camera.transform.position   = vPreviousCamPos;
    camera.transform.rotation   = qPreviousCamRot;
    camera.fieldOfView          = vPreviousFOV;
    camera.cullingMask          = previousCullingMask;

    inZoom                      = false;

    return true;
  }
  //
  // whether we are in zoom mode or not
  //
  public bool InZoom()
  {
    return inZoom;
  }

  //
  // called when we shoot
  //
  public void Fire()
  {
    recoilRandomator += UnityEngine.Random.Range(0.25f, 0.75f);
    if (recoilRandomator > 1.0f)
      recoilRandomator -= 1.0f;

    // Stopping first restarts the clip from its beginning even when a previous shot is still
    // playing.
    for (int i = 0; i < 2; ++i)
    {
      if (recoilCameraAnim[i])
      {
        recoilCameraAnim[i].Stop();
        recoilCameraAnim[i].Play(recoilClipName[i], PlayMode.StopAll);
      }
    }
  }

  //
  // Turns to our initial values
  //
  public bool DeactivateScopeCamera()
  {
    if (camera == null)
      return false;

    // Only Entering and Active move to Exiting; a call in any other mode changes nothing but still
    // returns true.
    if (logicController.GetLogicMode() == (int)ScopeMode.Entering ||
      logicController.GetLogicMode() == (int)ScopeMode.Active)
    {
      logicController.SetLogicMode((int)ScopeMode.Exiting);
    }

    return true;
  }

  //
  // basically empty
  // (dont change our field of vision type stuff here)
  //
  private void Inactive_Start(int PrevMode)
  {
  }

  //
  //
  //
  private void Inactive_Update()
  {

  }

  private void Inactive_End(int NextMode)
  {

  }

  //
  // wahey
  //
  public void CalculateDefaultInitialLookAtPosition()
  {
    Ray ray = camera.ScreenPointToRay(Input.mousePosition);
    // Defaults to a point 50 units along the ray through the mouse, used when the raycast hits
    // nothing.
    vInitialWorldLookAtPosition = ray.origin + (ray.direction * 50);

    // The raycast tests every layer except layer 18.
    int bitMask = ~(1 << 18);
    RaycastHit rayHit;
    if (Physics.Raycast(ray.origin, ray.direction, out rayHit, Mathf.Infinity, bitMask))
    {
      vInitialWorldLookAtPosition = rayHit.point;
    }
  }

  private void Entering_Start(int PrevMode)
  {
    // grab its initial position
    Vector3 vTargetLookAt = vInitialWorldLookAtPosition;
    
    // record our previous positions
    vPreviousCamPos                   = camera.transform.position;
    qPreviousCamRot                   = camera.transform.rotation;
    vPreviousFOV                      = camera.fieldOfView;
    previousCullingMask               = camera.cullingMask;

    // need a very specific point when we shift...
    GameObject targetObject           = Helper.FindInChildren(mainPlayer, "BlendFromCoverFirePoint");
    // Requires mainPlayer to have a descendant named "BlendFromCoverFirePoint".
    camera.transform.position         = targetObject.transform.position;

    // we want to snap the camera in place
    camera.transform.LookAt(vTargetLookAt);

    // store our value as the starting for our wobbling
    qStartingRot = camera.transform.rotation;

    // hide the player from the scope view
    int playerID = LayerMask.NameToLayer("Player");
    // Removes only the Player layer bit from the saved mask; the full mask is restored on exit.
    camera.cullingMask = previousCullingMask & ~(1 << playerID);

    // turn on reticule
    HUDManager.Show("HUD_ScopeReticule", true, true);

    // turn on exit button
    HUDManager.Show("HUD_SniperExitButton", true, true);

    inZoom = true;
    // The aim offset restarts at zero on every entry.
    qAimAdjust = Quaternion.identity;
  }

  private void Entering_Update()
  {
    // wobble
    UpdateCameraWobble();

    // move the camera back and forth
    camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, targetFOV, FOVInterpRate);

    // check if we have reached it
    readyToFire             = Mathf.Abs(targetFOV - camera.fieldOfView) < (targetFOV * reachedFOVTolerance);
    // readyToFire stays true through Active, since only ActivateScopeCamera clears it.
    if (readyToFire)
      logicController.SetLogicMode((int)ScopeMode.Active);
  }

  private void Entering_End(int NextMode)
  {

  }

  private void Active_Start(int PrevMode)
  {

  }

  /// <summary>
  /// The FOV is left where Entering stopped; only the rotation keeps updating.
  /// </summary>
  private void Active_Update()
  {
    // wobble
    UpdateCameraWobble();
  }

  private void Active_End(int NextMode)
  {

  }

  private void Exiting_Start(int PrevMode)
  {

  }

  private void Exiting_Update()
  {
    // wobble
    UpdateCameraWobble();
      
    // move the camera back and forth
    if (logicController.LogicModeTimeElapsed(zoomOutInitialDelay))
    {
      camera.fieldOfView                  = Mathf.Lerp(camera.fieldOfView, vPreviousFOV, FOVInterpRateOut);
      // The tolerance is relative to the saved FOV, for example 3 degrees at 60;
      // HandleDeactivateScopeCamera then sets the exact value.
      if (Mathf.Abs(vPreviousFOV - camera.fieldOfView) < (vPreviousFOV * reachedFOVTolerance))
      {
        logicController.SetLogicMode((int)ScopeMode.Inactive);
      }
    }
  }

  private void Exiting_End(int NextMode)
  {
    // wahey
    HandleDeactivateScopeCamera();
  }

  /// <summary>
  /// GUI calls are valid only inside OnGUI, so this must be called from there. Controls stack
  /// upward from the bottom; at a screen height of 1080, rows are 54 pixels and the first slider
  /// sits at y=1026.
  /// </summary>
  public void PerformOnGUI()
  {
    int textHeight = Screen.height / 20;
    int textWidth = Screen.width * 9 / 10;

    int rectHeight = (Screen.height / 2) / 10;

    int x = rectHeight;
    int y = ((Screen.height - (rectHeight)));

    // The sliders edit the live wobble amplitude (0 to 2) and rate (0 to 5) directly.
    amplitudeScale = GUI.HorizontalSlider(new Rect(x, y, textWidth, rectHeight), amplitudeScale, 0, 2);
    y = y - textHeight;
    GUI.Label(new Rect(x, y, textWidth, rectHeight), "Wobble Amount "+ amplitudeScale);
    y = y - textHeight;

    rateScale = GUI.HorizontalSlider(new Rect(x, y, textWidth, rectHeight), rateScale, 0, 5);
    y = y - textHeight;
    GUI.Label(new Rect(x, y, textWidth, rectHeight), "Wobble Rate " + rateScale);
    y = y - textHeight;
  }
}
