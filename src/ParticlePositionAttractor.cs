/*
 * Each frame, pulls this system's live particles toward Target by lerping from the target's offset
 * relative to this object back to each particle's own position. The blend factor is the particle's
 * lifetime value plus 0.2, or minus 0.1 in simple mode. Vector3.Lerp clamps the factor, so
 * particles with a higher value stay put and those near zero sit near the target.
 */
using UnityEngine;

public class ParticlePositionAttractor: MonoBehaviour {
	public GameObject Target;
    public bool simple;

	void Update () {
	
		ParticleSystem particleSystem = GetComponent<ParticleSystem>();
		if (particleSystem && particleSystem.particleCount != 0)
		{
			// A new array sized to the current count is allocated every frame.
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];
			int count = particleSystem.GetParticles(particles);
			for (int i = 0, l = count; i < l; ++i)
			{
				if (Target != null)
				{
                    if (!simple)
                    {
					    // Lifetime 0.3 gives 0.5, placing the particle halfway between the target
					    // offset and where it was.
					    particles[i].position = Vector3.Lerp(Target.transform.position - transform.position, particles[i].position, ((particles[i].lifetime)  + 0.2f));
                    }
                    else
                    {

                        particles[i].position = Vector3.Lerp(Target.transform.position - transform.position, particles[i].position, ((particles[i].lifetime) - 0.1f));
                    }
				}
			}
			particleSystem.SetParticles(particles, count);
		}
	}
}
