using UnityEngine;

/// <summary>
/// Forwards eventID once at Start to the nearest BuildingController above it; does nothing without
/// one.
/// </summary>
public class BuildingEventBeacon : MonoBehaviour
{
	public string eventID = string.Empty;

	private void Start()
	{
		// pass our event on to the owning building
		BuildingController building = this.gameObject.GetComponentInParent<BuildingController>();
		if (building != null)
		{
			building.ProcessBuildingEvent(eventID);
		}
	}
}
