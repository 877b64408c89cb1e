// Stand-in for UnityEngine.Animator and its types (Unity engine). No animation is evaluated here, but
// the animator keeps what the game reads back: a real parameter store (floats, bools and triggers
// by name hash; integer parameters are never read back, so setting one keeps nothing), the state last played or cross-faded to on its one layer, and that state's
// normalized time, which advances with the clock at the animator's speed. No clips load, so every
// state has a nominal length of one second. Root motion, IK, look-at and target matching are inert.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// A state in play: its hash, and its normalized time as it stood at a clock time.
		class StateRecord
		{
			public int hash;
			public float normalizedAt;
			public float clock;
		}

		const float StateLength = 1f;

		[SerializeField] RuntimeAnimatorController m_Controller;
		[SerializeField] bool m_ApplyRootMotion;
		float animatorSpeed = 1f;
		Dictionary<int, float> floats = new Dictionary<int, float>();
		// Bool parameters and triggers (a set trigger reads as true until it is reset).
		Dictionary<int, bool> bools = new Dictionary<int, bool>();
		StateRecord current;
		StateRecord next;
		float transitionEnd;

		// The engine's name hash: CRC-32 of the name, so it is stable across runs.
		public static int StringToHash(string name)
		{
			return (int)Crc32.Of(name);
		}

		public RuntimeAnimatorController runtimeAnimatorController {
			get { return m_Controller; }
			set {
				// A new controller starts over, as the engine rebinds: no state, default parameters.
				m_Controller = value;
				current = null;
				next = null;
				floats.Clear();
				bools.Clear();
			}
		}

		public bool isInitialized {
			get { return m_Controller != null && isActiveAndEnabled; }
		}

		public bool applyRootMotion {
			get { return m_ApplyRootMotion; }
			set { m_ApplyRootMotion = value; }
		}

		// Nothing moves the root here.
		public Vector3 deltaPosition {
			get { return Vector3.zero; }
		}

		public Quaternion deltaRotation {
			get { return Quaternion.identity; }
		}

		public float speed {
			get { return animatorSpeed; }
			set {
				// Fold the time run so far into the states, so a new speed only affects what follows.
				Fold(current);
				Fold(next);
				animatorSpeed = value;
			}
		}

		// Parameters

		public float GetFloat(int id)
		{
			float value;
			return floats.TryGetValue(id, out value) ? value : 0f;
		}

		public void SetFloat(int id, float value)
		{
			floats[id] = value;
		}

		public void SetInteger(int id, int value)
		{
		}

		public bool GetBool(int id)
		{
			bool value;
			return bools.TryGetValue(id, out value) && value;
		}

		public void SetBool(int id, bool value)
		{
			bools[id] = value;
		}

		public void SetTrigger(int id)
		{
			bools[id] = true;
		}

		public void ResetTrigger(int id)
		{
			bools[id] = false;
		}

		// States

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			current = NewState(stateNameHash, normalizedTime);
			next = null;
		}

		// The state becomes the next one, then the current one once the transition (in units of the
		// state's length) has run.
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime)
		{
			Promote();
			next = NewState(stateNameHash, normalizedTime);
			transitionEnd = Time.time + transitionDuration * StateLength;
			Promote();
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Promote();
			return Info(current);
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			Promote();
			return Info(next);
		}

		static StateRecord NewState(int hash, float normalizedTime)
		{
			// The engine's default (negative infinity) starts the state from its beginning.
			float start = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			return new StateRecord { hash = hash, normalizedAt = start, clock = Time.time };
		}

		void Promote()
		{
			if (next != null && Time.time >= transitionEnd) {
				current = next;
				next = null;
			}
		}

		float NormalizedTime(StateRecord s)
		{
			return s.normalizedAt + (Time.time - s.clock) * animatorSpeed / StateLength;
		}

		void Fold(StateRecord s)
		{
			if (s != null) {
				s.normalizedAt = NormalizedTime(s);
				s.clock = Time.time;
			}
		}

		AnimatorStateInfo Info(StateRecord s)
		{
			return s == null ? new AnimatorStateInfo() : new AnimatorStateInfo(s.hash, NormalizedTime(s));
		}

		// Inert: there is no skeleton to pose or move.

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
		{
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float value)
		{
		}

		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation)
		{
		}

		public void SetIKRotationWeight(AvatarIKGoal goal, float value)
		{
		}

		public void SetLookAtPosition(Vector3 lookAtPosition)
		{
		}

		public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
		{
		}

		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime)
		{
		}

		public void InterruptMatchTarget(bool completeMatch)
		{
		}
	}

	/// <summary>
	/// What an animator layer is playing: the state's name hash and its normalized time.
	/// </summary>
	public struct AnimatorStateInfo
	{
		int m_Name;
		float m_NormalizedTime;

		internal AnimatorStateInfo(int nameHash, float normalizedTime)
		{
			m_Name = nameHash;
			m_NormalizedTime = normalizedTime;
		}

		public int nameHash { get { return m_Name; } }
		public int shortNameHash { get { return m_Name; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}

	// An animator controller asset: blank here (assets load as blank placeholders).
	public class RuntimeAnimatorController : Object
	{
	}

	public enum AvatarIKGoal
	{
		LeftHand = 2
	}

	public enum AvatarTarget
	{
		Root
	}

	public struct MatchTargetWeightMask
	{
		public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
		{
		}
	}
}
