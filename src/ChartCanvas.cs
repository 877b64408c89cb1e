/*
 * Lays out a grid chart of cards joined by link paths. AddCard turns each path in a card's data
 * into nodes and vertical or horizontal bars. Every piece is created through one dictionary keyed
 * by its packed grid position, so a segment shared by several cards is built once and referenced
 * by each. GetCanvasPosition maps grid cells to canvas units for every piece, and Clear resets the
 * UI and both collections together.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChartCanvas
{
   // Visual components
   public UICanvas uiCanvas;
   public List<ChartCard> cards = new List<ChartCard>();
   /// <summary>
   /// Every node and bar created so far, keyed by PackLink of its start cell, length and direction;
   /// overlapping paths share one entry.
   /// </summary>
   public Dictionary<uint, ChartLink> links = new Dictionary<uint, ChartLink>();

   // Update variables
   public int numCanvasColumns = 16;


   /// <summary>
   /// Bit 0 holds the direction, length starts at bit 1, column at bit 8 and row at bit 16, with no
   /// masking, so keys differ only while length &lt; 128 and column &lt; 256. Example: row 2,
   /// column 3, length 4, horizontal gives 1 | 8 | 768 | 131072 = 131849.
   /// </summary>
   private uint PackLink(uint row, uint column, uint length, bool isHorizontal)
   {
      return ( isHorizontal ? 1u : 0u ) | ( length << 1 ) | ( column << 8 ) | ( row << 16 );
   }


   private void UnpackLink(uint packed, out uint row, out uint column, out uint length, out bool isHorizontal)
   {
      row = (packed >> 16) & ((1 << 16) - 1);
      column = (packed >> 8) & ((1 << 8) - 1);
      length = (packed >> 1) & ((1 << 7) - 1);
      isHorizontal = ( packed & 1 ) == 1;
   }


   /// <summary>
   /// UI children and the link dictionary are cleared together; keeping the dictionary would hand
   /// back links whose elements are gone.
   /// </summary>
   public void Clear()
   {
      if ( uiCanvas != null )
      {
         uiCanvas.DestroyChildElements();
      }
      cards.Clear();
      links.Clear();
   }


   /// <summary>
   /// Column width splits the root width evenly over numCanvasColumns, and rows are a fixed 50
   /// units. Example: width 800, scalar 1, 16 columns gives 50-wide columns, so row 2, column 3
   /// maps to (150, 100).
   /// </summary>
   public virtual Vector2 GetCanvasPosition(uint row, uint column)
   {
      float cardWidth = ( uiCanvas.Root.Width * UIManager.DefinitionScalar ) / numCanvasColumns;
      float cardHeight = 50f * UIManager.DefinitionScalar;

      return new Vector2( ( column * cardWidth ), row*cardHeight );
   }


   public virtual ChartCard CreateCard(ChartCardData cardData)
   {
      return null;
   }


   public void AddCard(ChartCardData cardData)
   {
      ChartCard newCard = CreateCard( cardData );
      AddCard( newCard, cardData );

   }
   /// <summary>
   /// Each path holds a start offset from the card's cell, then (row, column) steps; paths of two
   /// or fewer entries are skipped. A non-zero row step is vertical and ignores its column, and (0,
   /// 0) adds a node. Example: card (1, 1), path [0,1, 2,0, 0,3]: start (1, 2), vertical bar of 2
   /// to (3, 2), a node there, then a horizontal bar of 3 to (3, 5).
   /// </summary>
   public void AddCard(ChartCard chartCard, ChartCardData cardData)
   {
      cards.Add( chartCard );
      foreach ( KeyValuePair<uint, int[]> link in cardData.links)
      {
         if ( link.Value.Length > 2)
         {
            List<ChartLink> newLink = new List<ChartLink>();
            uint currentRow = (uint)( cardData.row + link.Value[0] );
            uint currentCol = (uint)( cardData.column + link.Value[1] );
            bool skippedFirstNode = false;

            for ( int j = 2; j < link.Value.Length; j += 2 )
            {
               // From the second bar on, a node at the step's start joins it to the previous bar.
               if ( skippedFirstNode )
               {
                  this.AddNode( chartCard, currentRow, currentCol, ref newLink );
               }

               int row = link.Value[ j ];
               int col = link.Value[ j + 1 ];

               if ( row == 0 && col == 0 )
               {
                  this.AddNode( chartCard, currentRow, currentCol, ref newLink );
               }
               else
               {
                  if ( row != 0 )
                  {
                     if ( row < 0 )
                     {
                        // Positions are unsigned, so a negative step moves the cursor back first
                        // and the bar is stored from its lower row; paths must not step above row
                        // 0.
                        currentRow -= (uint)( -row );
                        AddVerticalBar( chartCard, currentRow, currentCol, (uint)( -row ), ref newLink );
                     }
                     else
                     {
                        AddVerticalBar( chartCard, currentRow, currentCol, (uint)row, ref newLink );
                        currentRow += (uint)row;
                     }
                  }
                  else
                  {
                     if ( col < 0 )
                     {
                        currentCol -= (uint)( -col );
                        this.AddHorizontalBar( chartCard, currentRow, currentCol, (uint)( -col ), ref newLink );
                     }
                     else
                     {
                        AddHorizontalBar( chartCard, currentRow, currentCol, (uint)( col ), ref newLink );
                        currentCol += (uint)col;
                     }
                  }
                  skippedFirstNode = true;
               }
            }
            chartCard.links.Add( new KeyValuePair<uint, List<ChartLink>>( link.Key, newLink ) );
         }
      }
   }


   public void AddNode(ChartCard card, uint row, uint column, ref List<ChartLink> links)
   {
      uint packed = this.PackLink( row, column, 0, false );
      ChartLink link;

      if ( !this.links.TryGetValue( packed, out link ) )
      {
         link = ChartLink.NewNode( uiCanvas, this.GetCanvasPosition( row, column ) );
         this.links.Add( packed, link );
      }

      links.Add( link );
   }


   public void AddHorizontalBar(ChartCard card, uint row, uint column, uint length, ref List<ChartLink> links)
   {
      uint packed = this.PackLink( row, column, length, true );
      ChartLink link;

      if ( !this.links.TryGetValue( packed, out link ) )
      {
         link = ChartLink.NewHorizontalBar( uiCanvas, this.GetCanvasPosition( row, column ), this.GetCanvasPosition( row, column + length ) );
         this.links.Add( packed, link );
      }

      links.Add( link );
   }


   public void AddVerticalBar(ChartCard card, uint row, uint column, uint length, ref List<ChartLink> links)
   {
      uint packed = this.PackLink( row, column, length, false );
      ChartLink link;

      if ( !this.links.TryGetValue( packed, out link ) )
      {
         link = ChartLink.NewVerticalBar( uiCanvas, this.GetCanvasPosition( row, column ), this.GetCanvasPosition( row + length, column ) );
         this.links.Add( packed, link );
      }

      links.Add( link );
   }
}
