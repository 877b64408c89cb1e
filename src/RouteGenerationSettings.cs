/// <summary>
/// Tuning of the island's route generation: path costs of ground, buildings and walls for the
/// pathfinder, the random extra cost put on the last route so the next one differs, how many
/// buildings a route visits and how pier regions grow.
/// </summary>
[System.Serializable]
public class RouteGenerationSettings
{
	public float pathCostGround = 1.0f;				// cost of stepping onto a bare ground cell
	public float pathCostBuilding = 4.0f;			// cost of stepping onto a cell with a building
	public float pathCostWall = 8.0f;				// cost of stepping onto a wall cell

	public float nextPathCostAdjustMin = 0.5f;		// extra cost range put on the cells of the last route
	public float nextPathCostAdjustMax = 2.0f;

	public int minBuildings = 2;					// buildings a route visits, HQ included
	public int maxBuildings = 4;

	public int buildingSetMaxEntries = 8;			// building sets remembered to avoid repeats
	public int buildingSetGenerateAttempts = 10;	// tries at a set not remembered before recycling one

	public int initialSwells = 2;					// rings each pier region grows before claiming cells
	public int maxShufflesPerSwell = 3;				// shuffles before a pier region grows one ring
	public int maxShuffleSwells = 3;				// rings a pier region may grow through shuffles
}
