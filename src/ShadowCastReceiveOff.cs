/*
 * At start, walks this object and all its descendants recursively. It turns shadow casting off on
 * each renderer and allows shadow receiving only on objects in the ShadowReceive layer.
 */
using UnityEngine;

public sealed class ShadowCastReceiveOff : MonoBehaviour
{

	//========================================================================
	//========================================================================
	void ShadowCastReceiveOffI(GameObject go)
	{
		Renderer rend = go.GetComponent<Renderer>();
		
		if (rend != null)
		{
			rend.castShadows = false;
	
			if (go.layer == LayerMask.NameToLayer("ShadowReceive"))
			{
				rend.receiveShadows = true;
			}
			else
				rend.receiveShadows = false;
		}
		
		// Objects without a renderer are left unchanged, but their children are still visited.
		foreach (Transform child in go.transform)
			ShadowCastReceiveOffI(child.gameObject);
	}
	
	//========================================================================
	//========================================================================
	void Start()
	{
		GameObject go = gameObject;
		ShadowCastReceiveOffI(go);
	}
}
