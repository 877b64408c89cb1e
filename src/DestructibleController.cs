/*
 * Collects every DestructibleScene below this object, inactive ones included, when Start runs.
 * DestructibleScene reads the two root-name constants to find its staticRoot and transformRoot
 * children.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestructibleController : MonoBehaviour
{
	public static readonly string staticRootName = "staticRoot";

	public static readonly string transformRootName = "transformRoot";

	private DestructibleScene[] destructibleScenes;

	private Dictionary<Collider[], DestructibleScene> colliderMap;

	private int activeSceneIndex;

	private DestructibleScene ActiveScene => destructibleScenes[activeSceneIndex];

	private void Start()
	{
		EnumerateScenes();
	}

	private void EnumerateScenes()
	{
		destructibleScenes = DoEnumerateScenes();
	}

	public DestructibleScene[] DoEnumerateScenes()
	{
		return GetComponentsInChildren<DestructibleScene>(true);
	}
}
