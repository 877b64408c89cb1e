/*
 * Describes an island's hex-grid layout. The first call to PierLocations turns the pier entries
 * from "row,column" text into grid locations, and later calls return the cached list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class IslandCardDefinition : CardDefinition, ISerializationCallbackReceiver 
{
	public int[]		hexGridCenter				= null;
	public int			hexIslandRadius				= 0;
	public string[]		pierLocation				= null;
	public string[]		pierPath					= null;
	public string[]		map							= null;
	
	List<GridLocation>	resolvedPierLocations		= null;

	public void OnBeforeSerialize ()
	{
	}
	
	public void OnAfterDeserialize ()
	{
		PoolBaseStrings();
	}



	public List<GridLocation> PierLocations()
	{
		if (resolvedPierLocations == null)
		{
			resolvedPierLocations = new List<GridLocation>();
			
			// pierLocation must be set by the first call. Entries that don't split into exactly
			// two integers are skipped; "3,5" becomes GridLocation(5, 3), with the column passed
			// first.
			foreach (string pier in pierLocation)
			{
				// Format rows, columns.
				string[] rowColumn = pier.Split(new char[]{','});
				if (rowColumn.Length != 2)
				{
					continue;
				}
				
				int row;
				if (!int.TryParse(rowColumn[0], out row))
				{
					continue;
				}
				
				int column;
				if (!int.TryParse(rowColumn[1], out column))
				{
					continue;
				}
				
				GridLocation location = new GridLocation(column, row);
				resolvedPierLocations.Add(location);
			}
		}
		
		return resolvedPierLocations;
	}
}
