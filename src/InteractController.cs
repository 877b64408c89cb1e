/*
 * Makes an object with a TimelineController interactable. Start plays the wait range and registers
 * the controller with InteractManager. CheckActivationOK plays the activate range when a position
 * comes within interactRange. With removeOnActivate, activation only flags the controller and
 * Update unregisters it later, so the manager's set is not changed while ProcessInteractMessage
 * iterates it. An object without a TimelineController is never registered and cannot activate.
 */
using ZALVATIA;
using UnityEngine;

public class InteractController : MonoBehaviour
{
	public float interactRange;
	private float interactRangeSQ;
	public bool rangeCheck2d;
	public string waitRangeName;
	public string activateRangeName;
	public bool removeOnActivate;
	private TimelineController timelineController;
	public Transform objectLocator;
	private bool markedForRemove;

	public InteractController()
	{
		interactRange = 3f;
		// Holding the squared range lets distances be compared without a square root. Start
		// recomputes it from the inspector value.
		interactRangeSQ = 9f;
		rangeCheck2d = true;
		waitRangeName = "Closed";
		activateRangeName = "Open";
		removeOnActivate = true;
	}

	private void Start()
	{
		if (timelineController == null)
		{
			timelineController = GetComponent<TimelineController>();
		}
		if ((bool)timelineController)
		{
			timelineController.PlayRange(waitRangeName, false);
			MonoSingletonAuto<InteractManager>.Instance.AddInteractObj(this);
		}
		interactRangeSQ = interactRange * interactRange;
	}

	private void Update()
	{
		if (markedForRemove)
		{
			// This runs every frame while the flag is set; removing an entry that is no longer in
			// the set has no effect.
			MonoSingletonAuto<InteractManager>.Instance.RemoveInteractObj(this);
		}
	}

	public void ActivateMe()
	{
		if ((bool)timelineController)
		{
			timelineController.PlayRange(activateRangeName, false);
			if (removeOnActivate)
			{
				markedForRemove = true;
			}
		}
	}

	private void OnDestroy()
	{
		if (MonoSingletonAuto<InteractManager>.ValidInstance())
		{
			MonoSingletonAuto<InteractManager>.Instance.RemoveInteractObj(this);
		}
	}

	public bool CheckActivationOK(Vector3 vActivationPos)
	{
		Vector3 objectPosition = base.transform.position;
		if (objectLocator != null)
		{
			objectPosition = objectLocator.position;
		}
		Vector3 offset = vActivationPos - objectPosition;
		// Example with range 3 and offset (2, 5, 2): the 2D check drops y, gives 8 < 9 and
		// activates, while the 3D check gives 33 and fails.
		if (rangeCheck2d)
		{
			offset.y = 0f;
		}
		float sqrDistance = offset.sqrMagnitude;
		if (sqrDistance < interactRangeSQ)
		{
			// Passing the check triggers activation as a side effect.
			ActivateMe();
			return true;
		}
		return false;
	}
}
