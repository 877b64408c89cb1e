using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Activate the gameobject based on level of upgrade
/// </summary>
public class ActivateByLevel : MonoBehaviour
{
    /// <summary>
    /// what level is active?
    /// </summary>
    public int activationLevel = 0;
	/// <summary>
	/// what is the each level of <see cref="GameObject"/>
	/// </summary>
	public List<GameObject> levels = new List<GameObject>();

	/// <summary>
	/// Set the level of <see cref="GameObject"/> active
	/// </summary>
	/// <param name="_activationLevel">put <see cref="GameObject"/> to <see cref="levels"/> to "activate the position in list</param>
	/// <returns>true if the level exists in the list</returns>
	public bool SetActivationLevel(int _activationLevel)
	{
		// Indexes at or past the end are refused and leave the current level unchanged. Negative
		// indexes pass this check and switch every level off.
		if (_activationLevel < levels.Count)
		{
			activationLevel = _activationLevel;
			for (int i=0;i<levels.Count;i++)
			{
				if (levels[i] != null)
				{
					// Exactly one non-null entry stays active.
					levels[i].SetActive(i == activationLevel);
				}
			}
		}
		else
		{
			return false;
		}
		return true;
	}

	void Start()
	{

	}

	void Update()
	{
		
	}
}
