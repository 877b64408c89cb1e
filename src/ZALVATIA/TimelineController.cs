using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Plays a timeline: its clock (the TimeModifier on its object) runs from 0 to endTime when it is
	/// enabled, or over a range that PlayRange picks. Threads below it that are not ranges fire
	/// EventCallback when the playhead reaches their start; a playing range reports to RangeCallback
	/// every frame and when it completes.
	/// </summary>
	public class TimelineController : MonoBehaviour
	{
		public delegate TimelineEventCallbackData.ReturnType EventCallbackDelegate(TimelineEventCallbackData cbData);
		public delegate void RangeCallbackDelegate(TimelineRangeCallbackData cbData);

		/// <summary>
		/// Length of the whole timeline.
		/// </summary>
		public float endTime = 0f;

		/// <summary>
		/// Plays the whole timeline when enabled with no range playing.
		/// </summary>
		public bool autoPlay = true;

		public EventCallbackDelegate EventCallback;
		public RangeCallbackDelegate RangeCallback;

		private TimeModifier timeModifier;
		private List<TimelineThreadAnimation> threads;
		private TimelineRangeEntry activeRange;
		private TimelineThreadAnimation activeRangeAnimation;
		private bool playing;
		// Events at the playhead's first position fire too on the next frame (a play just began).
		private bool includeStart;

		/// <summary>
		/// The range playing, or null.
		/// </summary>
		public TimelineRangeEntry ActiveRange
		{
			get { return activeRange; }
		}

		/// <summary>
		/// The playhead; setting it moves it without firing events.
		/// </summary>
		public float Time
		{
			get { return GetTimeModifierComponent().LocalTime; }
			set { GetTimeModifierComponent().LocalTime = value; }
		}

		public TimeModifier GetTimeModifierComponent()
		{
			if (timeModifier == null)
			{
				timeModifier = GetComponent<TimeModifier>();
				if (timeModifier == null)
				{
					timeModifier = gameObject.AddComponent<TimeModifier>();
				}
				timeModifier.drivenByTimeline = true;
			}
			return timeModifier;
		}

		void OnEnable()
		{
			if (autoPlay && activeRange == null)
			{
				playing = true;
				includeStart = true;
			}
		}

		public bool PlayRange(string rangeName)
		{
			return PlayRange(rangeName, false);
		}

		/// <summary>
		/// Plays the range named rangeName from its start; with continueIfActive a range already
		/// playing under that name goes on instead. False when there is no such range.
		/// </summary>
		public bool PlayRange(string rangeName, bool continueIfActive)
		{
			if (continueIfActive && activeRange != null && activeRange.identifier == rangeName)
			{
				return true;
			}
			TimelineRange range = FindRange(rangeName);
			if (range == null)
			{
				return false;
			}
			Play(rangeName, range.StartTime, range.EndTime, range.endAction, range.rangeFlags, range);
			return true;
		}

		/// <summary>
		/// Plays the span from startTime to endTime with the given end action.
		/// </summary>
		public bool PlayRange(float startTime, float endTime, TimelineRange.EndAction endAction, TimelineRange.RangeFlags rangeFlags, bool continueIfActive)
		{
			if (continueIfActive && activeRange != null && activeRange.timelineRange == null && activeRange.startTime == startTime && activeRange.endTime == endTime)
			{
				return true;
			}
			Play(string.Empty, startTime, endTime, endAction, rangeFlags, null);
			return true;
		}

		private void Play(string identifier, float start, float end, TimelineRange.EndAction endAction, TimelineRange.RangeFlags flags, TimelineRange range)
		{
			activeRange = new TimelineRangeEntry {
				identifier = identifier,
				startTime = start,
				endTime = end,
				timelineRange = range,
				endAction = endAction,
				rangeFlags = flags
			};
			activeRangeAnimation = new TimelineThreadAnimation(range);
			Time = start;
			playing = true;
			includeStart = true;
		}

		private TimelineRange FindRange(string rangeName)
		{
			foreach (TimelineThreadAnimation anim in Threads())
			{
				TimelineRange range = anim.threadComponent as TimelineRange;
				if (range != null && range.name == rangeName)
				{
					return range;
				}
			}
			return null;
		}

		// The threads of this controller: those below it that no nearer controller owns.
		private List<TimelineThreadAnimation> Threads()
		{
			if (threads == null)
			{
				threads = new List<TimelineThreadAnimation>();
				foreach (TimelineThread thread in GetComponentsInChildren<TimelineThread>(true))
				{
					if (OwnerOf(thread) == this)
					{
						threads.Add(new TimelineThreadAnimation(thread));
					}
				}
			}
			return threads;
		}

		private static TimelineController OwnerOf(TimelineThread thread)
		{
			for (Transform t = thread.transform; t != null; t = t.parent)
			{
				TimelineController c = t.GetComponent<TimelineController>();
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		/// <summary>
		/// Advances the playhead by this frame's time (called every frame, or by hand to show the
		/// first frame of a range at once).
		/// </summary>
		public void Update()
		{
			if (!playing)
			{
				return;
			}
			float from = Time;
			GetTimeModifierComponent().Advance();
			float end = activeRange != null ? activeRange.endTime : endTime;
			float to = Mathf.Min(Time, end);
			Time = to;
			bool paused = FireEvents(from, to, includeStart);
			includeStart = false;
			if (paused)
			{
				return;
			}
			if (activeRange != null && RangeCallback != null)
			{
				RangeCallback(new TimelineRangeCallbackData(this, activeRangeAnimation, TimelineRangeCallbackData.CallbackTypes.OnUpdate));
			}
			if (to >= end)
			{
				Finish();
			}
		}

		// Fires the events whose start lies in (from, to], or [from, to] on the first frame of a play.
		// True when a callback halted playback.
		private bool FireEvents(float from, float to, bool fromIncluded)
		{
			foreach (TimelineThreadAnimation anim in Threads())
			{
				TimelineThread thread = anim.threadComponent;
				if (thread == null || thread is TimelineRange)
				{
					continue;
				}
				float t = thread.StartTime;
				if ((fromIncluded ? t >= from : t > from) && t <= to)
				{
					if (EventCallback != null && EventCallback(new TimelineEventCallbackData(this, anim, TimelineEventCallbackData.EventTypeEnum.Event)) == TimelineEventCallbackData.ReturnType.Halt)
					{
						Time = t;
						playing = false;
						return true;
					}
				}
			}
			return false;
		}

		private void Finish()
		{
			TimelineRangeEntry finished = activeRange;
			if (finished == null)
			{
				playing = false;
				return;
			}
			if (RangeCallback != null)
			{
				RangeCallback(new TimelineRangeCallbackData(this, activeRangeAnimation, TimelineRangeCallbackData.CallbackTypes.OnComplete));
			}
			if (activeRange != finished)
			{
				// The callback started another range.
				return;
			}
			if (finished.timelineRange != null && finished.timelineRange.endPlayRange != null)
			{
				PlayRange(finished.timelineRange.endPlayRange.name, false);
			}
			else if (finished.endAction == TimelineRange.EndAction.Loop && finished.endTime > finished.startTime)
			{
				Time = finished.startTime;
				includeStart = true;
			}
			else
			{
				activeRange = null;
				activeRangeAnimation = null;
				playing = false;
			}
		}
	}
}
