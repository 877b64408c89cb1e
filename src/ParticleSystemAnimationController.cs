/*
 * Scales a particle system's emission from an Animator float parameter: Start records the starting
 * rate as the maximum and hashes curveName, and each Update sets emission to that maximum times
 * the value, truncated to a whole number.
 */
using UnityEngine;

public class ParticleSystemAnimationController : MonoBehaviour {

    public Animator anim;
    public string curveName = string.Empty;
    public int curveHash;

    public ParticleSystem pSys;
    public float maxEmission;

    void Start()
    {
        pSys = GetComponent<ParticleSystem>();
        if (pSys)
        {
            maxEmission = pSys.emissionRate;
        }
        if(anim)
        {
            curveHash = Animator.StringToHash(curveName);
        }
    }

    void Update () 
    {
        if (anim)
        {
            float val = anim.GetFloat(curveHash);

            float newVal = val * maxEmission;
            pSys.emissionRate = (int)newVal;
        }
	}
}
