/*
 * Holds inspector data: a list of path-set transforms and debugForcePathSet, which defaults to -1.
 * Start does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPointRandomPath : MonoBehaviour
{
	public int debugForcePathSet = -1;
	public List<Transform> pathSets;

	public SpawnPointRandomPath()
	{
		debugForcePathSet = -1;
		pathSets = new List<Transform>();
	}

	private void Start()
	{
	}
}
