/*
 * Makes this renderer own a material copy on Awake and destroys that copy when the component is
 * destroyed.
 */
using UnityEngine;

public sealed class CloneMaterialForTimeline : MonoBehaviour 
{
	void Awake()
	{
		Renderer r = GetComponent<Renderer>();
		r.material.color = r.material.color;
	}
	
	void OnDestroy()
	{
		DestroyImmediate(GetComponent<Renderer>().material);
	}
}
