/*
 * Tests PathFinding.CalculatePath and CalculatePathMultipleGoals on islands built by Raid, and the
 * per-cell costs they weigh. Cells are addressed as column and row, while GridLocation takes row
 * first, so Cell(6, 9) has Location (9, 6). Most tests clear the extra path costs that building
 * the level's route leaves on cells.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The pathfinder over the cells of a built island: shortest chains of neighbours, ground that
// blocks, and the costs buildings, walls, the HQ and the last route put on cells.
public class PathFindingTests
{
	public PathFindingTests()
	{
		PlayerLoop.Reset();
	}

	static List<GridLocation> Path(int fromColumn, int fromRow, int toColumn, int toRow)
	{
		List<GridCell> path = PathFinding.Instance.CalculatePath(Raid.Cell(fromColumn, fromRow), Raid.Cell(toColumn, toRow));
		// A null path, meaning no route, is passed through as null.
		return path == null ? null : path.Select(x => x.Location).ToList();
	}

	static void AssertChain(List<GridLocation> path)
	{
		for (int i = 1; i < path.Count; i++)
		{
			// Consecutive cells must be hex neighbours, so the path has no jumps.
			Assert.Equal(1, Hex.Distance(new Hex(path[i - 1]), new Hex(path[i])));
		}
	}

	[Fact]
	public void PathGoesRoundABuildingWhenTheDetourCostsLess()
	{
		Raid.Boot();
		Raid.Start("buildingHQ_1:6:6:0", "buildingStore_1:6:7:0");
		LevelBuilder.Instance.GetGrid().ClearPathCostExtra();

		List<GridLocation> path = Path(6, 9, 6, 6);
		Assert.Equal(new GridLocation(9, 6), path[0]);
		Assert.Equal(new GridLocation(6, 6), path.Last());
		// The straight line from row 9 to row 6 is 4 cells through the store at column 6, row 7;
		// the 5-cell detour costs less.
		Assert.Equal(5, path.Count);
		Assert.DoesNotContain(new GridLocation(7, 6), path);
		AssertChain(path);
	}

	[Fact]
	public void CellsCostWhatStandsOnThem()
	{
		Raid.Boot("{'routeGenerationSettings':['pathCostWall:9','pathCostBuilding=2','noSuchSetting:3']}");
		Raid.Start("buildingHQ_1:6:6:0", "buildingStore_1:6:8:0", "buildingWall_1:5:8:0");
		LevelBuilder.Instance.GetGrid().ClearPathCostExtra();

		// Grass costs 1, store and HQ 4, wall 9, the HQ 1000 once avoidance is on, and
		// PathCostExtra is added on top.
		Assert.Equal(1f, Raid.Cell(6, 9).PathTraversalCost());
		Assert.Equal(4f, Raid.Cell(6, 8).PathTraversalCost());
		Assert.Equal(9f, Raid.Cell(5, 8).PathTraversalCost());
		Assert.Equal(4f, Raid.Cell(6, 6).PathTraversalCost());
		LevelBuilder.Instance.GetGrid().info.pathFindingAvoidHQ = true;
		Assert.Equal(1000f, Raid.Cell(6, 6).PathTraversalCost());
		Raid.Cell(6, 9).PathCostExtra = 0.5f;
		Assert.Equal(1.5f, Raid.Cell(6, 9).PathTraversalCost());
	}

	[Fact]
	public void GroundThatBlocksCutsThePath()
	{
		// Lava across row 8 parts the pier's side from the HQ's; column 3, row 10 has no ground.
		Raid.Boot(island: Raid.Pier + Raid.Map((column, row) => row == 8 ? "B01" : (column == 3 && row == 10) ? null : "G01"));
		Raid.Start("buildingHQ_1:6:6:0");
		LevelBuilder.Instance.GetGrid().ClearPathCostExtra();

		// Lava counts as ground until lava blocking is turned on; then no path crosses row 8.
		Assert.Equal(4, Path(6, 9, 6, 6).Count);
		LevelBuilder.Instance.GetGrid().info.pathFindingLavaBlocking = true;
		Assert.Null(Path(6, 9, 6, 6));
		Assert.Null(Path(6, 9, 3, 10));
	}

	[Fact]
	public void SearchForSeveralGoalsEndsAtTheNearest()
	{
		Raid.Boot();
		Raid.Start("buildingHQ_1:6:6:0");
		LevelBuilder.Instance.GetGrid().ClearPathCostExtra();

		List<GridCell> path = PathFinding.Instance.CalculatePathMultipleGoals(Raid.Cell(6, 11), new List<GridCell> { Raid.Cell(6, 7), Raid.Cell(8, 10) });
		// (8, 10) is nearer to the start than (6, 7), so the 3-cell search stops there.
		Assert.Equal(new GridLocation(10, 8), path.Last().Location);
		Assert.Equal(3, path.Count);
		AssertChain(path.Select(x => x.Location).ToList());
	}
}
