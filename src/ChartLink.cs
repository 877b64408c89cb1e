/*
 * Wraps a chart node or bar sprite. Factory methods instantiate the matching prefab, centre it on
 * a point or between two points, stretch bars to span their endpoints and parent them to the
 * canvas. Update then keeps the sprite's "_Dark" variant in step with isActive.
 */
using UnityEngine;

public sealed class ChartLink : ChartObject
{
   // Annoyingly the alternative to the bool is comparing the atlas sprite name.
   public bool isActive = false;
   UIImage uiImageTint;


   private ChartLink(UIElement uiRoot)
   {
      this.uiRoot = uiRoot;
      uiImageTint = this.uiRoot.GetComponent<UIImage>();
   }


   public static ChartLink NewNode(UICanvas uiCanvas, Vector2 canvasPos)
   {
      GameObject link_go = GameObject.Instantiate( MonoSingleton<MenuController>.Instance.uiPrefabs.prefabAttributeChartNode );
      ChartLink link_link = new ChartLink( link_go.GetComponent<UIElement>() );
      link_link.SetOffset( canvasPos );

      uiCanvas.AddChild( link_link.uiRoot );

      return link_link;
   }


   public static ChartLink NewHorizontalBar(UICanvas uiCanvas, Vector2 canvasPosStart, Vector2 canvasPosEnd)
   {
      GameObject link_go = GameObject.Instantiate( MonoSingleton<MenuController>.Instance.uiPrefabs.prefabAttributeChartBarH );
      ChartLink link_link = new ChartLink( link_go.GetComponent<UIElement>() );
      link_link.SetOffset( ( canvasPosStart + canvasPosEnd ) * 0.5f );
      // Stretches the bar so its width covers the gap between endpoints; for example, points 150
      // apart with a 10-wide sprite at scalar 1 give a scale of 15.
      link_link.uiRoot.Scale = new Vector2( ( canvasPosEnd.x - canvasPosStart.x ) / ( link_link.uiRoot.Width * UIManager.DefinitionScalar ), 1 );

      uiCanvas.AddChild( link_link.uiRoot );

      return link_link;
   }


   public static ChartLink NewVerticalBar(UICanvas uiCanvas, Vector2 canvasPosStart, Vector2 canvasPosEnd)
   {
      GameObject link_go = GameObject.Instantiate( MonoSingleton<MenuController>.Instance.uiPrefabs.prefabAttributeChartBarV );
      ChartLink link_link = new ChartLink( link_go.GetComponent<UIElement>() );
      link_link.SetOffset( ( canvasPosStart + canvasPosEnd ) * 0.5f );
      link_link.uiRoot.Scale = new Vector2( 1, ( canvasPosEnd.y - canvasPosStart.y ) / ( link_link.uiRoot.Height * UIManager.DefinitionScalar ) );

      uiCanvas.AddChild( link_link.uiRoot );

      return link_link;
   }


   /// <summary>
   /// The sprite is renamed only when its name and isActive disagree, so repeated calls change
   /// nothing once they match; Substring removes the five characters of "_Dark".
   /// </summary>
   public void Update()
   {
      if ( uiImageTint.AtlasSprite.EndsWith( "_Dark" ) )
      {
         if ( isActive )
         {
            uiImageTint.AtlasSprite = uiImageTint.AtlasSprite.Substring( 0, uiImageTint.AtlasSprite.Length-5 );
         }
      }
      else
      {
         if ( isActive == false )
         {
            uiImageTint.AtlasSprite = uiImageTint.AtlasSprite + "_Dark";
         }
      }
   }
}
