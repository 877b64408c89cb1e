using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the single quadrant island shown in the UI; only the root cached after a completed build
/// counts as valid.
/// </summary>
public class IslandManager : MonoSingletonAuto<IslandManager>
{
	GameObject uiQuadrantRoot;

	public bool ValidUIIsland(GameObject qRoot)
	{
		return qRoot == uiQuadrantRoot;
	}

	/// <summary>
	/// Order matters: the old island is released, textures and assets finish loading, then the
	/// level and emblems are built. The root is cached only at the end, so ValidUIIsland stays
	/// false while a build is still running.
	/// </summary>
	public System.Collections.IEnumerator BuildUIIsland(GameObject qRoot, IslandCards islandCards, int clanIndex)
	{
		// Clean up last quadrant island.
		ReleaseUIIsland();

		// Get assets from AssetBundle files.
		yield return MonoSingleton<MenuController>.Instance.StartCoroutine(
			MonoSingletonAuto<LevelBuilder>.Instance.LoadIslandClanTextures(clanIndex));
		// Each load is yielded on in turn, so BuildLevel never runs before both asset loads
		// finish.
		yield return MonoSingleton<MenuController>.Instance.StartCoroutine(
			MonoSingletonAuto<LevelBuilder>.Instance.LoadIslandAssets(islandCards));

		// Build the island.
		MonoSingletonAuto<LevelBuilder>.Instance.BuildLevel(qRoot, islandCards, true);
		MonoSingletonAuto<LevelBuilder>.Instance.InstallIslandClanEmblems(qRoot);

		// Cache the quandrant root.
		uiQuadrantRoot = qRoot;
	}

	public GameObject QuadrantRoot()
	{
		return uiQuadrantRoot;
	}

	/// <summary>
	/// Destroys the children of the cached root but keeps the root object itself, so the caller can
	/// reuse it for the next build.
	/// </summary>
	public void ReleaseUIIsland()
	{
		if (uiQuadrantRoot != null) {
			List<GameObject> children = Helper.FetchChildList(uiQuadrantRoot.transform);
			foreach (GameObject obj in children) {
				GameObject.Destroy(obj);
			}
		}
		uiQuadrantRoot = null;
	}

	// Creates and caches paths for this user. Validation is a server op.
	public void ValidateIslandCards(Action<bool> del)
	{
		// Insure island paths (card exists and passes validation on server).
		MetaCard pathCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscIslandPath");
		// The path card must exist and hold both coordinate arrays; any one missing makes the
		// paths get rebuilt and sent to the server for checking.
		if (pathCard == null ||
			pathCard.X == null || pathCard.Y == null) {
			// No island path card or is empty, we need to create paths from island card and send it in.
			// @NOTE Paths need to be valid. The logic is shared on server.
			IslandCards islandCards = new IslandCards(1);
			MetaCard card = islandCards.FirstCard("island");
			IslandCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<IslandCardDefinition>(card.FID);
			List<GridLocation> locs = def.PierLocations();
			// Takes the first home base building as the target; this throws if the island has no
			// home base.
			MetaCard hqCard = islandCards.BuildingCards(BuildingCardDefinition.buildingSubTypeHomeBase)[0];
			// GridLocation takes row then column here, so GridY goes first and GridX second.
			GridLocation endLoc = new GridLocation(hqCard.GridY, hqCard.GridX);
			Hex targetHex = new Hex(endLoc);

			int index = 0;
			// With no pier locations, no request is sent and del is never called.
			if (locs != null) {
				List<int> paths = new List<int>();
				foreach (GridLocation loc in locs) {
					Hex locHex = new Hex(loc);
					List<Hex> path = Hex.Line(locHex, targetHex);
					List<int> encodedPath = EncodePath(index, path);
					paths.AddRange(encodedPath);
					index++;
				}

				MonoSingletonAuto<ProfileManager>.Instance.RequestMovePaths(paths.ToArray(), (err) =>
				{
					// Let caller know if we are validated or not.
					del(err);
				});
			}
		} else {
			// We have a valid path, let them know by calling back with no error.
			del(false);
		}
	}

	/// <summary>
	/// Layout is id, hex count, then one row and column pair per hex. For example, a 3 hex path for
	/// pier 0 gives [0, 3, r0, c0, r1, c1, r2, c2].
	/// </summary>
	List<int> EncodePath(int id, List<Hex> path)
	{
		List<int> encodedPath = new List<int>(path.Count * 2 + 2);
		encodedPath.Add(id);
		encodedPath.Add(path.Count);
		foreach (Hex hex in path) {
			GridLocation loc = hex.ToGridLocation();
			encodedPath.Add(loc.row);
			encodedPath.Add(loc.column);
		}
		return encodedPath;
	}

	// Caches paths for this user.
	public void SetPierPath(int pier, List<int> path)
	{
		MetaCard pathCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscIslandPath");
		if (pathCard == null) {
			Debug.LogError("NO ISLAND PATH CARD FOUND!");
			return;
		}

		Dictionary<int, List<int>> paths = pathCard.PierPaths();
		if (paths == null) {
			Debug.LogError("NO PATHS FOUND ON PATH CARD!");
			return;
		}

		// Writes into the dictionary the card returns, so the change only reaches the server
		// through CommitPathsToProfile.
		paths[pier] = path;
	}

	public void SetPierPath(int pier, List<GridLocation> path)
	{
		MetaCard pathCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscIslandPath");
		if (pathCard == null) {
			Debug.LogError("NO ISLAND PATH CARD FOUND!");
			return;
		}

		Dictionary<int, List<int>> paths = pathCard.PierPaths();
		if (paths == null) {
			Debug.LogError("NO PATHS FOUND ON PATH CARD!");
			return;
		}

		List<int> encodedPath = new List<int>(path.Count * 2);
		foreach (GridLocation loc in path) {
			encodedPath.Add(loc.row);
			encodedPath.Add(loc.column);
		}	
		paths[pier] = encodedPath;
	}

	/// <summary>
	/// Uses the same layout as EncodePath; the count is the pair count, so a stored list of 6 ints
	/// gives count 3.
	/// </summary>
	int[] EncodePaths(Dictionary<int, List<int>> paths)
	{
		List<int> encodedPaths = new List<int>();
		foreach (KeyValuePair<int, List<int>> path in paths) {
			encodedPaths.Add(path.Key);
			encodedPaths.Add(path.Value.Count / 2);
			encodedPaths.AddRange(path.Value);
		}
		return encodedPaths.ToArray();
	}

	// Sends paths back to server.
	public void CommitPathsToProfile(System.Action<bool> del)
	{
		MetaCard pathCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscIslandPath");
		if (pathCard == null) {
			Debug.LogError("NO ISLAND PATH CARD FOUND!");
			del(false);
			return;
		}

		Dictionary<int, List<int>> paths = pathCard.PierPaths();
		if (paths == null) {
			Debug.LogError("NO PATHS FOUND ON PATH CARD!");
			del(false);
			return;
		}

		// A null dictionary is checked before this call.
		int[] encodedPaths = EncodePaths(paths);

		MonoSingletonAuto<ProfileManager>.Instance.RequestMovePaths(encodedPaths, (err) =>
		{
			// Let caller know if we are validated or not.
			del(err);
		});
	}
}
