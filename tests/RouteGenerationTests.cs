using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Routes across a raided island: the pier's route to the HQ through the buildings the generator
// picks, and the route sections the squad stops at.
public class RouteGenerationTests
{
	public RouteGenerationTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void RaidRouteRunsFromThePierThroughBuildingsToTheHQ()
	{
		Raid.Boot();
		Raid.Start("buildingHQ_1:6:6:0", "buildingStore_1:5:8:0", "buildingStore_1:7:9:0");

		List<GridLocation> route = LevelBuilder.Instance.Route.CurrentRoute.route;
		List<GridLocation> buildings = LevelBuilder.Instance.Route.CurrentRoute.buildingsOnRoute;
		Assert.Equal(new GridLocation(11, 6), route[0]);
		Assert.Equal(new GridLocation(6, 6), route.Last());
		for (int i = 1; i < route.Count; i++)
		{
			Assert.Equal(1, Hex.Distance(new Hex(route[i - 1]), new Hex(route[i])));
		}
		Assert.Equal(new GridLocation(6, 6), buildings.Last());

		// The squad starts at the pier, then stands on the route cell before each building.
		List<RouteSection> sections = LevelBuilder.Instance.RouteSections;
		Assert.Equal(buildings.Count + 1, sections.Count);
		Assert.Equal(route[0], sections[0].location);
		Assert.Empty(sections[0].attackInfo);
		for (int k = 0; k < buildings.Count; k++)
		{
			int step = route.IndexOf(buildings[k]);
			Assert.Equal(route[step - 1], sections[k + 1].location);
			Assert.Equal(buildings[k], sections[k + 1].attackInfo[0].buildingLocation);
		}
	}
}
