/*
 * Acts as the root of one destructible object. At Start it collects its active DestructibleParts,
 * plus all DestructibleActions and DestructibleWobbles, inactive ones included. Parts report each
 * hit, which is passed to every wobble, and each final destruction, which is counted. When every
 * collected part has reported, the scene's OnDestroy actions run.
 */
using UnityEngine;

public class DestructibleScene : MonoBehaviour
{
	private DestructiblePart[] destructibleParts;

	private GameObject staticRoot;

	private GameObject transformRoot;

	private int destroyedParts;

	private DestructibleAction[] destructibleActions;

	private DestructibleWobble[] destructibleWobbles;

	public GameObject StaticRoot
	{
		get
		{
			// The result is cached after a successful search, and a failed search is repeated on
			// the next access.
			if (staticRoot == null)
			{
				staticRoot = Helper.FindInChildren(base.gameObject, DestructibleController.staticRootName);
			}
			return staticRoot;
		}
	}

	public GameObject TransformRoot
	{
		get
		{
			if (transformRoot == null)
			{
				transformRoot = Helper.FindInChildren(base.gameObject, DestructibleController.transformRootName);
			}
			return transformRoot;
		}
	}

	private void Start()
	{
		EnumerateParts();
	}

	private void EnumerateParts()
	{
		destructibleParts = DoEnumerateParts();
		destructibleActions = GetComponentsInChildren<DestructibleAction>(true);
		destructibleWobbles = GetComponentsInChildren<DestructibleWobble>(true);
	}

	public DestructiblePart[] DoEnumerateParts()
	{
		// Without the true argument only active parts are found, and OnPartDestroyed compares its
		// count against this number.
		return GetComponentsInChildren<DestructiblePart>();
	}

	public void AddColliderObject(GameObject colliderGo)
	{
		GameObject gameObject = StaticRoot;
		// When no staticRoot child exists, the collider object stays where it is.
		if ((bool)gameObject)
		{
			colliderGo.transform.parent = gameObject.transform;
		}
	}

	public void OnPartDestroyed()
	{
		// The guard caps the count at the part total, so with three parts the third report fires
		// OnDestroy and any later report does nothing.
		if (destroyedParts < destructibleParts.Length)
		{
			destroyedParts++;
			if (destroyedParts == destructibleParts.Length)
			{
				ProcessActions(DestructibleAction.conditions.OnDestroy);
			}
		}
	}

	public void OnHit(HitInfo hi)
	{
		foreach (DestructibleWobble destructibleWobble in destructibleWobbles)
		{
			destructibleWobble.OnHit(hi);
		}
	}

	private void ProcessActions(DestructibleAction.conditions condition)
	{
		foreach (DestructibleAction destructibleAction in destructibleActions)
		{
			destructibleAction.OnCondition(condition, this);
		}
	}
}
