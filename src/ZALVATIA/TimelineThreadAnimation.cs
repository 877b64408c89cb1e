namespace ZALVATIA
{
	/// <summary>
	/// A controller's playback record of one of its threads, handed to callbacks.
	/// </summary>
	public sealed class TimelineThreadAnimation
	{
		public TimelineThread threadComponent;

		public TimelineThreadAnimation(TimelineThread thread)
		{
			threadComponent = thread;
		}
	}
}
