/*
 * Exposes an array of materials on a single-instance Unity component built on MonoSingleton.
 */
using UnityEngine;

public sealed class WarmupManager : MonoSingleton<WarmupManager>
{
	public Material[] shaderMaterials;

	public static void Init()
	{
	}

	private void Update()
	{
	}

	public void OnWillSaveScene()
	{
	}
}
