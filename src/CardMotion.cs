/*
 * Shrinks and pulls a child object back as the card turns away from front-facing, with a slow sine
 * yaw drift added each frame.
 */
using UnityEngine;

public class CardMotion : MonoBehaviour
{
	public Transform childObject;
    public UIButton card;

    private float time;
    private float cardRotationY;
    private float childTrans;

    private Vector3 childInitialPos;
    private Vector3 childInitialRot;
    private Vector3 childInitialScale;

	// Use this for initialization
	void Start () {
        childInitialPos = childObject.localPosition;
        childInitialRot = childObject.localEulerAngles;
        childInitialScale = childObject.localScale;
	}
	

	void Update ()
	{
	    if (card != null)
	        time += Time.deltaTime;

        if (childObject != null && card != null)
        {
            childTrans = Mathf.Deg2Rad*card.Rotation.y;
            // At 0° this gives 1.1, clamped to 1; at 90° it gives -0.6, clamped to 0, so the child
            // vanishes as the card turns edge-on.
            childTrans = Mathf.Cos(childTrans)*1.7f - 0.6f;
            childTrans = Mathf.Clamp01(childTrans);

            childObject.localScale = childTrans*childInitialScale;
            childObject.localPosition = new Vector3(childInitialPos.x, childInitialPos.y, childTrans*-100);
			// Additive, so the sine offsets accumulate frame by frame.
			childObject.localEulerAngles += new Vector3(0, Mathf.Sin(time) * 0.3f);

        }
	}
}
