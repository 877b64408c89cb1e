using UnityEngine;

/// <summary>
/// The full-screen transition between game flow stages: fade out and hold covered, then fade back
/// in. The fade runs on unscaled time, so pauses and slow motion do not hold it. Until Init (once
/// the global scenes are in) there is nothing to cover with, and a transition completes at once.
/// </summary>
public class TransitionManager : MonoSingletonAuto<TransitionManager>
{
	public enum Type
	{
		fade
	}

	private enum State
	{
		idle,
		fadingOut,
		holding,
		fadingIn
	}

	/// <summary>
	/// Seconds for a full fade out or in.
	/// </summary>
	public float fadeDuration = 0.3f;

	private State state = State.idle;
	private float coverage;
	private bool initialised;

	public void Init()
	{
		initialised = true;
		state = State.idle;
		coverage = 0f;
	}

	/// <summary>
	/// Covers the screen and holds it covered until StartTransitionIn or ForceStopTransition.
	/// </summary>
	public static void StartTransitionOutAndHold(Type type)
	{
		Instance.Begin(type, State.fadingOut);
	}

	/// <summary>
	/// Uncovers the screen from however far it is covered.
	/// </summary>
	public static void StartTransitionIn(Type type)
	{
		Instance.Begin(type, State.fadingIn);
	}

	/// <summary>
	/// True when no fade is running: the screen is either clear or held covered.
	/// </summary>
	public static bool TransitionComplete()
	{
		return Instance.state == State.idle || Instance.state == State.holding;
	}

	/// <summary>
	/// Ends any transition at once and leaves the screen clear.
	/// </summary>
	public static void ForceStopTransition()
	{
		Instance.state = State.idle;
		Instance.coverage = 0f;
	}

	private void Begin(Type newType, State newState)
	{
		state = newState;
		if (!initialised || fadeDuration <= 0f)
		{
			Step(1f);
		}
	}

	private void Update()
	{
		if (state == State.fadingOut || state == State.fadingIn)
		{
			Step(Time.unscaledDeltaTime / fadeDuration);
		}
	}

	private void Step(float amount)
	{
		if (state == State.fadingOut)
		{
			coverage = Mathf.Min(1f, coverage + amount);
			if (coverage >= 1f)
			{
				state = State.holding;
			}
		}
		else if (state == State.fadingIn)
		{
			coverage = Mathf.Max(0f, coverage - amount);
			if (coverage <= 0f)
			{
				state = State.idle;
			}
		}
	}
}
