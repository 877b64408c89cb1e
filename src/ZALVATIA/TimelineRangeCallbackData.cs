namespace ZALVATIA
{
	/// <summary>
	/// Passed to a controller's RangeCallback each frame a range plays and when it completes;
	/// TimelineThread is the range (null for a range given by times).
	/// </summary>
	public sealed class TimelineRangeCallbackData : TimelineCallbackData
	{
		public enum CallbackTypes
		{
			OnUpdate,
			OnComplete
		}

		private readonly CallbackTypes callbackType;

		public TimelineRangeCallbackData(TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation, CallbackTypes callbackType)
			: base(timelineCtrl, threadAnimation)
		{
			this.callbackType = callbackType;
		}

		public CallbackTypes CallbackType
		{
			get { return callbackType; }
		}
	}
}
