/*
 * Checks that the offset cell type and the cube hex type convert into each other and agree with
 * the world positions the grid computes, on a booted raid island and on standalone hexes. The
 * constructor resets the player loop, and xUnit makes a new instance for each test, so every test
 * starts from a fresh world. The grid-based tests boot a raid and start it with a single building
 * entry before they read LevelBuilder's grid. The pure hex tests need no level. Neighbour indices
 * are checked against both types and against compass angles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The island's hex grid: offset cells (GridLocation), cube hexes (Hex) and the cell positions the
// grid lays out agree on neighbours, distances, lines, rings and segments.
public class HexGridTests
{
	public HexGridTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void NeighboursAgreeInCellsHexesAndPositions()
	{
		Raid.Boot();
		Raid.Start("buildingHQ_1:6:6:0");
		Grid grid = LevelBuilder.Instance.GetGrid();
		// The radius serves as the hex size for PointToHex and also sets the expected neighbour
		// spacing below.
		float radius = grid.info.radius;
		// Positions are measured from cell (0,0), so the point given to PointToHex is relative to
		// that cell's centre.
		Vector3 origin = grid.CalculateCellPos(new GridLocation(0, 0));

		foreach (GridCell cell in grid.Cells())
		{
			GridLocation location = cell.Location;
			Hex hex = location.ToHex();
			Assert.Equal(location, hex.ToGridLocation());
			// Shuffled routes find the hex under a point this way.
			Vector3 offset = grid.CalculateCellPos(location) - origin;
			// World z is negated to give the 2D point's y.
			Assert.Equal(hex, Hex.PointToHex(new Vector2(offset.x, -offset.z), radius));

			for (int i = 0; i < 6; i++)
			{
				GridLocation neighbour = location.GetNeighbour(i);
				Assert.Equal(neighbour, hex.Neighbour(i).ToGridLocation());
				Assert.Equal(1, Hex.Distance(hex, neighbour.ToHex()));
				// GetIndexFromNeighbour must invert GetNeighbour for each of the six directions.
				Assert.Equal(i, location.GetIndexFromNeighbour(neighbour));
				Vector3 step = grid.CalculateCellPos(neighbour) - grid.CalculateCellPos(location);
				// Adjacent centres lie sqrt(3) radii apart. With a radius of 1 that is about
				// 1.732, compared to three decimals.
				Assert.Equal(Mathf.Sqrt(3f) * radius, step.magnitude, 3);
				// Atan2(x, z) measures from world +z towards +x. Adding 360 and taking the
				// remainder folds negative angles into 0..360, so direction 0 points along +z,
				// direction 1 at 60 degrees, and so on.
				Assert.Equal(i * 60f, (Mathf.Atan2(step.x, step.z) * Mathf.Rad2Deg + 360f) % 360f, 2);
			}
		}
	}

	[Fact]
	public void LinesStepFromCellToNeighbouringCell()
	{
		Hex a = new GridLocation(-1, -1).ToHex();
		Hex b = new GridLocation(4, -3).ToHex();
		List<Hex> line = Hex.Line(a, b);

		// The line holds both end hexes, so its length is the distance plus one.
		Assert.Equal(Hex.Distance(a, b) + 1, line.Count);
		Assert.Equal(a, line[0]);
		Assert.Equal(b, line.Last());
		for (int i = 1; i < line.Count; i++)
		{
			Assert.Equal(1, Hex.Distance(line[i - 1], line[i]));
		}
	}

	[Fact]
	public void RingsHoldTheCellsBetweenTheirRadii()
	{
		Hex centre = new GridLocation(2, 3).ToHex();
		// Radii 0 to 2 hold 1 + 6 + 12 = 19 hexes.
		Assert.Equal(19, Hex.InnerOuterRing(centre, 0, 2).Count);
		List<Hex> ring = Hex.InnerOuterRing(centre, 2, 2);
		// A single ring of radius 2 holds 6 × 2 = 12 distinct hexes.
		Assert.Equal(12, ring.Distinct().Count());
		Assert.All(ring, h => Assert.Equal(2, Hex.Distance(centre, h)));
		// An inner radius larger than the outer radius gives an empty list, while a negative inner
		// radius with outer 0 gives only the centre.
		Assert.Empty(Hex.InnerOuterRing(centre, 3, 2));
		Assert.Single(Hex.InnerOuterRing(centre, -1, 0));
	}

	[Fact]
	public void NegativeDirectionsAndColumnsWrap()
	{
		GridLocation location = new GridLocation(-2, -3);
		// Directions wrap modulo 6: -1 acts as 5 and 8 acts as 2. On Hex, -7 also lands on
		// direction 5.
		Assert.Equal(location.GetNeighbour(5), location.GetNeighbour(-1));
		Assert.Equal(location.GetNeighbour(2), location.GetNeighbour(8));
		Assert.Equal(location.GetNeighbour(5), location.ToHex().Neighbour(-7).ToGridLocation());
		// A location that is not one of the six neighbours gives -1.
		Assert.Equal(-1, location.GetIndexFromNeighbour(new GridLocation(0, -3)));
	}

	[Fact]
	public void TheSixSegmentsCoverTheIslandEachWithinItsSixtyDegrees()
	{
		Raid.Boot();
		Raid.Start("buildingHQ_1:6:6:0");
		GridLocation centre = LevelBuilder.Instance.GridCenter;
		int radius = LevelBuilder.Instance.IslandRadius;

		HashSet<GridLocation> covered = new HashSet<GridLocation>();
		for (int segment = 0; segment < 6; segment++)
		{
			List<GridLocation> wedge = centre.GetAllGridLocationsForSegment(segment, radius);
			Assert.Equal(centre, wedge[0]);
			Assert.All(wedge.Skip(1), l => Assert.True(centre.IsLocationInSegment(l, segment)));
			// The last cell of each wedge must map back to the segment that produced it.
			Assert.Equal(segment, centre.GetSegmentForLocation(wedge.Last()));
			covered.UnionWith(wedge);
		}
		// The six wedges together must equal the full disc of the island radius. The HashSet folds
		// the centre, which starts every wedge, into one entry, and both sides are sorted by
		// ToString so their order does not matter.
		Assert.Equal(Hex.InnerOuterRing(centre.ToHex(), 0, radius).Select(h => h.ToGridLocation()).OrderBy(l => l.ToString()), covered.OrderBy(l => l.ToString()));

		// Within the safe radius every segment holds the cell.
		GridLocation south = centre.GetNeighbour(3).GetNeighbour(3);
		Assert.True(centre.IsLocationInSegments(south, new[] { 0 }, 2));
		// With the last argument at 1 instead of 2, the same cell falls in neither segment 0 nor
		// segment 1.
		Assert.False(centre.IsLocationInSegments(south, new[] { 0, 1 }, 1));
	}
}
