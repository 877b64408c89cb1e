// Stand-in for UnityEngine.ParticleSystem (Unity engine): nothing is simulated, so a system never has
// a particle alive; its emission settings and playback time are kept.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[SerializeField] bool m_EnableEmission = true;
		[SerializeField] float m_EmissionRate = 10f;
		float playbackTime;

		public bool enableEmission {
			get { return m_EnableEmission; }
			set { m_EnableEmission = value; }
		}

		public float emissionRate {
			get { return m_EmissionRate; }
			set { m_EmissionRate = value; }
		}

		public float time {
			get { return playbackTime; }
			set { playbackTime = value; }
		}

		public int particleCount {
			get { return 0; }
		}

		// Copies the live particles into the array and gives their number: there are none.
		public int GetParticles(Particle[] particles)
		{
			return 0;
		}

		public void SetParticles(Particle[] particles, int size)
		{
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public float lifetime { get; set; }
		}
	}
}
