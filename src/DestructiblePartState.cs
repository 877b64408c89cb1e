/*
 * Wraps one state object of a DestructiblePart, with its own health starting at 1 and the
 * DestructibleAction components found beneath it. ApplyDamage drains health and reports when it
 * reaches zero. DestroyPart fires the state's OnDestroy actions and can hide the state, and
 * EnablePart shows it again. When the state object has no collider of its own, the first collider
 * below it becomes a proxy that the scene reparents and that is toggled together with the state.
 */
using UnityEngine;

public class DestructiblePartState
{
	public GameObject gameObject;

	public GameObject colliderProxy;

	public float health;

	private DestructibleAction[] destructibleActions;

	private DestructiblePart parentPart;

	public DestructiblePartState(GameObject go, DestructiblePart part)
	{
		gameObject = go;
		parentPart = part;
		if (gameObject.GetComponent<Collider>() == null)
		{
			Collider[] childColliders = gameObject.GetComponentsInChildren<Collider>(true);
			if (childColliders.Length > 0)
			{
				colliderProxy = childColliders[0].gameObject;
			}
		}
		destructibleActions = gameObject.GetComponentsInChildren<DestructibleAction>(true);
		health = 1f;
	}

	public bool ApplyDamage(ref float damageToApply)
	{
		bool result = false;
		// Damage is only reduced when the state breaks. Example: health 0.3 and damage 0.5 give
		// remaining -0.2 and healthUsed 0.3, so 0.2 damage is left for the next state.
		float remainingHealth = health - damageToApply;
		float healthUsed = health - Mathf.Max(0f, remainingHealth);
		health = remainingHealth;
		if (remainingHealth <= 0f)
		{
			damageToApply -= healthUsed;
			result = true;
		}
		return result;
	}

	public void DestroyPart(bool disable)
	{
		ProcessActions(DestructibleAction.conditions.OnDestroy);
		if (disable)
		{
			EnablePartHierarchy(false);
		}
	}

	public void EnablePart()
	{
		EnablePartHierarchy(true);
	}

	private void EnablePartHierarchy(bool state)
	{
		gameObject.SetActive(state);
		if ((bool)colliderProxy)
		{
			colliderProxy.SetActive(state);
		}
	}

	public void ReparentCollider(DestructibleScene parentScene)
	{
		if ((bool)colliderProxy)
		{
			parentScene.AddColliderObject(colliderProxy);
			// Once the proxy sits under the static root it no longer inherits the state's active
			// flag, so the flag is copied here.
			colliderProxy.SetActive(gameObject.activeSelf);
		}
	}

	private void ProcessActions(DestructibleAction.conditions condition)
	{
		foreach (DestructibleAction destructibleAction in destructibleActions)
		{
			destructibleAction.OnCondition(condition, parentPart.ParentScene);
		}
	}
}
