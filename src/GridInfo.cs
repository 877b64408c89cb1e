using UnityEngine;
using System;

[System.Serializable]
		public class GridInfo
		{
			public GridLocation mapCentre;					// centre of the grid in (x,y) location - actual cell is created at (x,x+y)
			public int mapRadius;							// distance from the centre cell to the edge of the grid (edges are populated with edge nav cells)
			public int rows;								// inner grid has number of rows
			public int columns;								// inner grid has number of columns
			
			public int firstRow;							// centre cell of the grid is at row (0-indexed), firstRow is the row of the centre cell
			public int firstColumn;							// centre cell of the grid is at column (0-indexed), firstColumn is the column of the centre cell
			
			public int heightMin;							// minimum height of any cell on the grid (0 is no height, height < 0 is cut into terrain)
			public int heightMax;							// maximum height of any cell on the grid (no cell may go higher than this)
			/// <summary>
			/// cell heights are multiplied by this to get world units (cell top = ground height *
			/// heightStep)
			/// </summary>
			public float heightStep;						// multiplier used to get minHeight and maxHeight (not heightMax = edge not cut into terrain, and goes higher than this)
			
			/// <summary>
			/// total width (across flat points) of a grid cell's pointy points
			/// </summary>
			public float cellWidth;							// total width (across flat points) of a grid cell's pointy points
			/// <summary>
			/// across the corners; the culling radius is derived from this
			/// </summary>
			public float cellHeight;						// total height (across widest curve) of a grid cell's pointy points
			public float cellZOffsetEven;					// offset applied to even rows of grid cells to make them fit together
			public float cellZOffsetOdd;					// offset applied to odd rows of grid cells to make them fit together
			
			public float radius;							// actual radius of the grid in 3d world space - used to draw the grid
			
			[HideInInspector]public float gridWidth;		// total width of grid
			[HideInInspector]public float gridHeight;		// total height of grid
			
			
			public bool pathFindingLavaBlocking;			// does lava block that square for the pathfinder, which route is the player on (lava walls = yes)
			public bool pathFindingAvoidHQ;					// can any unit path through an HQ square to get to somewhere else on the grid (collectors should be false, but it means adding a HQ moves collectors)
		}
