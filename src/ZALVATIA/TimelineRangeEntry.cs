using System;

namespace ZALVATIA
{
	/// <summary>
	/// Class to hold a mapping of timeline ranges to game callbacks
	/// </summary>
	public sealed class TimelineRangeEntry
	{
		public string 					identifier;								// ID of this range
		public float                    startTime;                              // When this callback should start
		/// <summary>
		/// Optional end time.
		/// </summary>
		public float                    endTime;                                // When this callback should end (optional)
		/// <summary>
		/// The range to play, along with how it ends and what its flags are.
		/// </summary>
		public TimelineRange			timelineRange;							// Range to Play
		public TimelineRange.EndAction	endAction;								// Override for the end action in the timeline
		public TimelineRange.RangeFlags rangeFlags;								// Flags that describe how the timeline should interpret the range
	}
	
	
	/// <summary>
	/// Passed to timeline callbacks; it carries the controller that fired the callback and the
	/// thread animation involved.
	/// </summary>
	public class TimelineCallbackData
	{
		private TimelineController              timelineCtrl;		// Timeline Controller that invoked the callback
		private TimelineThreadAnimation         threadAnimation;    // Thread animation associated with this callback
		

		// Constructor
		public TimelineCallbackData( TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation )
		{
			this.timelineCtrl = timelineCtrl;
			this.threadAnimation = threadAnimation;
		}

        public TimelineController TimelineController
        {
            get { return this.timelineCtrl; }
        }

        public TimelineThreadAnimation TimelineThreadAnimation
        {
            get { return this.threadAnimation; }
        }

        public TimelineThread TimelineThread
        {
            // Throws if the object was built with a null threadAnimation.
            get { return this.threadAnimation.threadComponent; }
        }
	}

    /// <summary>
    /// Also records whether the thread was enabled or disabled.
    /// </summary>
    public sealed class TimelineThreadCallbackData : TimelineCallbackData
    {
        private CallbackTypes callbackType;

        public enum CallbackTypes
        {
            OnEnable = 0,
            OnDisable,
        }

        public TimelineThreadCallbackData( TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation, CallbackTypes callbackType )
            : base( timelineCtrl, threadAnimation )
        {
            this.callbackType = callbackType;
        }

        public CallbackTypes CallbackType
        {
            get { return this.callbackType; }
        }
    }
}
