/*
 * A singleton that runs registered draw callbacks from one OnGUI, once per GUI event, while
 * debugEnable is set. Callbacks are added and removed through static methods, and duplicates are
 * ignored. Each callback runs against a snapshot of the list, and the GUI matrix, colour and depth
 * are restored after it.
 */
using UnityEngine;
using System.Collections.Generic;


//=========================================================================
//=========================================================================
public sealed class OnGUIManager : MonoSingletonAuto< OnGUIManager >
{
	public delegate void PerformOnGUIDelegate();

	List<PerformOnGUIDelegate> delegateList = new List<PerformOnGUIDelegate>();
	List<PerformOnGUIDelegate> delegateListTempClone = new List<PerformOnGUIDelegate>();

	public bool debugEnable = true;

	//=========================================================================
	//=========================================================================
	public static void Add(PerformOnGUIDelegate del)
	{
		if (!MonoSingletonAuto<OnGUIManager>.Instance.delegateList.Contains(del))
		{
			MonoSingletonAuto<OnGUIManager>.Instance.delegateList.Add(del);
		}
	}

	//=========================================================================
	//=========================================================================
	public static void Remove(PerformOnGUIDelegate del)
	{
		// may be called on Destroy of something when the OnGUIManager has already been deleted
		if (!MonoSingletonAuto<OnGUIManager>.ValidInstance())
			return;

		if (MonoSingletonAuto<OnGUIManager>.Instance.delegateList.Contains(del))
		{
			MonoSingletonAuto<OnGUIManager>.Instance.delegateList.Remove(del);
		}
	}

	//=========================================================================
	//=========================================================================
	public void Awake()
	{
		// With layout off, Unity skips the Layout event, so callbacks must use GUI calls rather
		// than GUILayout.
		useGUILayout = false;
	}

	//=========================================================================
	//=========================================================================
	public void OnGUI()
	{
		if (!debugEnable)
			return;

		// Iterating a copy lets a callback add or remove entries without invalidating the foreach.
		delegateListTempClone.Clear();
		delegateListTempClone.AddRange(delegateList);

		var oldMatrix = GUI.matrix;
		var oldColor  = GUI.color;
		var oldDepth  = GUI.depth;
		foreach (var del in delegateListTempClone)
		{
			del();

			// Restoring these after each call stops one callback's transform, tint or depth from
			// leaking into the next.
			GUI.matrix = oldMatrix;
			GUI.color  = oldColor;
			GUI.depth  = oldDepth;
		}
	}
}
