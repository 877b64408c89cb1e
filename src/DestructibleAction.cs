/*
 * Runs a configurable reaction for a destructible scene. OnCondition acts only when the condition
 * passed in equals the one set on the component. DoAction handles only InstancePrefab, which
 * spawns prefab as a child of the scene at the scene's position.
 */
using UnityEngine;

public class DestructibleAction : MonoBehaviour
{
	public enum conditions
	{
		None,
		OnEnable,
		OnDestroy,
		OnHalfHealth,
		OnHit
	}

	public enum actions
	{
		None,
		InstancePrefab,
		NotifyParent,
		Wobble
	}

	public enum notifications
	{
		None,
		ChangeState
	}

	public GameObject prefab;

	public conditions condition;

	public actions action;

	public notifications notification;

	public void OnCondition(conditions theCondition, DestructibleScene parentScene)
	{
		if (condition == theCondition)
		{
			DoAction(parentScene);
		}
	}

	private void DoAction(DestructibleScene parentScene)
	{
		if (action == actions.InstancePrefab)
		{
			DoActionInstancePrefab(parentScene);
		}
	}

	private void DoActionInstancePrefab(DestructibleScene parentScene)
	{
		// An unassigned prefab turns the action into a no-op.
		if ((bool)prefab)
		{
			GameObject gameObject = Object.Instantiate(prefab);
			gameObject.transform.parent = parentScene.transform;
			gameObject.transform.position = parentScene.transform.position;
		}
	}
}
