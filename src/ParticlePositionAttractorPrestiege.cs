/*
 * Pulls each live particle toward Target's world position by lerping with its lifetime value plus
 * 0.2 as the factor, then writes the particles back.
 */
using UnityEngine;

public class ParticlePositionAttractorPrestiege : MonoBehaviour {
	
	public GameObject Target;
	
	void Update () {
		
		ParticleSystem particleSystem = GetComponent<ParticleSystem>();
		if (particleSystem && particleSystem.particleCount != 0)
		{
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];
			int count = particleSystem.GetParticles(particles);
			for (int i = 0, l = count; i < l; ++i)
			{
				if (Target != null)
				{
					// Lifetime 0.8 or more gives 1 and leaves the particle in place; lifetime 0
					// moves it 80% of the way to the target.
					particles[i].position = Vector3.Lerp(Target.transform.position, particles[i].position, ((particles[i].lifetime) + 0.2f));
				}
			}
			particleSystem.SetParticles(particles, count);
		}
	}
}
