// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (Unity engine): real curve maths.
// Evaluate interpolates between keys with cubic Hermite splines from the keys' tangents, holds the
// first and last values outside the keys' range, and steps where a tangent is infinite.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A key of a curve: a value at a time, with the slopes coming in and going out.
	/// </summary>
	public struct Keyframe
	{
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	/// <summary>
	/// A curve through keyframes, kept sorted by time.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Curve = new Keyframe[0];

		// The curve's value at a time; 0 for a curve with no keys.
		public float Evaluate(float time)
		{
			Keyframe[] k = m_Curve;
			if (k.Length == 0) {
				return 0f;
			}
			if (time <= k[0].time) {
				return k[0].value;
			}
			if (time >= k[k.Length - 1].time) {
				return k[k.Length - 1].value;
			}
			int i = 1;
			while (k[i].time < time) {
				i++;
			}
			Keyframe a = k[i - 1], b = k[i];
			float dt = b.time - a.time;
			if (dt <= 0f) {
				return b.value;
			}
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) {
				return a.value;
			}
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
		}
	}
}
