/*
 * Draws one tutorial arrow that points at a UI element chosen through static calls. Track, Track3D
 * and TrackBetween write the target and layout settings into static fields and enable the bounce
 * timeline controller; Remove clears the target and disables it. Each frame, Update reads those
 * fields, handles the show delay and grow-in, and places, layers and orders the arrow beside the
 * target. The fields are static, so all instances share one target, and Start must run first to
 * find the image and bounce thread.
 */
using UnityEngine;

public class UITutorialArrow : MonoBehaviour
{
  private UIElement uiThis;
  
  /// <summary>
  /// Primary target; null means no arrow. Update also clears it whenever position is None.
  /// </summary>
  private static UIElement uiElementToTrack = null;
  /// <summary>
  /// End point of the AboveMoving slide. Only TrackBetween writes it, so Track and Track3D leave
  /// the previous value.
  /// </summary>
  private static UIElement uiElementToTrack2 = null;
  private static Position position = Position.None;
  private static ZTrack zTrack = ZTrack.Absolute;
  private static int zOffset = 0;
  /// <summary>
  /// Public switch copied onto the image by Update; any value but Visible keeps the arrow hidden
  /// and makes IsActive false.
  /// </summary>
  public static UIElement.VisibilityType visibility = UIElement.VisibilityType.Visible;
  public static Color color = Color.white;
  private static int layer = 0;
  private static Vector2 pivot = new Vector2(0.5f, 0.5f);
  private static bool is3DArrow = false;
  private static Vector2 scaleUnit = new Vector2(1f, 1f);
  private static Vector2 scaleInverseX = new Vector2(-1f, 1f);
  private static Vector3 rotationZ0 = new Vector3(0f, 0f, 0f);
  private static Vector3 rotationZ90 = new Vector3(0f, 0f, 90f);
  private static Vector3 rotationZ135 = new Vector3(0f, 0f, 135f);
  private static Vector3 rotationZ180 = new Vector3(0f, 0f, 180f);
  private static Vector3 rotationZ225 = new Vector3(0f, 0f, 225f);
  private static Vector3 rotationZ270 = new Vector3(0f, 0f, 270f);
  private static float moveT = 0f;
  private static ZALVATIA.TimelineThread bounceThread = null;
  private static UIImage uiImage = null;
  /// <summary>
  /// Seconds left before a hidden image may be shown. Update re-arms it at 0.5 while the arrow is
  /// shown or suppressed, so the delay applies when the image next becomes hidden.
  /// </summary>
  private static float fadeInTimer = 1f;
  private static float scaleIn = 1f;
  public static bool isTrackingBottomStrip = false;
  
  public static void Track(UIElement element, Position position, ZTrack zTrack, int zOffset, string layerName = "EPSUI")
  {
    // Only a new target restarts the grow-in, so re-tracking the same element does not shrink and
    // regrow the arrow; Track3D and TrackBetween never reset it.
    if (element != uiElementToTrack)
      scaleIn = 0f;

    uiElementToTrack = element;
    UITutorialArrow.position = position;
    UITutorialArrow.zTrack = zTrack;
    UITutorialArrow.zOffset = zOffset;
    UITutorialArrow.scaleUnit = Vector2.one;
    UITutorialArrow.pivot = new Vector2(0.5f, 0.5f);
    UITutorialArrow.color = Color.white;
    UITutorialArrow.layer = LayerMask.NameToLayer(layerName);
    UITutorialArrow.is3DArrow = false;
    UITutorialArrow.isTrackingBottomStrip = false;
    fadeInTimer = 0f;

    // The controller is reached through bounceThread, which stays null until Start, so an earlier
    // call only stores the settings.
    ZALVATIA.TimelineController controller = UITutorialArrow.GetTimelineController();
    if (controller != null)
      controller.enabled = true;
  }

  public static void Track3D(UIElement element, Position position, ZTrack zTrack, int zOffset, float scale, Vector2 pivot, string layerName = "EPSUI")
  {
    uiElementToTrack = element;
    UITutorialArrow.position = position;
    UITutorialArrow.zTrack = zTrack;
    UITutorialArrow.zOffset = zOffset;
    UITutorialArrow.scaleUnit = new Vector2(scale, scale);
    UITutorialArrow.pivot = pivot;
    UITutorialArrow.color = Color.white;
    UITutorialArrow.layer = LayerMask.NameToLayer(layerName);
    UITutorialArrow.is3DArrow = true;
    fadeInTimer = 0f;
    isTrackingBottomStrip = false;

    ZALVATIA.TimelineController controller = UITutorialArrow.GetTimelineController();
    if (controller != null)
      controller.enabled = true;
  }

