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
		return path == null ? null : path.Select(x => x.Location).ToList();
	}

	static void AssertChain(List<GridLocation> path)
	{
		for (int i = 1; i < path.Count; i++)
		{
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
		Assert.Equal(5, path.Count);
		Assert.DoesNotContain(new GridLocation(7, 6), path);
		AssertChain(path);
	}
}
