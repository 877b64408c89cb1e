/*
 * Reading Renderer.material at start gives this renderer its own material instance. Its _Scale
 * vector then gets the world scale with w set to 1, and later rescaling is not reflected.
 */
using UnityEngine;

//========================================================================
//========================================================================
public class MakeMaterialUnique : MonoBehaviour
{
	Material mat;

	//========================================================================
	//========================================================================
	void Start()
	{
		mat = GetComponent<Renderer>().material;

		Vector3 vals = transform.lossyScale;
		mat.SetVector("_Scale", new Vector4(vals.x, vals.y, vals.z, 1f));

	}
}
