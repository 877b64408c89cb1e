/*
 * On a collision with the chosen layer, or any layer when layerToCollide is -1, spawns the pooled
 * effect at this position in the VFX partition. In one-time mode only the first such hit counts,
 * and it also forces DestroyDelayed to time out.
 */
using UnityEngine;
using ZALVATIA;

public class RigidBodyCollisionEffect : MonoBehaviour {

    public GameObject collisionEffect;
	public bool onetimeCollision = true;
	public int layerToCollide = -1;
    bool bFirstCollision = true;

	// Use this for initialization
	void Start () {
		bFirstCollision = true;
	}

	void OnCollisionEnter(Collision collision) {
		if (layerToCollide != -1)
		{
			if (collision.gameObject.layer != layerToCollide)
			{
				return;
			}
		}

		// True on every hit when onetimeCollision is off, and only on the first hit when it is on.
		if (onetimeCollision && bFirstCollision || !onetimeCollision)
		{		
			if (collisionEffect) {
				ZALVATIA.SceneManager.ObjectPools.Instantiate(collisionEffect, transform.position, Quaternion.identity, ZALVATIA.SceneManager.GetPartition(PartitionID.VFX), false);
			}

			bFirstCollision = false;
			if (onetimeCollision)
			{
				DestroyDelayed delay = GetComponent<DestroyDelayed>();
				if (delay != null)
				{
					delay.ForceTimeout();
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {	
	}
}
