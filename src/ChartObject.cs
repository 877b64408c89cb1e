/*
 * Holds a UI element and places it so its centre, not its corner, lands on a given point.
 */
using UnityEngine;

public class ChartObject
{
   // Visual components
   public UIElement uiRoot;


   public void SetOffset(Vector2 offset)
   {
      uiRoot.OffsetX = offset.x - uiRoot.Width * UIManager.DefinitionScalar * 0.5f;
      uiRoot.OffsetY = offset.y - uiRoot.Height * UIManager.DefinitionScalar * 0.5f;
   }
}