  public static void TrackBetween(UIElement element1, UIElement element2, Position position, ZTrack zTrack, int zOffset, string layerName = "EPSUI")
  {
    uiElementToTrack = element1;
    uiElementToTrack2 = element2;
    UITutorialArrow.position = position;
    UITutorialArrow.zTrack = zTrack;
    UITutorialArrow.zOffset = zOffset;
    UITutorialArrow.scaleUnit = Vector2.one;
    UITutorialArrow.pivot = new Vector2(0.5f, 0.5f);
    UITutorialArrow.color = Color.white;
    UITutorialArrow.layer = LayerMask.NameToLayer(layerName);
    UITutorialArrow.is3DArrow = false;
    UITutorialArrow.moveT = 0f;
    fadeInTimer = 0f;
    UITutorialArrow.isTrackingBottomStrip = false;

    ZALVATIA.TimelineController controller = UITutorialArrow.GetTimelineController();
    if (controller != null)
      controller.enabled = true;
  }

  /// <summary>
  /// Like the Track methods, this skips the controller if no instance has run Start.
  /// </summary>
  public static void Remove()
  {
    // Update then finds no target, hides and deactivates the image and resets the grow-in.
    uiElementToTrack = null;
    position = Position.None;
    UITutorialArrow.isTrackingBottomStrip = false;
    ZALVATIA.TimelineController controller = UITutorialArrow.GetTimelineController();
    if (controller != null)
      controller.enabled = false;
  }

  public static bool Is3DArrow()
  {
    return UITutorialArrow.is3DArrow;
  }
  
  public static bool IsActive()
  {
    // Position is not checked, so a target with position None counts as active until the next
    // Update clears it.
    return uiElementToTrack != null && visibility == UIElement.VisibilityType.Visible;
  }

  public static string TrackElementName()
  {
    if (IsActive())
      return uiElementToTrack.name;

    return string.Empty;
  }

  public static void SetLayer(Layers layer)
  {
    // Uses the enum's numeric value as the layer index; the next Track call replaces it with a
    // layer looked up by name.
    UITutorialArrow.layer = (int)layer;
  }

  void Start()
  {
    this.uiThis = gameObject.GetComponent<UIElement>();
    UITutorialArrow.bounceThread = Helper.FindInChildren<ZALVATIA.TimelineThread>(gameObject, "Timeline Thread");
    UITutorialArrow.uiImage = Helper.FindInChildren<UIImage>(gameObject, "Image");
    uiImage.gameObject.SetActive(false);
    // The arrow starts hidden with its bounce animation stopped until a Track call enables it.
    UITutorialArrow.GetTimelineController().enabled = false;
  }
  public static void OnMenuModeChanged()
  {
    // Caps a pending show delay at 0.1 seconds so a delayed arrow appears soon after a menu
    // switch; shorter delays stay.
    if (fadeInTimer > 0.1f)
      fadeInTimer = 0.1f;
  }

  public static float GetAnimationHeight()
  {
    // Maps the bounce thread's local y to a height factor: y of 0 gives 1, y of 0.015 gives 0.5.
    // Needs bounceThread, so call only after Start.
    return 1f - UITutorialArrow.bounceThread.transform.localPosition.y * 33.333336f;
  }

  public static ZALVATIA.TimelineController GetTimelineController()
  {
    if (UITutorialArrow.bounceThread != null && UITutorialArrow.bounceThread.transform != null && UITutorialArrow.bounceThread.transform.parent != null)
      return UITutorialArrow.bounceThread.transform.parent.GetComponent<ZALVATIA.TimelineController>();
    return null;
  }

  public static void SetFadeInTimer(float timer)
  {
    fadeInTimer = timer;
    uiImage.Visibility = UIElement.VisibilityType.Hidden;
  }

