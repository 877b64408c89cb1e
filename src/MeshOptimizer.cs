/*
 * At start, MeshFilter.mesh hands back this object's own mesh copy, which Optimize reorders for
 * GPU vertex-cache use, leaving the shared asset untouched.
 */
using UnityEngine;

//========================================================================
//========================================================================
public sealed class MeshOptimizer : MonoBehaviour
{
	private Vector3 TransPos = new Vector3();

	//========================================================================
	//========================================================================
	void Start()
	{
		Mesh m = GetComponent<MeshFilter>().mesh;
		m.Optimize();
	}
	
	
}
