/*
 * Scales the parent building transform and plays timeline ranges on a sibling controller. As a
 * pooled component it fetches the controller on start, resets the scale to one, and drops the
 * controller when recycled. While the default range is active, the scale is forced back to one
 * every frame.
 */
using UnityEngine;

public class BuildingTimelineHelper : MonoBehaviour, IPoolRecycleable
{
	ZALVATIA.TimelineController		timelineController;

	Vector3						scale = Vector3.one;

	Vector3						prevScale = Vector3.one;

	void	IPoolRecycleable.PoolObject_Warmup()
	{
	}

	void	IPoolRecycleable.PoolObject_Start()
	{
		timelineController = GetComponent<ZALVATIA.TimelineController>();
		BuildingScale = Vector3.one;
	}

	void	IPoolRecycleable.PoolObject_OnDestroy()
	{
		timelineController = null;
	}

	public Vector3	BuildingScale
	{
		get { return scale; }
		// Every assignment pushes the new value onto the parent building.
		set { prevScale = scale; scale = value; UpdateBuilding(); }
	}

	Transform	GetBuilding()
	{
		Transform	parent = this.transform.parent;

		if (parent != null)
		{
			return parent;
		}

		return null;
	}

	public void	UpdateBuilding()
	{
		Transform	building = GetBuilding();

		if (building != null)
		{
			if (scale != prevScale || scale != building.localScale)
			{
				building.localScale = scale;
			}
		}
	}

	void	Update()
	{
		if (this.timelineController != null && this.timelineController.ActiveRange != null &&
			this.timelineController.ActiveRange.identifier == "DefaultRange")
		{
			BuildingScale = Vector3.one;
		}
	}

	public void PlayTimelineRange(string range, bool force = true)
	{
		if (timelineController)
		{
			// Without force, a range that is already playing is not restarted.
			if (force || (timelineController.ActiveRange == null || timelineController.ActiveRange.identifier != range))
				timelineController.PlayRange(range);
		}
	}
};
