/*
 * On the first Update only, walks this object and every descendant, pointing each Renderer's light
 * probe anchor at anchor and switching off shadow casting and receiving.
 */
using UnityEngine;

public sealed class CarLightProbeAnchor : MonoBehaviour 
{
	private bool init;
	public	Transform		anchor;

	void SetAnchorI(Transform trans)
	{
		Renderer r = trans.GetComponent<Renderer>();
		
		if(r != null)
		{
			r.probeAnchor = anchor;
			r.castShadows = false;
			r.receiveShadows = false;
		}
		for (int i = 0; i < trans.childCount; i++)
			SetAnchorI(trans.GetChild(i));
	}
	void Start () 
	{
		init = false;
	}

	// Update is called once per frame
	void	Update () 
	{
		if (!init)
		{
			init = true;
			if (anchor != null)
				SetAnchorI(transform);
		}
	}
}
