using UnityEngine;

/// <summary>
/// Layers looked up by name in the project's layer table.
/// </summary>
public static class AutoLayer
{
	public static int Shine
	{
		get { return LayerMask.NameToLayer("Shine"); }
	}
}
