using UnityEngine;

/// <summary>
/// A local clock: LocalTime runs at TimeScale times game time (or real time with
/// EnableRealtimeUpdate, so it keeps going while the game is paused). A TimelineController drives
/// the clock on its object itself; elsewhere it runs every frame.
/// </summary>
public sealed class TimeModifier : MonoBehaviour
{
	public float TimeScale = 1f;
	public bool EnableRealtimeUpdate = false;

	public float LocalTime { get; set; }

	// Set by a TimelineController that advances this clock from its own Update.
	internal bool drivenByTimeline;

	/// <summary>
	/// Moves the clock on by this frame's scaled time and returns that step.
	/// </summary>
	internal float Advance()
	{
		float step = (EnableRealtimeUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * TimeScale;
		LocalTime += step;
		return step;
	}

	void Update()
	{
		if (!drivenByTimeline)
		{
			Advance();
		}
	}
}
