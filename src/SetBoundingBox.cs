/*
 * At start, replaces this object's mesh bounds with a fixed box centred on the local origin, which
 * Unity then uses for culling.
 */
using UnityEngine;

//========================================================================
//========================================================================
public sealed class SetBoundingBox : MonoBehaviour
{
	public Vector3 extents = new Vector3(5f, 5f, 5f);

	//========================================================================
	//========================================================================
	void Start()
	{
		// The Bounds constructor takes a size, so the default of 5 spans -2.5 to 2.5 on each axis.
		Bounds bound = new Bounds(Vector3.zero, extents);
		
		GetComponent<MeshFilter>().mesh.bounds = bound;
	}
}
