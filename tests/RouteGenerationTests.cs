/*
 * Tests RouteGenerator on Raid islands: the route built with the level from the pier to the HQ,
 * its buildings and route sections, shuffled and waypoint routes, fallback from a bad stored
 * route, overlap removal, pier filtering on PvP islands and the camera stepping along sections.
 * Each test boots and builds its own island after the constructor resets the player loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Routes across a raided island: the pier's route to the HQ, the buildings on it and the route
// sections the squad stops at; shuffled routes through waypoints, and stored routes.
public class RouteGenerationTests
{
	public RouteGenerationTests()
	{
		PlayerLoop.Reset();
	}

	static void AssertRoute(List<GridLocation> route)
	{
		// The pier at column 6, row 11 is GridLocation(11, 6) because rows come first.
		Assert.Equal(new GridLocation(11, 6), route[0]);
		Assert.Equal(new GridLocation(6, 6), route.Last());
		for (int i = 1; i < route.Count; i++)
		{
			Assert.Equal(1, Hex.Distance(new Hex(route[i - 1]), new Hex(route[i])));
		}
	}

	[Fact]
	public void RaidRouteRunsFromThePierThroughBuildingsToTheHQ()
	{
		// The pierPath waypoints are column:row. The store at 4:9 lies on it and the one at 8:9
		// does not, so only the first store and the HQ count as buildings on the route.
		Raid.Boot(island: Raid.Pier + Raid.Map() + ",'pierPath':['6:11,4:9,6:6']");
		Raid.Start("buildingHQ_1:6:6:0", "buildingStore_1:4:9:0", "buildingStore_1:8:9:0");

		List<GridLocation> route = LevelBuilder.Instance.Route.CurrentRoute.route;
		AssertRoute(route);
		Assert.Contains(new GridLocation(9, 4), route);
		List<GridLocation> buildings = LevelBuilder.Instance.Route.CurrentRoute.buildingsOnRoute;
		Assert.Equal(new[] { new GridLocation(9, 4), new GridLocation(6, 6) }, buildings);

		// The squad starts at the pier, then stands on the route cell before each building.
		List<RouteSection> sections = LevelBuilder.Instance.RouteSections;
		// Three sections: the pier, plus one for each of the two buildings.
		Assert.Equal(3, sections.Count);
		Assert.Equal(route[0], sections[0].location);
		Assert.Empty(sections[0].attackInfo);
		for (int k = 0; k < buildings.Count; k++)
		{
			// Each attack section stands on the route cell just before its building.
			Assert.Equal(route[route.IndexOf(buildings[k]) - 1], sections[k + 1].location);
			Assert.Equal(buildings[k], sections[k + 1].attackInfo[0].buildingLocation);
			Assert.True(sections[k + 1].attackRequired);
		}
	}

	[Fact]
	public void AShuffledRouteVisitsWaypointsOnceOnItsWayToTheHQ()
	{
		Raid.Boot();
		IslandCards islandCards = Raid.Start("buildingHQ_1:6:6:0");
		RouteGenerator generator = LevelBuilder.Instance.Route;
		RouteGenerator.PierInfo pier = generator.Piers[0];

		generator.ShufflePierRoute(pier.id, islandCards);
		Assert.True(pier.wasShuffled);
		AssertRoute(pier.route);
		// No cell appears twice in the shuffled route.
		Assert.Equal(pier.route.Count, pier.route.Distinct().Count());

		generator.SelectPierRoute(pier.id, islandCards);
		Assert.Same(pier.route, generator.CurrentRoute.route);
		// Selecting a route puts extra cost on every one of its cells, which is why other tests
		// clear the extra costs before searching.
		Assert.True(pier.route.All(l => Raid.Cell(l.column, l.row).PathCostExtra > 0f));
	}

	[Fact]
	public async Task AShuffleWithNowhereToPutAWaypointStillEnds()
	{
		Raid.Boot();
		IslandCards islandCards = Raid.Start("buildingHQ_1:6:6:0");
		RouteGenerator generator = LevelBuilder.Instance.Route;
		RouteGenerator.PierInfo pier = generator.Piers[0];
		// Every cell away from the HQ is blocked to the path finder.
		foreach (GridCell cell in LevelBuilder.Instance.GetGrid().GetComponentsInChildren<GridCell>())
		{
			if (Hex.Distance(new Hex(cell.Location), new Hex(new GridLocation(6, 6))) > 1)
			{
				// Deactivating a cell hides it from the path finder, leaving only the HQ's ring of
				// neighbours reachable.
				cell.gameObject.SetActive(false);
			}
		}

		// Run on another thread with a 5-second limit, so a shuffle that never ends fails the test
		// rather than hanging it.
		Task shuffle = Task.Run(() => generator.ShufflePierRoute(pier.id, islandCards));
		Assert.Same(shuffle, await Task.WhenAny(shuffle, Task.Delay(5000)));
		Assert.True(pier.wasShuffled);
	}

	[Theory]
	[InlineData(RouteGenerator.PathFindingType.GreedyTSP)]
	[InlineData(RouteGenerator.PathFindingType.GreedyTSPMultiGoal)]
	[InlineData(RouteGenerator.PathFindingType.ScoredTSP)]
	public void RoutesTakeTheNearerBuildingFirst(RouteGenerator.PathFindingType type)
	{
		Raid.Boot();
		IslandCards islandCards = Raid.Start("buildingHQ_1:6:6:0", "buildingStore_1:7:7:0", "buildingStore_1:6:10:0");
		LevelBuilder.Instance.GetGrid().ClearPathCostExtra();
		List<RouteGenerator.Waypoint> waypoints = new List<RouteGenerator.Waypoint>
		{
			new RouteGenerator.Waypoint(new GridLocation(7, 7), "Storage"),
			new RouteGenerator.Waypoint(new GridLocation(10, 6), "Storage"),
			new RouteGenerator.Waypoint(new GridLocation(6, 6), "HomeBase"),
		};

		List<GridLocation> route = LevelBuilder.Instance.Route.GenerateRouteFromWaypoints(0, waypoints, islandCards, type);
		AssertRoute(route);
		// The store at GridLocation(10, 6) is next to the pier, so every algorithm must reach it
		// after the start and before the one at (7, 7).
		Assert.InRange(route.IndexOf(new GridLocation(10, 6)), 1, route.IndexOf(new GridLocation(7, 7)) - 1);
	}

	[Fact]
	public void AStoredRouteThatLeavesTheGridGivesWayToTheDirectPath()
	{
		Raid.Boot(island: Raid.Pier + Raid.Map() + ",'pierPath':['6:11,30:11']");
		Raid.Start("buildingHQ_1:6:6:0");

		List<GridLocation> route = LevelBuilder.Instance.Route.CurrentRoute.route;
		AssertRoute(route);
		// Column 30 lies off the grid, so the stored route is dropped for the direct path: rows 11
		// down to 6, six cells.
		Assert.Equal(6, route.Count);
		Assert.Null(LevelBuilder.Instance.Route.GeneratePierRouteFromInts(new List<int> { 11, 6, 10 }));
	}

	[Fact]
	public void OverlapsAreCutOutOfARoute()
	{
		GridLocation a = new GridLocation(1, 1), b = new GridLocation(1, 2), c = new GridLocation(2, 2), d = new GridLocation(2, 1), e = new GridLocation(3, 1);
		// Traced: the loop between the two b's is cut, giving a b d a e, then the loop between the
		// two a's, leaving a e.
		List<GridLocation> route = new List<GridLocation> { a, b, c, b, d, a, e };
		new RouteGenerator().RemoveRouteOverlap(route);
		Assert.Equal(new[] { a, e }, route);
	}

	[Fact]
	public void PiersOfAPlayersIslandOutsideItsOpenSegmentsAreLeftOut()
	{
		Raid.Boot(island: ",'pierLocation':['6,11','6,1']" + Raid.Map());
		IslandCards islandCards = Raid.Start("buildingHQ_1:6:6:0");
		// With a normal build, both piers are kept and numbered 1 and 2 in the UI.
		Assert.Equal(new[] { 1, 2 }, LevelBuilder.Instance.Route.Piers.Select(p => p.pierNumberUI));

		// An inspected player's base is built as a PvP island; of its segments only 3 is open.
		MenuMode_IslandInspector.playerBaseIslandCards = islandCards;
		LevelBuilder.Instance.BuildLevel(new GameObject("Level"), islandCards, true);
		MenuMode_IslandInspector.playerBaseIslandCards = null;
		RouteGenerator.PierInfo pier = Assert.Single(LevelBuilder.Instance.Route.Piers);
		Assert.Equal(new GridLocation(11, 6), pier.location);
		Assert.Equal(6, pier.pierNumberUI);
		Assert.Equal(3, pier.neighbourIndex);
	}

	[Fact]
	public void TheCameraStepsAlongTheRouteFromAttackToAttack()
	{
		Raid.Boot(island: Raid.Pier + Raid.Map() + ",'pierPath':['6:11,4:9,6:6']");
		Raid.Start("buildingHQ_1:6:6:0", "buildingStore_1:4:9:0");
		List<RouteSection> sections = LevelBuilder.Instance.RouteSections;

		GunSquadGameController game = GunSquadGameController.Instance;
		game.InitRouteSection();
		RouteHandler camera = game.CameraRouteHandler;
		RouteLocation location = new RouteLocation();
		camera.UpdateRouteForCamera(ref location);
		Assert.Equal(Raid.Cell(6, 11).transform.position + Vector3.up * 6f, location.pos);

		game.StepRouteSection();
		Assert.Equal(1, camera.SectionIndex);
		// Neighbouring hex centres are sqrt(3) × radius apart, so the section's path length is
		// that step times its route step index.
		float step = Mathf.Sqrt(3f) * LevelBuilder.Instance.GetGrid().info.radius;
		Assert.Equal(step * sections[1].positioner.routeStepIndexPos, camera.GetSectionPathLength(), 3);
		game.StepRouteSection();
		// With three sections, a third step still leaves the camera at index 2.
		game.StepRouteSection();
		Assert.Equal(2, camera.SectionIndex);
	}
}
