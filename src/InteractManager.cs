/*
 * Tracks registered InteractControllers in a set, so adding the same controller twice keeps one
 * entry. ProcessInteractMessage tests every controller against a position. OnLevelExit empties the
 * set.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class InteractManager : MonoSingletonAuto<InteractManager>
{
	public HashSet<InteractController> interactList;

	public InteractManager()
	{
		interactList = new HashSet<InteractController>();
	}

	public void AddInteractObj(InteractController interactObj)
	{
		interactList.Add(interactObj);
	}

	public void RemoveInteractObj(InteractController interactObj)
	{
		interactList.Remove(interactObj);
	}

	private void OnLevelExit()
	{
		interactList.Clear();
	}

	public bool ProcessInteractMessage(Vector3 vProcessLocation)
	{
		bool anyActivated = false;
		foreach (InteractController interact in interactList)
		{
			// Using |= instead of || keeps testing the rest after one activates, so several
			// objects can open from one message.
			anyActivated |= interact.CheckActivationOK(vProcessLocation);
		}
		return anyActivated;
	}
}
