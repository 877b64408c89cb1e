using UnityEngine;

/// <summary>
/// Base of the HUD's elements (the 2D in-game HUD, 3D text prompts, the level timer, the boss
/// health bar ...): HUDManager registers the objects of a HUD group that carry one under their
/// object's name, and finds, shows and hides them by that name.
/// </summary>
public class HUD_ElementBase : MonoBehaviour
{
}
