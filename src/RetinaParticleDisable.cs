using UnityEngine;

/// <summary>
/// Shows the retina particle object only on HD definition and the other one otherwise. The same
/// check runs in Start and OnEnable, so re-enabling picks up a changed definition.
/// </summary>
public class RetinaParticleDisable : MonoBehaviour
{
	public GameObject RetinaParticles;
	public GameObject NonRetinaParticles;

	// Use this for initialization
	void Start ()
	{
		RetinaParticles.SetActive(UIManager.Definition == UIDefinition.HD);
        NonRetinaParticles.SetActive(UIManager.Definition != UIDefinition.HD);
	}

	void OnEnable()
    {
        RetinaParticles.SetActive(UIManager.Definition == UIDefinition.HD);
        NonRetinaParticles.SetActive(UIManager.Definition != UIDefinition.HD);
	}
}
