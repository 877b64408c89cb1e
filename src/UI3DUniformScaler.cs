/*
*  Keeps the Z scale of the attached gameobject
*  equal to the X scale.
*/
using UnityEngine;

public sealed class UI3DUniformScaler : MonoBehaviour
{
	/// <summary>
	/// Adjusts local Z each frame so the world Z scale matches the world X scale.
	/// </summary>
	void Update()
	{
		// A zero world Z scale is skipped to avoid dividing by zero.
		if(transform.lossyScale.z != 0f)
		{
			if(!Mathf.Approximately(transform.lossyScale.x, transform.lossyScale.z))
			{
				// World X 2 and world Z 4 give a factor of 0.5, halving local Z.
				float zScale = transform.lossyScale.x / transform.lossyScale.z;
				transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z * zScale);
			}
		}
	}
}
