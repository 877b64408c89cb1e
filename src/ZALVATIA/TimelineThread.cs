using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// A track of a TimelineController, from StartTime to EndTime (seconds of timeline time). A
	/// thread that is not a range fires an event on its controller when the playhead reaches its start.
	/// </summary>
	public class TimelineThread : MonoBehaviour
	{
		public float startTime = 0f;
		public float endTime = 0f;

		public float StartTime
		{
			get { return startTime; }
		}

		public float EndTime
		{
			get { return endTime; }
		}
	}
}
