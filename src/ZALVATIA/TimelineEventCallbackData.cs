using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Passed to a controller's EventCallback when the playhead reaches an event; the callback's
	/// answer says whether playback goes on.
	/// </summary>
	public sealed class TimelineEventCallbackData : TimelineCallbackData
	{
		public enum EventTypeEnum
		{
			Event
		}

		public enum ReturnType
		{
			Continue,
			/// <summary>Stop playback at this event.</summary>
			Halt
		}

		private readonly EventTypeEnum eventType;

		public TimelineEventCallbackData(TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation, EventTypeEnum eventType)
			: base(timelineCtrl, threadAnimation)
		{
			this.eventType = eventType;
		}

		public EventTypeEnum EventType
		{
			get { return eventType; }
		}

		/// <summary>
		/// The event's object.
		/// </summary>
		public GameObject TimelineEvent
		{
			get { return TimelineThread.gameObject; }
		}
	}
}