  void Update()
  {
    if (uiImage == null)
    {
      scaleIn = 0f;
      return;
    }
    bool shouldShow = uiElementToTrack != null && position != Position.None;
    // Delay path, taken only while the image is hidden but should show. During the countdown
    // scaleIn stays 0, so the grow-in starts after the delay.
    if (uiImage.Visibility == UIElement.VisibilityType.Hidden && visibility == UIElement.VisibilityType.Visible && shouldShow)
    {
      if (fadeInTimer > 0f)
      {
        fadeInTimer -= Time.deltaTime;
        scaleIn = 0f;
      }
      else
      {
        uiImage.Visibility = visibility;
      }
    }
    else
    {
      // Example: with public visibility Hidden and a target set, this hides the image; when
      // visibility returns to Visible, the branch above waits 0.5 seconds before showing it.
      fadeInTimer = 0.5f;
      if (shouldShow)
        uiImage.Visibility = visibility;
    }

    uiImage.TintColour = color;
    // Position None clears the target too, so a Track call must set both again.
    if (!shouldShow)
    {
      uiElementToTrack = null;
      position = Position.None;
      uiImage.Visibility = UIElement.VisibilityType.Hidden;
      uiImage.gameObject.SetActive(false);
      scaleIn = 0f;
    }
    else if (uiElementToTrack.gameObject.activeInHierarchy && uiElementToTrack.Visibility == UIElement.VisibilityType.Visible)
    {
      if (scaleIn < 1f)
        scaleIn = Mathf.Min(1f, scaleIn + Time.deltaTime * 4f);  

      Rect uiElementRect = UIUtility.CalculateRenderRect(uiElementToTrack);
      uiElementRect.height = Mathf.Abs(uiElementRect.height);
      Rect rect = UIUtility.CalculateRenderRect(uiImage);
      rect.height = Mathf.Abs(rect.height);
      rect.width = Mathf.Abs(rect.width);
      if (uiThis == null)
        return;

      // Each case offsets the arrow from the target's centre or an edge by fractions of the
      // arrow's size and sets rotation and mirroring. Example for Above: centre (200, 300) and
      // arrow 40 by 60 give offset (180, 240). Every named Position but None has a case, and None
      // never reaches here.
      switch (position)
      {
        case Position.Above:
          uiThis.OffsetX = uiElementRect.center.x - rect.width * 0.5f;
          uiThis.OffsetY = uiElementRect.center.y - rect.height * 1f;
          uiThis.Rotation = rotationZ0;
          uiThis.Scale = scaleUnit;
          break;
        case Position.Below:
          uiThis.OffsetX = uiElementRect.center.x;
          uiThis.OffsetY = uiElementRect.center.y + rect.height * 0.75f;
          uiThis.Rotation = rotationZ180;
          uiThis.Scale = scaleUnit;
          break;
        case Position.AboveMoving:
          if (uiImage.Visibility == UIElement.VisibilityType.Visible)
          {
            moveT += Time.deltaTime;
            while (moveT > 1f)
              moveT -= 1f;
          }
          // Blends with pauses at both ends: moveT below 1/6 gives 0 and the arrow rests on the
          // first target, 1/6 to 5/6 moves linearly, above 5/6 gives 1 and it rests on the second.
          float t = moveT * 1.5f - 0.25f;
          t = Mathf.Clamp(t, 0f, 1f);
          // Requires uiElementToTrack2, which only TrackBetween sets.
          Rect uiElementRect2 = UIUtility.CalculateRenderRect(uiElementToTrack2);
          uiElementRect2.height = Mathf.Abs(uiElementRect2.height);
          uiThis.OffsetX = uiElementRect2.center.x * t + uiElementRect.center.x * (1f - t) - rect.width * 0.5f;
          uiThis.OffsetY = uiElementRect2.center.y * t + uiElementRect.center.y * (1f - t) - rect.height * 1f;
          uiThis.Rotation = rotationZ0;
          uiThis.Scale = scaleUnit;
          break;
        case Position.AboveBorder:
          uiThis.OffsetX = uiElementRect.center.x - rect.width * 0.5f;
          uiThis.OffsetY = uiElementRect.yMin - rect.height * 1f;
          uiThis.Rotation = rotationZ0;
          uiThis.Scale = scaleUnit;
          break;
        case Position.AboveLeft:
          uiThis.OffsetX = uiElementRect.center.x - rect.width * 1f;
          uiThis.OffsetY = uiElementRect.center.y - rect.height * 1f;
          uiThis.Rotation = rotationZ135;
          uiThis.Scale = scaleUnit;
          break;
        case Position.AboveRight:
          uiThis.OffsetX = uiElementRect.center.x;
          uiThis.OffsetY = uiElementRect.center.y - rect.height * 1f;
          uiThis.Rotation = rotationZ225;
          uiThis.Scale = scaleInverseX;
          break;
        case Position.Left:
          uiThis.OffsetX = uiElementRect.center.x - rect.width * 1f;
          uiThis.OffsetY = uiElementRect.center.y - rect.height * 0.5f;
          uiThis.Rotation = rotationZ270;
          uiThis.Scale = scaleInverseX;
          break;
        case Position.LeftEdge:
          uiThis.OffsetX = uiElementRect.xMin - rect.width;
          uiThis.OffsetY = uiElementRect.center.y - rect.height * 0.5f;
          uiThis.Rotation = rotationZ270;
          uiThis.Scale = scaleInverseX;
          break;
        case Position.Right:
          uiThis.OffsetX = uiElementRect.center.x + rect.width * 0.5f;
          uiThis.OffsetY = uiElementRect.center.y - rect.height * 0.5f;
          uiThis.Rotation = rotationZ90;
          uiThis.Scale = scaleUnit;
          break;
        case Position.RightEdge:
          uiThis.OffsetX = uiElementRect.xMax + rect.width * 0.5f;
          uiThis.OffsetY = uiElementRect.center.y - rect.height * 0.5f;
          uiThis.Rotation = rotationZ90;
          uiThis.Scale = scaleUnit;
          break;
        case Position.BottomEdge:
          uiThis.OffsetX = uiElementRect.center.x - rect.width * 0.5f;
          uiThis.OffsetY = uiElementRect.yMax - rect.height * 1f;
          uiThis.Rotation = rotationZ0;
          uiThis.Scale = scaleUnit;
          break;
        default:
          break;
      }
      // Applies the grow-in: scale is multiplied and the offset moved back by half the missing
      // size. Example: scaleIn 0.5 and width 40 move OffsetX left by 10.
      uiThis.Scale *= scaleIn;
      uiThis.OffsetX -= (1f - scaleIn) * (rect.width * 0.5f);
      uiThis.OffsetY -= (1f - scaleIn) * (rect.height * 0.5f);

      // Relative derives the index from the target's rounded world z: z of 5.4 with zOffset 2
      // gives -5 + 2 = -3.
      switch (zTrack)
      {
        case ZTrack.Absolute:
          uiThis.ZIndex = zOffset;
          break;
        case ZTrack.Relative:
          uiThis.ZIndex = -Mathf.RoundToInt(uiElementToTrack.transform.position.z) + zOffset;
          break;
        default:
          break;
      }
      uiThis.Pivot = pivot;
      Vector3 r = uiThis.Rotation;
      uiThis.Rotation = r;
      if (uiImage.gameObject == null)
        return;
      Helper.SetLayer(uiThis.gameObject, UITutorialArrow.layer, true);
      uiImage.gameObject.SetActive(true);
      // 3D arrows overwrite the Position offsets, grow-in shift included, with the projected
      // point; with no map camera the offsets above stay. Screen y counts from the bottom, so it
      // is flipped: height 1080, y 400 and arrow height 50 give OffsetY 620.
      if (is3DArrow)
      {
        Camera camera = MenuController.GetMap3DCamera();
        if (camera != null)
        {
          Vector3 screenPoint = camera.WorldToScreenPoint(uiElementToTrack.gameObject.transform.position);
          uiThis.OffsetX = screenPoint.x - rect.width * 0.5f;
          uiThis.OffsetY = -screenPoint.y + Screen.height - rect.height * 1.2f;
        }
      }
    }
    else
    {
      uiImage.gameObject.SetActive(false);
      scaleIn = 0f;
    }
  }

  public enum Position
  {
    None,
    Above,
    AboveBorder,
    AboveLeft,
    AboveRight,
    AboveMoving,
    Below,
    Left,
    LeftEdge,
    Right,
    RightEdge,
    BottomEdge
  }

  public enum ZTrack
  {
    Absolute,
    Relative
  }
}
