// Stand-in for the Unity engine's legacy animation component and its types (Animation, AnimationState,
// AnimationClip, AnimationEvent, PlayMode). Nothing is sampled here: the component keeps a real state
// record for each of its clips (enabled, weight, time, speed), found by clip name, and Play/Stop
// switch those records as the engine does.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		[SerializeField] AnimationClip m_Animation;
		[SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
		List<AnimationState> states;

		// The default clip.
		public AnimationClip clip {
			get { return m_Animation; }
			set {
				m_Animation = value;
				if (value != null && State(value.name) == null) {
					States().Add(new AnimationState(value));
				}
			}
		}

		// The state of the clip of that name, or null if this component has no such clip.
		public AnimationState this[string name] {
			get { return State(name); }
		}

		// Plays the named clip from its start; PlayMode.StopAll stops the others. False if there is no
		// clip of that name.
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = State(animation);
			if (state == null) {
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			if (mode == PlayMode.StopAll) {
				Stop();
			}
			state.enabled = true;
			state.weight = 1f;
			state.time = 0f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState state in States()) {
				state.enabled = false;
				state.time = 0f;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States()).GetEnumerator();
		}

		AnimationState State(string name)
		{
			foreach (AnimationState state in States()) {
				if (state.name == name) {
					return state;
				}
			}
			return null;
		}

		// One state a clip: the default clip and the component's clip list.
		List<AnimationState> States()
		{
			if (states == null) {
				states = new List<AnimationState>();
				List<AnimationClip> clips = new List<AnimationClip>(m_Animations);
				clips.Insert(0, m_Animation);
				foreach (AnimationClip c in clips) {
					if (c != null && !states.Exists(s => s.name == c.name)) {
						states.Add(new AnimationState(c));
					}
				}
			}
			return states;
		}
	}

	/// <summary>
	/// The playback record of one clip on an Animation component.
	/// </summary>
	public sealed class AnimationState
	{
		AnimationClip m_Clip;

		internal AnimationState(AnimationClip clip)
		{
			m_Clip = clip;
			speed = 1f;
		}

		public string name { get { return m_Clip.name; } }
		public float length { get { return m_Clip.length; } }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public float speed { get; set; }
	}

	// An animation clip asset: a blank placeholder here, with no curves (length 0).
	public class AnimationClip : Object
	{
		[SerializeField] float m_Length = 0f;

		public float length { get { return m_Length; } }
	}

	/// <summary>
	/// An event fired by an animation clip, with the parameters its handler reads.
	/// </summary>
	public sealed class AnimationEvent
	{
		public AnimationEvent()
		{
			stringParameter = string.Empty;
		}

		public string stringParameter { get; set; }
		public int intParameter { get; set; }
	}

	public enum PlayMode
	{
		StopAll = 4
	}
}
