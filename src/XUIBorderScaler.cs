/*
 * Component with serialized RectOffset border defaults for several named parts and an initialised
 * flag; it holds data only.
 */
using UnityEngine;

public class XUIBorderScaler : MonoBehaviour
{
  public RectOffset defaultBorderMain;
  public RectOffset defaultBorderOverlay;
  public RectOffset defaultBorderCardBackground;
  public RectOffset defaultBorderShadow;
  public RectOffset defaultBorderHighlight;
  public RectOffset defaultBorderXPBarFG;
  public RectOffset defaultBorderBottomBG;
  public bool initialised;
}
