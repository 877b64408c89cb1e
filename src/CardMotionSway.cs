/*
 * Adds a small continuous sine sway to the object's local rotation, phase-shifted per instance.
 */
using UnityEngine;

public class CardMotionSway : MonoBehaviour
{
    private float time;
    private Transform trans;
    private float random;
    public bool enableScaleHack;
	// Use this for initialization
	void Start () {
        trans = transform;
        time = 0;
        // Integer overload, so the phase is a whole number from 0 to 89.
        random = Random.Range(0, 90);

        if (enableScaleHack)
        {
            UIGrid grid = GetComponent<UIGrid>();
            if (grid != null)
            {
                grid.ZIndex = -125*(int) UIManager.DefinitionScalar;
            }
        }
	}
	
	// Update is called once per frame
	void Update () {

        time += Time.deltaTime;

	    if (trans != null)
	    {
	        // Added to the current angles each frame, so the sway accumulates.
	        trans.localEulerAngles += new Vector3(Mathf.Sin((time*0.4f) + random)*0.02f, Mathf.Sin(time + random)*0.05f, 0);
	    }
        
	}
}
