/*
 * Switches a list of objects on and off as a bound Health component's value crosses a fraction of
 * its maximum set for each object, posting a Fabric audio event when one turns on.
 * AttachHealthComponent binds the health component and records its current and maximum values,
 * then runs a first check. Update checks again whenever the health value differs from the last one
 * seen.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// belowActivate is a fraction of maximum health: 0.5 with a maximum of 200 turns the object on
/// below 100 and off above 100, while exactly 100 leaves it unchanged.
/// </summary>
[System.Serializable]
public class HealthActivatedObject
{
	public GameObject gameObj = null;
	public bool activated = false;
	public float belowActivate = -1f;
	/// <summary>
	/// An index of -1 is always eligible; any other index is forced off on every check unless it
	/// equals activationIndex.
	/// </summary>
	public int index = -1;
	public string activateAudio = string.Empty;
}
 
public class HealthActivateObject :	MonoBehaviour, IPoolRecycleable 
{
	Health	aiHealthComponent = null;

	public List<HealthActivatedObject> objectList = new List<HealthActivatedObject>();

	public float activationIndex = 0;

	float previousHealth = -1f;

	/// <summary>
	/// Read only when health is attached, and stays -1 until then.
	/// </summary>
	float maximumHealth = -1f;

	void IPoolRecycleable.PoolObject_Warmup() { }
	void IPoolRecycleable.PoolObject_OnDestroy() { }

	public void AttachHealthComponent(Health health)
	{
		aiHealthComponent = health;

		Initialise();
	}

	void Initialise()
	{
		if(HealthOK())
		{
			previousHealth = aiHealthComponent.health;
			maximumHealth = aiHealthComponent.MaxHealth;
		}

		ProcessHealthActivatedObjects();
	}

	public void PoolObject_Start()
	{
	}
	
	void Update()
	{
		if(aiHealthComponent != null)
		{
			if(previousHealth != aiHealthComponent.health)
			{
				ProcessHealthActivatedObjects();
			}
		}
	}

	bool HealthOK()
	{
		return aiHealthComponent != null;
	}

	void ProcessHealthActivatedObjects()
	{
		if(HealthOK())
		{
			this.previousHealth = aiHealthComponent.health;

			foreach(HealthActivatedObject healthObjectEntry in this.objectList)
			{
				bool toggleActive = true;
				bool process = false;
				// A mismatched index turns the entry off regardless of health.
				if(activationIndex != healthObjectEntry.index && healthObjectEntry.index != -1)
				{
					toggleActive = false;
					process = true;
				}
				else if(healthObjectEntry.activated == false)
				{
					if(healthObjectEntry.belowActivate * maximumHealth > previousHealth)
					{
						if(healthObjectEntry.gameObj != null)
						{
							toggleActive = true;
							process = true;
						}
					}
				}
				else
				{
					if(healthObjectEntry.belowActivate * maximumHealth < previousHealth)
					{
						if(healthObjectEntry.gameObj != null)
						{
							toggleActive = false;
							process = true;
						}
					}
				}

				if(process)
				{
					healthObjectEntry.activated = toggleActive;
					healthObjectEntry.gameObj.SetActive(toggleActive);
					
					// Audio is posted only on switching on, never on switching off.
					if(toggleActive && healthObjectEntry.activateAudio != string.Empty)
					{
						Fabric.EventManager.Instance.PostEvent(healthObjectEntry.activateAudio, this.gameObject);
					}
				}
			}
		}
	}
}
