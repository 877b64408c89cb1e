/*
 * Decides whether this object belongs to the active lighting preset. TryEnable activates or
 * deactivates the object on that answer, while CanEnable only reports it.
 */
using UnityEngine;

public sealed class LightingEnabler : MonoBehaviour
{
	/// <summary>
	/// A preset bitmask, where zero means matching by presetName instead. For example, flags 5
	/// matches index 1 or 4 but not 2.
	/// </summary>
	public int    flags;
	public string presetName = string.Empty;

	//=========================================================================
	//=========================================================================
	public void TryEnable(string currentPreset, int index)
	{
		if (flags != 0)
		{
			gameObject.SetActive((flags & index) != 0);
		}
		else
		{
			gameObject.SetActive(currentPreset == presetName);
		}
	}

	//=========================================================================
	//=========================================================================
	public bool CanEnable(string currentPreset, int index)
	{
		if (flags != 0)
		{
			return (flags & index) != 0;
		}
		else
		{
			return currentPreset == presetName;
		}
	}
}
