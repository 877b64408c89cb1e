/*
 * Locates cells on a hexagonal grid stored as rows and columns, where the six neighbours of a cell
 * depend on whether its column is odd or even. Directions are numbered 0 to 5 from N through NE,
 * SE, S, SW to NW, and the same numbers name the six 60-degree segments around a cell. Neighbour
 * walks give adjacency checks and wedge-shaped cell lists. The segment tests convert both cells to
 * world positions through the grid held by LevelBuilder and compare bearings. Locations compare
 * and hash by value, so they can serve as dictionary keys.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public struct GridLocation 
{
	public int row;
	public int column;

	public GridLocation(int row, int column)
	{
		this.row = row;
		this.column = column;
	}

	/// <summary>
	/// Wraps any direction into 0..5 and returns the adjacent cell. For example, from 4:3 (odd
	/// column) direction 1 gives 3:4, while from 4:2 (even column) it gives 4:3.
	/// </summary>
	public GridLocation GetNeighbour(int n)
	{
		// The extra 6 keeps negative input in range, since C# % keeps the sign: -1 becomes 5 and 8
		// becomes 2.
		n = (6 + (n % 6)) % 6;

		GridLocation location = new GridLocation ();

		// N and S are the same for both parities. The diagonal neighbours use rows row - 1 and row
		// in odd columns, but row and row + 1 in even columns.
		if ((column & 1) == 1)
		{
			// Odd Col
			switch (n % 6)
			{
			case 0: // N
				location.row = row - 1;
				location.column = column;
				break;
			case 1: // NE
				location.row = row - 1;
				location.column = column + 1;
				break;
			case 2: // SE
				location.row = row;
				location.column = column + 1;
				break;
			case 3: // S
				location.row = row + 1;
				location.column = column;
				break;
			case 4: // SW
				location.row = row;
				location.column = column - 1;
				break;
			case 5: // NW
				location.row = row - 1;
				location.column = column - 1;
				break;
			}
		}
		else
		{
			// Even Col
			switch (n % 6)
			{
			case 0: // N
				location.row = row - 1;
				location.column = column;
				break;
			case 1: // NE
				location.row = row;
				location.column = column + 1;
				break;
			case 2: // SE
				location.row = row + 1;
				location.column = column + 1;
				break;
			case 3: // S
				location.row = row + 1;
				location.column = column;
				break;
			case 4: // SW
				location.row = row + 1;
				location.column = column - 1;
				break;
			case 5: // NW
				location.row = row;
				location.column = column - 1;
				break;
			}
		}

		return location;
	}

	/// <summary>
	/// Tries the six directions in order and returns the first whose neighbour equals the given
	/// cell.
	/// </summary>
	public int GetIndexFromNeighbour(GridLocation neighbourLocation)
	{
		for (int i = 0; i < 6; ++i)
		{
			GridLocation location = GetNeighbour(i);

			if (location == neighbourLocation)
				return i;
		}
		// Returns -1 when the cell is not adjacent, including when it is this same location.
		return -1;
	}

	public Hex ToHex()
	{
		return new Hex(this);
	}

	/// <summary>
	/// Writes row:column, the same form Parse reads back.
	/// </summary>
	public override string ToString()
	{
		return string.Format ("{0}:{1}", row, column);
	}

	public static bool Equals(GridLocation location1, GridLocation location2)
	{
		return (location1.row.Equals (location2.row) && location1.column.Equals (location2.column));
	}

	public override bool Equals (object o)
	{
		if (o == null || !(o is GridLocation)) 
		{
			return false;
		}
		GridLocation p = (GridLocation)o;
		return Equals(this, p);
	}

	/// <summary>
	/// Equal locations give equal hashes, which Dictionary and HashSet need alongside Equals.
	/// </summary>
	public override int GetHashCode ()
	{
		return row.GetHashCode() ^ column.GetHashCode();
	}

	/// <summary>
	/// Reads a "row:column" string. Input that does not split into exactly two parts yields 0:0,
	/// and a part that fails to parse leaves that field 0, so "3:x" gives 3:0.
	/// </summary>
	public static GridLocation Parse(string location)
	{
		GridLocation output = new GridLocation (0, 0);
		// RemoveEmptyEntries drops empty pieces, so "3::4" still splits into two parts.
		string[] array = location.Split ( new char[] {':'}, StringSplitOptions.RemoveEmptyEntries );

		if (array.Length == 2) {
			int.TryParse (array [0], out output.row);
			int.TryParse (array [1], out output.column);
		}


		return output;
	}

	/// <summary>
	/// Collects a wedge of cells fanning out from this one in the segment direction: radius + 1
	/// cells straight along it, plus floor(i / 2) cells on each side at step i. With radius 3 the
	/// steps add 1, 1, 3 and 3 cells, 8 in all, this cell included.
	/// </summary>
	public List<GridLocation> GetAllGridLocationsForSegment(int segment, int radius)
	{
		List<GridLocation> returnList = new List<GridLocation>();
		
		GridLocation startLocation = new GridLocation( row, column );

		segment = (6 + ( segment % 6 )) % 6;

		for ( int i = 0; i <= radius; ++i )
		{
			returnList.Add( startLocation );

			// Directions segment + 2 and segment - 2 lie 120 degrees to either side, so the side
			// rows spread across the wedge; GetNeighbour wraps the out-of-range values.
			GridLocation rightLocation = startLocation.GetNeighbour( segment + 2 );
			GridLocation leftLocation = startLocation.GetNeighbour( segment - 2 );

			int count = Mathf.FloorToInt( i / 2f );

			for ( int j = 0; j < count; ++j )
			{
				returnList.Add( rightLocation );
				returnList.Add( leftLocation );
				rightLocation = rightLocation.GetNeighbour( segment + 2 );
				leftLocation = leftLocation.GetNeighbour( segment - 2 );
			}

			startLocation = startLocation.GetNeighbour( segment );
		}

		return returnList;
	}
	
	/// <summary>
	/// Returns true when the location is within safeRadius hex steps of this cell, or when its
	/// bearing lies within about 30 degrees of the centre of any listed segment.
	/// </summary>
	public bool IsLocationInSegments( GridLocation location, int[] segments, int safeRadius )
	{
		Grid grid = LevelBuilder.Instance.GetGrid();

		Hex C = new Hex( this );
		Hex E = new Hex( location );

		if ( Hex.Distance( C, E ) <= safeRadius )
		{
			return true;
		}
		
		Vector3 start = grid.CalculateCellPos( this );
		Vector3 end = grid.CalculateCellPos( location );

		Vector2 normal = new Vector2( end.x - start.x, end.z - start.z );

		// Atan2(x, z) measures the bearing from world +z toward +x, so segment i is centred on i *
		// 60 degrees.
		float angle = Mathf.Atan2( normal.x, normal.y ) * Mathf.Rad2Deg;
		
		for ( int i = 0; i < segments.Length; ++i )
		{
			// DeltaAngle gives the signed shortest difference, so a bearing of 350 is -10 from
			// segment 0 and still matches it.
			float deltaAngle = Mathf.DeltaAngle( segments[ i ] * 60, angle );
			
			// The 0.05 margin lets a cell lying exactly on a 30-degree boundary count for both
			// neighbouring segments.
			if ( deltaAngle >= ( -30 - 0.05) && deltaAngle <= ( 30 + 0.05) )
			{
				return true;
			}	
		}
		
		return false;
	}

	/// <summary>
	/// Single-segment form of IsLocationInSegments, with the same safe radius check and tolerance.
	/// </summary>
	public bool IsLocationInSegment( GridLocation location, int segment, int safeRadius )
	{
		Grid grid = LevelBuilder.Instance.GetGrid();
		
		Hex A = new Hex( this );
		Hex B = new Hex( location );

		if ( Hex.Distance( A, B ) <= safeRadius )
		{
			return true;
		}
		
		Vector3 start = grid.CalculateCellPos( this );
		Vector3 end = grid.CalculateCellPos( location );

		Vector2 normal = new Vector2( end.x - start.x, end.z - start.z );

		float angle = Mathf.Atan2( normal.x, normal.y ) * Mathf.Rad2Deg;

		float deltaAngle = Mathf.DeltaAngle( segment * 60, angle );
		
		if ( deltaAngle >= ( -30 - 0.05) && deltaAngle <= ( 30 + 0.05) )
		{
			return true;
		}	
		
		return false;
	}

	/// <summary>
	/// Bearing-only test with no safe radius. When location equals this cell, the zero offset gives
	/// bearing 0, which matches segment 0.
	/// </summary>
	public bool IsLocationInSegment( GridLocation location, int segment )
	{
		Grid grid = LevelBuilder.Instance.GetGrid();

		Vector3 start = grid.CalculateCellPos( this );
		Vector3 end = grid.CalculateCellPos( location );

		Vector2 normal = new Vector2( end.x - start.x, end.z - start.z );

		float angle = Mathf.Atan2( normal.x, normal.y ) * Mathf.Rad2Deg;

		float deltaAngle = Mathf.DeltaAngle( segment * 60, angle );
		
		if ( deltaAngle >= ( -30 - 0.05) && deltaAngle <= ( 30 + 0.05) )
		{
			return true;
		}	
		
		return false;
	}

	/// <summary>
	/// Returns the segment whose centre lies nearest the location's bearing, or 0 if none matched.
	/// </summary>
	public int GetSegmentForLocation( GridLocation location )
	{
		int segment = 0;

		Grid grid = LevelBuilder.Instance.GetGrid();
		
		Vector3 start = grid.CalculateCellPos( this );
		Vector3 end = grid.CalculateCellPos( location );

		Vector2 normal = new Vector2( end.x - start.x, end.z - start.z );

		float angle = Mathf.Atan2( normal.x, normal.y ) * Mathf.Rad2Deg;

		for ( int i = 0; i < 6; ++i )
		{
			float deltaAngle = Mathf.DeltaAngle( i * 60, angle );
			
			// Half-open bounds with no margin put a boundary bearing into one segment only: 30
			// degrees falls in segment 1, not 0.
			if ( deltaAngle >= -30 && deltaAngle < 30 )
			{
				return i;
			}	
		}

		return segment;
	}

    /// <summary>
    /// Same field comparison as Equals, without boxing.
    /// </summary>
    public static bool operator ==(GridLocation a, GridLocation b)
    {
        return (a.row == b.row) && (a.column == b.column);
    }

    public static bool operator !=(GridLocation a, GridLocation b)
    {
        return !((a.row == b.row) && (a.column == b.column));
    }
}
