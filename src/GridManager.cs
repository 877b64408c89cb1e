/*
 * Keeps a name-to-grid registry reachable through a singleton. The first grid registered under a
 * name stays until that name or that grid is deregistered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GridManager : MonoSingletonAuto<GridManager> 
{
	Dictionary<string, Grid> grids = new Dictionary<string, Grid>();

	public void Register(string name, Grid grid)
	{
		Grid tempGrid = null;
		// A duplicate name is ignored and does not replace the existing grid.
		if (!grids.TryGetValue (name, out tempGrid)) 
		{
			grids.Add (name, grid);
		}
	}

	public void DeRegister(string name)
	{
		if (grids.ContainsKey (name)) 
		{
			grids.Remove (name);
		}
	}

	public void DeRegister(Grid grid)
	{
		// Matches are copied to a list first, because removing from a dictionary while enumerating
		// it throws.
		List<KeyValuePair<string, Grid>> gridToRemoveList = grids.Where (x => x.Value == grid).ToList ();
		foreach (var item in gridToRemoveList) 
		{
			grids.Remove (item.Key);
		}
	}

	/// <summary>
	/// Returns null for an unknown name.
	/// </summary>
	public Grid Get(string name)
	{
		Grid returnGrid = null;
		grids.TryGetValue (name, out returnGrid);
		return returnGrid;
	}


}
