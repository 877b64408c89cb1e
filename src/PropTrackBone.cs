/*
 * Makes this object copy the position and rotation of a named bone on a nearby character while the
 * owner animator's PropTrackWeight curve is above 0.9, or for one frame when forceTracking is set.
 * Start finds the Animator and CharController among the parent's children, looks up the bone by
 * name, and registers this transform in a scene partition.
 */
using UnityEngine;


public class PropTrackBone : MonoBehaviour
{
	public Transform	propTrackPoint	= null;

	Transform			trackBone		= null;
	CharController		charController	= null;

	protected static int animVAR_Curve_TrackWeight = Animator.StringToHash("PropTrackWeight");

	public bool forceTracking = false;

	public Animator ownerAnim = null;
	public bool useAnimCurveWeight = true;

	public string boneName = string.Empty;

	public PartitionID targetPartition = PartitionID.Allies;

	void Start()
	{
		if(propTrackPoint == null)
		{
			propTrackPoint = transform;
		}

		if(transform.parent != null)
		{
			ownerAnim = transform.parent.GetComponentInChildren<Animator>();

			charController = transform.parent.GetComponentInChildren<CharController>();
		}

		if(charController != null && boneName != string.Empty)
		{
			trackBone = charController.SearchHierarchyForBone(charController.transform, boneName);
		}

		ZALVATIA.SceneManager.AddToPartition(transform, targetPartition);
	}

	float TrackWeight()
	{
		if(forceTracking == true)
		{
			// Consumed on use, so forcing lasts one frame.
			forceTracking = false;
			return 1.0f;
		}
		else
		{
			if(ownerAnim != null && useAnimCurveWeight == true)
			{
				return ownerAnim.GetFloat(animVAR_Curve_TrackWeight);
			}
			else
			{
				// With no animator or with the curve turned off, the prop always tracks.
				return 1.0f;
			}
		}
	}

	/// <summary>
	/// Runs after animation has posed the bone this frame.
	/// </summary>
	void LateUpdate()
	{
		if(TrackWeight() > 0.9f)
			if(trackBone != null)
			{
				transform.position = trackBone.position;
				transform.rotation = trackBone.rotation;
			}
	}
}
