using System;

namespace ZALVATIA
{
	/// <summary>
	/// A named span of a timeline that PlayRange plays; at its end the controller plays endPlayRange
	/// when set, else does what endAction says.
	/// </summary>
	public sealed class TimelineRange : TimelineThread
	{
		public enum EndAction
		{
			/// <summary>Stop at the end time.</summary>
			Pause,
			/// <summary>Play the range again from its start.</summary>
			Loop
		}

		[Flags]
		public enum RangeFlags
		{
			None = 0
		}

		public EndAction endAction = EndAction.Pause;
		public RangeFlags rangeFlags = RangeFlags.None;
		public TimelineRange endPlayRange = null;
	}
}
