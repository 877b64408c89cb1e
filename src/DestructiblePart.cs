/*
 * Steps one destructible object through an ordered series of state children, named 0_, 1_ and so
 * on, as hits wear them down. Start builds the state list and then moves each state's collider
 * proxy under the scene's static root. Hit pushes a fixed amount of damage through the states,
 * enables the state it stops on, and tells the parent scene when the last state is used up.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestructiblePart : MonoBehaviour
{
	private List<DestructiblePartState> partStates;

	private int currentState;

	private bool isDestroyed;

	private DestructibleScene parentScene;

	public DestructibleScene ParentScene
	{
		get
		{
			if (parentScene == null)
			{
				// The lookup walks up from the parent and stops at the first ancestor that has a
				// DestructibleScene. A null result is not cached, so the search runs again on the
				// next access.
				for (Transform ancestor = base.transform.parent; ancestor != null && parentScene == null; ancestor = ancestor.parent)
				{
					parentScene = ancestor.gameObject.GetComponent<DestructibleScene>();
				}
			}
			return parentScene;
		}
	}

	private void Awake()
	{
	}

	private void Start()
	{
		EnumeratePartStates();
		ReparentColliders();
	}

	public void Hit(HitInfo hit)
	{
		int stateBeforeHit = currentState;
		// Each state starts at health 1, so with 0.5 per hit a state breaks on every second hit.
		// The first hit leaves 0.5 health. The second hit leaves 0, advances the state and carries
		// 0 damage into the next one.
		float damageToApply = 0.5f;
		bool partDestroyed = false;
		// The scene is told about the hit before the isDestroyed check, so its wobbles react even
		// after the part is used up.
		parentScene.OnHit(hit);
		if (isDestroyed)
		{
			return;
		}
		while (true)
		{
			DestructiblePartState destructiblePartState = partStates[currentState];
			if (!destructiblePartState.ApplyDamage(ref damageToApply))
			{
				break;
			}
			bool hasNextState = currentState < partStates.Count - 1;
			// The last state is destroyed but not disabled, so its object stays visible.
			destructiblePartState.DestroyPart(hasNextState);
			if (!hasNextState)
			{
				partDestroyed = true;
				isDestroyed = true;
				break;
			}
			currentState++;
		}
		if (stateBeforeHit != currentState)
		{
			// Only the state the loop stopped on is enabled. Any state it passed through was
			// disabled by DestroyPart.
			partStates[currentState].EnablePart();
		}
		if (partDestroyed)
		{
			ParentScene.OnPartDestroyed();
		}
	}

	private void EnumeratePartStates()
	{
		partStates = DoEnumeratePartStates();
	}

	public List<DestructiblePartState> DoEnumeratePartStates()
	{
		int childCount = base.transform.childCount;
		int nextIndex = 0;
		List<DestructiblePartState> states = new List<DestructiblePartState>();
		// Children are matched in sibling order against the prefix nextIndex followed by "_". For
		// example, children 0_a, 1_b and 2_c give three states. The order 1_b, 0_a gives only 0_a,
		// because 1_b is tested while 0_ is expected.
		foreach (Transform child in base.transform)
		{
			for (int i = nextIndex; i < childCount; i++)
			{
				if (child.gameObject.name.IndexOf(nextIndex + "_") == 0)
				{
					DestructiblePartState partState = new DestructiblePartState(child.gameObject, this);
					states.Add(partState);
					nextIndex++;
					break;
				}
			}
		}
		return states;
	}

	private void ReparentColliders()
	{
		foreach (DestructiblePartState partState in partStates)
		{
			partState.ReparentCollider(ParentScene);
		}
	}
}
