using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// The game's ID of a timeline event, read by the event callbacks.
	/// </summary>
	public sealed class TimelineEventData : MonoBehaviour
	{
		public string eventID = string.Empty;
	}
}
