using System.Collections.Generic;
using UnityEngine;

public class ChartCardData
{
   // Chart/link data
   public uint row;
   public uint column;
   /// <summary>
   /// Each entry pairs a level key with a path array in the format read by ChartCanvas.AddCard.
   /// </summary>
   public List<KeyValuePair<uint, int[]>> links = new List<KeyValuePair<uint, int[]>>();

   // Display variables
   public float scale;
   public bool isActive;


   public ChartCardData(uint row, uint column, float scale = 1)
   {
      this.row = row;
      this.column = column;
      this.scale = scale;
      this.isActive = true;
   }

   /// <summary>
   /// Adds a link path keyed by the given level, if the path is not empty.
   /// </summary>
   public void AddLinks(int[] links, uint minlevel = 0)
   {
      if ( links != null && links.Length > 0 )
      {
         this.links.Add( new KeyValuePair<uint, int[]>( minlevel, links ) );
      }
   }

   /// <summary>
   /// Overwrites all links.
   /// </summary>
   public void SetLinks(List<KeyValuePair<uint, int[]>> links)
   {
      // Copies the list, so later changes to the caller's list are not seen, but the arrays inside
      // are shared.
      this.links = new List<KeyValuePair<uint, int[]>>( links );
   }
}


public class ChartCard : ChartObject
{
   // Chart/link data
   public ChartCardData cardData; // Use sparingly!
   public List<KeyValuePair<uint, List<ChartLink>>> links = new List<KeyValuePair<uint, List<ChartLink>>>();


   public ChartCard(ChartCardData cardData, UICanvas uiCanvas, Vector2 canvasPos, UIElement uiCard)
   {
      this.cardData = cardData;

      uiRoot = uiCard;
      this.SetOffset( canvasPos );

      uiCanvas.AddChild( uiRoot );
      // Scale is applied after SetOffset, so the centring in SetOffset uses the unscaled size.
      uiRoot.transform.localScale = new Vector3( cardData.scale, cardData.scale, cardData.scale );
   }
}
