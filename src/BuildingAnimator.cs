/*
 * Spins this transform and every child transform, inactive ones included, whose lowercased name
 * contains applyToName, by rotateX/Y/Z degrees per second about their local axes. An empty
 * applyToName matches every child, because any string contains the empty string. With useSinWave,
 * each frame's angle is scaled by the cosine of a phase advancing sinWaveRate degrees per second,
 * so the spin swings back and forth.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingAnimator : MonoBehaviour
{
    public bool useSinWave;
    private float sinWaveTimer = 0;

    public float rotateX;
    public float rotateY;
    public float rotateZ;
    public float sinWaveRate = 180;

    // the following are names of children to match and apply to
    // can be subset of name
    public string applyToName = string.Empty;
	private List<Transform> applyToList = new List<Transform>();

    void Start()
    {
	    applyToName = applyToName.ToLower();
		var transforms = GetComponentsInChildren<Transform>(true);
        foreach (var transform in transforms)
        {
            if (transform.name.ToLower().Contains(applyToName))
            {
				applyToList.Add(transform);
            }
        }
    }

    void Update()
    {
        float t = Time.deltaTime;

        // meant to get to -1 to 1
        if (useSinWave)
        {
            sinWaveTimer += sinWaveRate * Mathf.Deg2Rad * Time.deltaTime;
            // With sinWaveRate 180 the phase grows by pi per second, so cos has a 2 second period
            // and the spin direction reverses every second.
            t *= Mathf.Cos(sinWaveTimer);
        }

        var q = Quaternion.Euler(rotateX * t, rotateY * t, rotateZ * t);

        // apply rotation
        foreach (var applyTo in applyToList)
        {
            // Multiplying on the right applies q in the transform's own local axes rather than
            // world axes.
            applyTo.rotation = applyTo.rotation * q;
        }
    }
}
